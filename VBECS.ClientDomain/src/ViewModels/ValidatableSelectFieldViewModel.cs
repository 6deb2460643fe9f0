/*
 * Selection editor like SelectFieldViewModel, built on a validating base that receives the given
 * IValidator. The selection is committed through a callback on a worker thread. When the callback
 * returns true, the selection becomes the saved value, the editor is clean again and
 * ActionSuccessfulyCompleted is raised. IsDirty tracks whether SelectedField differs from the
 * saved value, and Reset restores that value.
 */
using FluentValidation;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using renrelio.vbecs.Control.DialogService;
using System.Windows.Threading;
using VBECS.Contract.Interfaces;

namespace VBECS.ClientDomain.ViewModels
{
    public class ValidatableSelectFieldViewModel<T> : ValidatableControlViewModel
    {
        private IList<T> _fields;
        private T _selectedFieldOriginal;
        private readonly Func<T, bool> _actionCommandExt;
        private T _selectedField;
        private string _title;
        private string _actionName;

        public event EventHandler ActionSuccessfulyCompleted;
        public DelegateCommand ActionCommand { get; }

        public ValidatableSelectFieldViewModel(IList<T> fields, T selectedField,
            Func<T, bool> actionCommandExt, string title, string actionName, IValidator validator, IAppSettingsPresenter appSettingsPresenter = null) :
            base(validator, appSettingsPresenter)
        {
            _fields = fields;
            // Saved before SelectedField is set, so the first notification leaves the editor
            // clean.
            _selectedFieldOriginal = selectedField;
            SelectedField = _selectedFieldOriginal;
            _actionCommandExt = actionCommandExt;
            _title = title;
            _actionName = actionName;
            ActionCommand = new DelegateCommand(on_action_command);
            // Validates once every field is set, so errors exist before the first edit.
            ValidateAllProperties();
        }

        protected void on_action_command()
        {
            IsBusy = true;
            Task.Run(() =>
            {
                // Stays false when the callback throws, so no completion event is raised in that
                // case.
                bool verifiedAndSavedIfRequired = false;
                try
                {
                    verifiedAndSavedIfRequired = _actionCommandExt(SelectedField);
                    if (verifiedAndSavedIfRequired)
                    {
                        _selectedFieldOriginal = SelectedField;
                        IsDirty = false;
                        // IsIdle may not be updated until the Application becomes idle.
                        // This will ensure that IsIdle will execute at least once.
                        Application.Current.Dispatcher.Invoke(() => { }, DispatcherPriority.ContextIdle);
                    }
                }
                catch (Exception ex)
                {
                    Application.Current.Dispatcher.Invoke(() => DialogService.Instance.ShowMessageBox(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK));
                }
                finally
                {
                    IsBusy = false;
                    if (verifiedAndSavedIfRequired)
                    {
                        // Raised on the worker thread after IsBusy is cleared, so handlers run off
                        // the UI thread.
                        ActionSuccessfulyCompleted?.Invoke(this, EventArgs.Empty);
                    }
                }
            });
        }

        public T SelectedField
        {
            get { return _selectedField; }
            set { SetProperty(ref _selectedField, value); }
        }

        /// <summary>
        /// Marks the editor dirty while the selection differs from the saved one
        /// </summary>
        /// <param name="propertyName"></param>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // The static Equals handles a null on either side.
            if (propertyName == nameof(SelectedField)) IsDirty = !Equals(SelectedField, _selectedFieldOriginal);
        }

        public IList<T> Fields
        {
            get { return _fields; }
            set { SetProperty(ref _fields, value); }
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
            // Restoring the saved value clears IsDirty through OnPropertyChanged.
            if (IsDirty) { SelectedField = _selectedFieldOriginal; }
        }
    }
}
