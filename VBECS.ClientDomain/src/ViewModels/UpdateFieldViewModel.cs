using System;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Mvvm;
using VBECS.Contract.Interfaces;
using System.Windows;
using renrelio.vbecs.Control.DialogService;

namespace VBECS.ClientDomain.ViewModels
{
    /// <summary>
    /// UpdateFieldViewModel contain Title, Data, Action and Action name
    /// The status of the Action is controlled by flags 
    /// </summary>
    /// <typeparam name="T">The underlying data type of the _data</typeparam>
    public class UpdateFieldViewModel<T> : UpdateControlViewModel 
    {
        #region Fields

        /// <summary>
        /// The last committed value. IsDirty compares Data with it, and Reset restores it. It
        /// changes only when the action reports success.
        /// </summary>
        private T _dataModel;
        private readonly Func<UpdateFieldViewModel<T>, bool> _actionCommandExt;
        private readonly Func<UpdateFieldViewModel<T>, bool> _confirmChange;
        private readonly Func<T, string> _actionNameResolver;

        // Public properties
        private T _data;
        private string _title;
        private string _actionName;

        /// <summary>
        /// Command that runs the action
        /// </summary>
        public DelegateCommand ActionCommand { get; }

        #endregion ctor
        /// <summary>
        /// Create a view model with an action command
        /// </summary>
        /// <param name="data"></param>
        /// <param name="title"></param>
        /// <param name="actionName">The action name</param>
        /// <param name="actionCommand">The action</param>
        /// 
        /// <param name="confirmChange">Can user make the change? If null, changes are allowed.</param>
        /// <param name="appSettingsPresenter"></param> 
        public UpdateFieldViewModel(T data, string title, string actionName, Func<UpdateFieldViewModel<T>, bool> actionCommand, Func<UpdateFieldViewModel<T>, bool> confirmChange, IAppSettingsPresenter appSettingsPresenter)
            : this(data, title, d => actionName, actionCommand, confirmChange, appSettingsPresenter)
        {
        }

        /// <summary>
        /// Create a view model with additional ActionName Resolver
        /// </summary>
        /// <param name="data"></param>
        /// <param name="title"></param>
        /// <param name="actionNameResolver">The Action name resolver</param>
        /// <param name="actionCommand">The action</param>
        /// <param name="confirmChange">Can user make the change? If null, changes are allowed.</param>
        /// <param name="appSettingsPresenter"></param> 
        public UpdateFieldViewModel(T data, string title, Func<T, string> actionNameResolver, Func<UpdateFieldViewModel<T>, bool> actionCommand, Func<UpdateFieldViewModel<T>, bool> confirmChange, IAppSettingsPresenter appSettingsPresenter)
            : base(appSettingsPresenter)
        {
            _actionCommandExt = actionCommand;
            _confirmChange = confirmChange;
            _actionNameResolver = actionNameResolver;
            // Data is never compared by reference to the command. The command has no CanExecute,
            // so it can always run and callers rely on IsBusy to block repeat runs.
            ActionCommand = new DelegateCommand(on_action_command);
            // Both fields get the same value before ActionName and Title are set. Those setters
            // trigger the IsDirty recheck, and it must find Data equal to the committed value, so
            // a new model starts clean.
            _dataModel = data;
            _data = data;
            ActionName = _actionNameResolver(_data);
            Title = title;
        }


        /// <summary>
        /// Runs the action on a pool thread so the UI stays responsive. IsBusy is raised first,
        /// before the work is queued.
        /// </summary>
        private void on_action_command()
        {
            IsBusy = true;
            Task.Run(() =>
            {
                try
                {
                    // A false result keeps the old committed value, so the field stays dirty and
                    // Reset still goes back to it.
                    if (_actionCommandExt(this))
                    {
                        _dataModel = Data;
                        IsDirty = false;
                        // Invoke is synchronous. This blocks until the dispatcher has worked down
                        // to ContextIdle priority, so the UI updates from IsDirty are processed
                        // before IsBusy is cleared.
                        Application.Current.Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.ContextIdle);

                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the action is shown on the UI thread. Data and the
                    // committed value are left as they were.
                    Application.Current.Dispatcher.Invoke(() => DialogService.Instance.ShowMessageBox(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK));
                }
                finally
                {
                    // Runs on success, false and exception alike, so the field never stays busy.
                    IsBusy = false;
                }
            });
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Every other change, including Title, ActionName and IsDirty itself, recomputes
            // dirtiness. Equals(object, object) treats two nulls as equal.
            if (propertyName == "IsBusy") return;
            IsDirty = !Equals(Data, _dataModel);
        }

        public T Data
        {
            get { return _data; }
            set
            {
                // confirmChange runs before assignment, so it sees the old Data. A refusal drops
                // the value without notification and leaves ActionName unchanged.
                if (_confirmChange != null && !_confirmChange(this)) return;
                SetProperty(ref _data, value);
                ActionName = _actionNameResolver(_data);
            }
        }

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public string ActionName
        {
            get { return _actionName; }
            set { SetProperty(ref _actionName, value); }
        }

        public override void Reset()
        {
            // Goes through the Data setter, so confirmChange can refuse the reset and ActionName
            // is recomputed.
            if (IsDirty) Data = _dataModel;
        }
    }
}
