/*
 * Success toast built through a constructor chain: the title-only overload sets a new Id, the
 * title and the local time. Longer overloads layer on the display interval and message, and the
 * last one replaces the Id and sets HideOnClose.
 */
using System;

namespace VBECS.Contract.Models.ToastMessage
{
    public class SuccessToastMessage: ToastMessageBase
    {
        #region Constructors

        public SuccessToastMessage(string title)
        {
            Id = Guid.NewGuid();
            Title = title;
            CreatedDateTime = DateTime.Now;
        }

        public SuccessToastMessage(string title, double? displayInterval) : this(title)
        {
            DisplayInterval = displayInterval;
        }

        public SuccessToastMessage(string title, string message, double? displayInterval) : this(title, displayInterval)
        {
            Message = message;
        }

        /// <summary>
        /// The default null interval leaves the toast without an automatic removal timer.
        /// </summary>
        public SuccessToastMessage(Guid id, string title, string message, double? displayInterval = null, bool hideOnClose = false) : this(title, message, displayInterval)
        {
            Id = id;
            HideOnClose = hideOnClose;
        }

        #endregion
    }
}
