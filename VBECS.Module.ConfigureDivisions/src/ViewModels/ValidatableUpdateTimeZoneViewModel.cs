/*
 * Edits a time zone choice and a DST flag while keeping the last saved pair as a baseline. Every
 * property change except IsBusy compares the current values with that baseline to set IsDirty. The
 * action command runs a caller-supplied function on a worker thread. On success, the current
 * values become the new baseline; Reset copies the baseline back.
 */
using System;
using System.Collections.Generic;
using Prism.Commands;
using System.Threading.Tasks;
using VBECS.ClientDomain.ViewModels;
using VBECS.Module.ConfigureDivisions.Validators;
using VBECS.Common2.Dto.Divisions;
using VBECS.Contract.Interfaces;
using System.Windows;
using renrelio.vbecs.Control.DialogService;

namespace VBECS.Module.ConfigureDivisions.ViewModels
{
    public class ValidatableUpdateTimeZoneViewModel : ValidatableControlViewModel
    {
        /// <summary>
        /// Baseline DST value: given at construction and replaced after each successful action.
        /// _observeDST holds the value being edited.
        /// </summary>
        private bool _observeDstModel;
        private IList<TimeZoneDto> _fields;
        /// <summary>
        /// Baseline selection, compared against SelectedField to decide whether the model is dirty.
        /// </summary>
        private TimeZoneDto _selectedFieldOriginal;

        private readonly Func<ValidatableUpdateTimeZoneViewModel, bool> _actionCommandExt;
        private TimeZoneDto _selectedField;
        private string _title;
        private string _actionName;
        public DelegateCommand ActionCommand { get; }
        private bool _observeDST;

        public ValidatableUpdateTimeZoneViewModel(IList<TimeZoneDto> fields, TimeZoneDto selectedField, Func<ValidatableUpdateTimeZoneViewModel, bool> actionCommandExt, string title, string actionName, bool observeDst, IAppSettingsPresenter appSettingsPresenter = null) : base(new ValidatableUpdateTimeZoneViewModelValidator(), appSettingsPresenter)
        {
            _fields = fields;
            _selectedFieldOriginal = selectedField;
            SelectedField = _selectedFieldOriginal;
            _actionCommandExt = actionCommandExt;
            _title = title;
            _actionName = actionName;
            _observeDstModel = observeDst;
            _observeDST = _observeDstModel;

            ActionCommand = new DelegateCommand(on_action_command);

            // Validates at construction so the validation state already reflects the initial
            // values, such as a null selection, before any edit.
            ValidateAllProperties();
        }

        private void on_action_command()
        {
            IsBusy = true;
            Task.Run(() =>
            {
                try
                {
                    if (_actionCommandExt(this))
                    {
                        // Adopting the current values as the baseline makes a later comparison
                        // find no difference until the user edits again.
                        _selectedFieldOriginal = SelectedField;
                        _observeDstModel = UsStandardDST;
                        IsDirty = false;
                    }
                }
                catch (Exception ex)
                {
                    // The error box is created on the UI thread through the dispatcher. The
                    // baseline is left unchanged, so the model stays dirty.
                    Application.Current.Dispatcher.Invoke(() => DialogService.Instance.ShowMessageBox(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK));
                }

                // Not in a finally block, but every exception is caught above, so the busy flag is
                // cleared on both paths.
                IsBusy = false;
            });
        }

        public TimeZoneDto SelectedField
        {
            get { return _selectedField; }
            set { SetProperty(ref _selectedField, value); }
        }

        public IList<TimeZoneDto> Fields
        {
            get { return _fields; }
            set { SetProperty(ref _fields, value); }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Busy toggles are not edits, so they are kept from recomputing IsDirty.
            if (propertyName == nameof(IsBusy))
            {
                return;
            }

            // Dirty when the selection differs from the baseline by Equals or the DST flag
            // differs. For example, a baseline of (zone A, true) edited to (zone B, true) is
            // dirty, and switching back to zone A makes it clean again.
            IsDirty = !Equals(_selectedFieldOriginal, SelectedField) || !(_observeDstModel == UsStandardDST);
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
            // Each setter raises a change, so after restoring both values the comparison finds
            // IsDirty false again.
            if (IsDirty)
            {
                SelectedField = _selectedFieldOriginal;
                UsStandardDST = _observeDstModel;
            }
        }

        public bool UsStandardDST
        {
            get {  return _observeDST; }
            set { SetProperty(ref _observeDST, value); }
        }
    }
}
