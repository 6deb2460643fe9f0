/*
 * Holds the bindable toast list; it adds a message, optionally after closing all others, or closes
 * one toast by Id.
 */
using System;
using System.Collections.ObjectModel;
using VBECS.Contract.Models.ToastMessage;

namespace VBECS.Contract.Interfaces
{
    public interface IToastMessagePresenter
    {
        ObservableCollection<ToastMessageBase> ToastMessageList { get; }
        void AddMessage(ToastMessageBase toastMessage, bool closeAllBeforeAdding);
        void CloseMessage(Guid toastMessageId);
    }
}
