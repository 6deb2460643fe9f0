/*
 * Pairs a text with a callback taking a ToastMessageBase; both are fixed at construction and have
 * no setters.
 */
using System;

namespace VBECS.Contract.Models.ToastMessage
{
    public class ToastMessageAction
    {
        #region Constructors

        public ToastMessageAction(string text, Action<ToastMessageBase> action)
        {
            Text = text;
            Action = action;
        }

        #endregion

        #region Properties

        public string Text { get; }

        public Action<ToastMessageBase> Action { get; }

        #endregion
    }
}
