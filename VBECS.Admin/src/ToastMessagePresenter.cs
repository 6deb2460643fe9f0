using System;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Events;
using VBECS.Contract.Events;
using VBECS.Contract.Interfaces;
using VBECS.Contract.Models.ToastMessage;

namespace VBECS.Admin
{
    /// <summary>
    /// The toast messages the shell shows: added and closed through their events, each closing itself after its interval;
    /// the shell's buttons run a toast's actions and close it
    /// </summary>
    public class ToastMessagePresenter : IToastMessagePresenter
    {
        public ToastMessagePresenter(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<AddToastMessageEvent>().Subscribe(payload => AddMessage(payload.ToastMessage, payload.CloseAllBeforeAdding), ThreadOption.UIThread);
            eventAggregator.GetEvent<CloseToastMessagesEvent>().Subscribe(payload =>
            {
                if (payload.CloseAll)
                {
                    ToastMessageList.Clear();
                }
                else
                {
                    CloseMessage(payload.Id);
                }
            }, ThreadOption.UIThread);
        }

        public ObservableCollection<ToastMessageBase> ToastMessageList { get; } = new ObservableCollection<ToastMessageBase>();

        public void AddMessage(ToastMessageBase toastMessage, bool closeAllBeforeAdding)
        {
            if (closeAllBeforeAdding)
            {
                ToastMessageList.Clear();
            }
            ToastMessageList.Add(toastMessage);
            toastMessage.StartDisplayTimer(ToastMessageList);
        }

        public void CloseMessage(Guid toastMessageId)
        {
            var message = ToastMessageList.FirstOrDefault(m => m.Id == toastMessageId);
            message?.StopDisplayTimer();
            ToastMessageList.Remove(message);
        }

        /// <summary>
        /// Runs one of the toast's actions, given the toast
        /// </summary>
        public void RunAction(ToastMessageBase toastMessage, ToastMessageAction action)
        {
            action.Action(toastMessage);
        }

        /// <summary>
        /// Closes the toast as the user asked: hidden when it hides on close, else removed
        /// </summary>
        public void Close(ToastMessageBase toastMessage)
        {
            if (toastMessage.HideOnClose)
            {
                toastMessage.IsHidden = true;
            }
            else
            {
                CloseMessage(toastMessage.Id);
            }
        }
    }
}
