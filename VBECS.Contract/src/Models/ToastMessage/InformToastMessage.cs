/*
 * Informational toast with the same constructor chain as the other kinds. The title-only overload
 * generates the Id and records DateTime.Now, and each longer overload adds an interval and a
 * message, then optionally a fixed Id and HideOnClose.
 */
using System;

namespace VBECS.Contract.Models.ToastMessage
{
    public class InformToastMessage: ToastMessageBase
    {
        #region Constructors

        public InformToastMessage(string title)
        {
            Id = Guid.NewGuid();
            Title = title;
            CreatedDateTime = DateTime.Now;
        }

        public InformToastMessage(string title, double? displayInterval) : this(title)
        {
            DisplayInterval = displayInterval;
        }

        public InformToastMessage(string title, string message, double? displayInterval) : this(title, displayInterval)
        {
            Message = message;
        }

        /// <summary>
        /// A null displayInterval means StartDisplayTimer creates no timer for this toast.
        /// </summary>
        public InformToastMessage(Guid id, string title, string message, double? displayInterval = null, bool hideOnClose = false) : this(title, message, displayInterval)
        {
            Id = id;
            HideOnClose = hideOnClose;
        }

        #endregion
    }
}
