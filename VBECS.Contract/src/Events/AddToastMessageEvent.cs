/*
 * Prism pub-sub event whose payload asks a subscriber to show a toast message, optionally after
 * closing the existing ones. Payload values are set only through its constructors, so subscribers
 * cannot change them.
 */
using Prism.Events;
using VBECS.Contract.Models.ToastMessage;

namespace VBECS.Contract.Events
{
    public class AddToastMessageEvent : PubSubEvent<AddToastMessageEventPayload>
    {
    }

    public class AddToastMessageEventPayload
    {
        public ToastMessageBase ToastMessage { get; private set; }

        public bool CloseAllBeforeAdding { get; private set; }

        /// <summary>
        /// With this overload CloseAllBeforeAdding keeps its default of false.
        /// </summary>
        public AddToastMessageEventPayload(ToastMessageBase toastMessage)
        {
            ToastMessage = toastMessage;
        }

        public AddToastMessageEventPayload(ToastMessageBase toastMessage, bool closeAllBeforeAdding) : this (toastMessage)
        {
            CloseAllBeforeAdding = closeAllBeforeAdding;
        }
    }
}
