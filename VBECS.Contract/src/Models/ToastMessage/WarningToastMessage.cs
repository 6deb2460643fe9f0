/*
 * Warning toast sharing the common constructor chain. The title-only overload creates the Id and
 * records the local creation time, and later overloads add the display interval, the message, and
 * finally an explicit Id with HideOnClose.
 */
using System;

namespace VBECS.Contract.Models.ToastMessage
{
    public class WarningToastMessage: ToastMessageBase
    {
        #region Constructors

        public WarningToastMessage(string title)
        {
            Id = Guid.NewGuid();
            Title = title;
            CreatedDateTime = DateTime.Now;
        }

        public WarningToastMessage(string title, double? displayInterval) : this(title)
        {
            DisplayInterval = displayInterval;
        }

        public WarningToastMessage(string title, string message, double? displayInterval) : this(title, displayInterval)
        {
            Message = message;
        }

        /// <summary>
        /// Without a displayInterval argument the toast stays null-timed and is never removed
        /// automatically by its own timer.
        /// </summary>
        public WarningToastMessage(Guid id, string title, string message, double? displayInterval = null, bool hideOnClose = false) : this(title, message, displayInterval)
        {
            Id = id;
            HideOnClose = hideOnClose;
        }

        #endregion
    }
}
