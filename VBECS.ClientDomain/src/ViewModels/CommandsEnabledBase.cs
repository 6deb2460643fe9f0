/*
 * Abstract Prism page view model that aggregates inner editor view models and guards leaving the
 * page. The page is busy or dirty when any inner editor is. Closing the window or navigating away
 * asks for confirmation while any editor is dirty, and answering OK resets all editors. Navigation
 * is also refused while any editor is busy, with a toast instead of a dialog. Toasts published
 * through RegisterLocalToastMessage are remembered by id and closed when the page is navigated
 * from.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using Microsoft.Practices.ObjectBuilder2;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using VBECS.ClientDomain.Interfaces;
using VBECS.Contract.Events;
using VBECS.Contract.Interfaces;
using VBECS.Contract.Models.ToastMessage;
using renrelio.vbecs.Control.DialogService;
using renrelio.vbecs.UI.Resources.Resources;
using System.Windows;

namespace VBECS.ClientDomain.ViewModels
{
    public abstract class CommandsEnabledBase : BindableBase, IConfirmNavigationRequest, INavigationAware
    {
        protected readonly IEventAggregator EventAggregator;
        protected readonly IToastMessagePresenter ToastMessagePresenter;

        /// <summary>
        /// Ids of the toasts this page published; OnNavigatedFrom closes them and clears the list.
        /// </summary>
        private readonly IList<Guid> _localToastMessages = new List<Guid>();
        private ObservableCollection<IUpdateControlViewModel> _innerViewModels;

        public abstract void OnNavigatedTo(NavigationContext navigationContext);

        public ObservableCollection<IUpdateControlViewModel> InnerViewModels
        {
            get { return _innerViewModels; }
            set
            {
                // Resets the editors being replaced so their pending edits are dropped. During
                // construction the old collection is still null, so nothing is reset.
                var innerViewModels = InnerViewModels;
                if (innerViewModels != null)
                {
                    innerViewModels.ForEach(x => x.Reset());
                }
                SetProperty(ref _innerViewModels, value);
            }
        }

        public CommandsEnabledBase(WindowClosingCompositeCommand closingCommand, IEventAggregator eventAggregator, IToastMessagePresenter toastMessagePresenter)
        {
            EventAggregator = eventAggregator;
            ToastMessagePresenter = toastMessagePresenter;
            InnerViewModels = new ObservableCollection<IUpdateControlViewModel>();

            // The composite command runs this handler with the window's CancelEventArgs. Setting
            // Cancel keeps the window open.
            closingCommand.RegisterCommand(new DelegateCommand<CancelEventArgs>(on_window_closing));
        }

        protected void RegisterLocalToastMessage(ToastMessageBase toastMessage)
        {
            // A null message or an id that is already registered is ignored, so each toast is
            // published once.
            if (toastMessage == null || _localToastMessages.Contains(toastMessage.Id))
            {
                return;
            }

            _localToastMessages.Add(toastMessage.Id);
            EventAggregator.GetEvent<AddToastMessageEvent>().Publish(new AddToastMessageEventPayload(toastMessage, false));
        }

        private void on_window_closing(CancelEventArgs args)
        {
            // Only the dirty state is checked here, so busy editors do not stop the window from
            // closing.
            if (this.IsDirty)
            {
                var OK = DialogService.Instance.ShowMessageBox(
                    Messages.UncompletedOperationsWarning, "Warning",
                    MessageBoxButton.OKCancel, MessageBoxImage.Exclamation, MessageBoxResult.Cancel);

                if (OK == MessageBoxResult.OK)
                {
                    InnerViewModels.ForEach(x => x.Reset());
                }
                else
                {
                    args.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Busy is checked before dirty: while any editor is busy, the user gets a toast and no
        /// dialog. Answering OK to the dirty warning discards the edits by resetting all editors.
        /// </summary>
        protected bool can_leave_page()
        {
            if (IsBusy)
            {
                EventAggregator.GetEvent<AddToastMessageEvent>()
                    .Publish(new AddToastMessageEventPayload(new InformToastMessage(Guid.NewGuid(), "Information", Messages.PendingOperationsWarning, 5000, false), false));

                return false;
            }

            if (IsDirty)
            {
                var OK = DialogService.Instance.ShowMessageBox(
                    Messages.UncompletedOperationsWarning, "Warning",
                    MessageBoxButton.OKCancel, MessageBoxImage.Exclamation, MessageBoxResult.Cancel);

                if (OK == MessageBoxResult.OK)
                {
                    InnerViewModels.ForEach(x => x.Reset());
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        public bool IsBusy => InnerViewModels.Any(x => x.IsBusy);
        public bool IsDirty => InnerViewModels.Any(x => x.IsDirty);

        /// <summary>
        /// Always true, so Prism reuses this instance whenever its view is navigated to.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Resets the editors first, then closes every toast this page registered and forgets
            // them.
            InnerViewModels.ForEach(x => x.Reset());
            _localToastMessages.ForEach(m => ToastMessagePresenter.CloseMessage(m));
            _localToastMessages.Clear();
        }
        public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            // Answers synchronously; a false answer cancels the navigation.
            continuationCallback(can_leave_page());
        }
    }
}
