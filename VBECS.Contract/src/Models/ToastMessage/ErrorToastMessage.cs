/*
 * Error-kind toast that can also carry an Exception. Every constructor chains down to the
 * title-only one, which assigns a new Id, the title and the local creation time. Longer overloads
 * then add the interval, message and exception, and may replace the Id and set HideOnClose.
 */
using System;

namespace VBECS.Contract.Models.ToastMessage
{
    public class ErrorToastMessage: ToastMessageBase
    {
        #region Properties

        public Exception Exception { get; set; }

        #endregion

        #region Constructors

        public ErrorToastMessage(string title)
        {
            Id = Guid.NewGuid();
            Title = title;
            CreatedDateTime = DateTime.Now;
        }

        public ErrorToastMessage(string title, Exception exception) : this(title)
        {
            Exception = exception;
        }

        public ErrorToastMessage(string title, double? displayInterval) : this(title)
        {
            DisplayInterval = displayInterval;
        }

        public ErrorToastMessage(string title, string message, double? displayInterval) : this(title, displayInterval)
        {
            Message = message;
        }

        /// <summary>
        /// Chains through the title-and-interval overload and then sets both the message and the
        /// exception here.
        /// </summary>
        public ErrorToastMessage(string title, string message, double? displayInterval, Exception exception) : this(title, displayInterval)
        {
            Message = message;
            Exception = exception;
        }

        /// <summary>
        /// The given id overwrites the one generated further down the chain. For example,
        /// ErrorToastMessage(id, "T", "M") ends with Id = id, DisplayInterval null and HideOnClose
        /// false.
        /// </summary>
        public ErrorToastMessage(Guid id, string title, string message, double? displayInterval = null, bool hideOnClose = false) : this(title, message, displayInterval)
        {
            Id = id;
            HideOnClose = hideOnClose;
        }

        public ErrorToastMessage(Guid id, string title, string message, double? displayInterval, bool hideOnClose, Exception exception) : this(title, message, displayInterval)
        {
            Id = id;
            HideOnClose = hideOnClose;
            Exception = exception;
        }
        #endregion
    }
}
