/*
 * Collects the settings for a new division in six child field view models: facility, accession
 * area, lock timeout, full-service flag, time zone and report printer. Each child is built from
 * the lists the caller passes in. Every child's PropertyChanged feeds one handler, which keeps
 * this model's IsDirty and IsDirtyAndValid in step with the children. The action command hands
 * this view model to a caller-supplied function on a worker thread and marks the form busy while
 * it runs. It raises ActionSuccessfulyCompleted only when that function returns true.
 */
using FluentValidation;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using renrelio.vbecs.Control.DialogService;
using System.Windows.Threading;
using VBECS.ClientDomain.Models;
using VBECS.ClientDomain.ViewModels;
using VBECS.Module.ConfigureDivisions.Resources;
using VBECS.Module.ConfigureDivisions.Validators;
using VBECS.Common2.Dto.Divisions;
using VBECS.Common2.Dto.VistALink;
using VBECS.Common2.ServiceContract;
using VBECS.Contract.Interfaces;

namespace VBECS.Module.ConfigureDivisions.ViewModels
{
    public class DefineDivisionViewModel : ValidatableControlViewModel
    {
        /// <summary>
        /// Caller-supplied save step. It receives this view model and returns true on success; any
        /// exception it throws is caught and shown in an error box.
        /// </summary>
        private readonly Func<DefineDivisionViewModel, bool> _actionCommandExt;

        /// <summary>
        /// Raised only after a successful action, once IsBusy is already false. It is raised on the
        /// worker thread, not the UI thread.
        /// </summary>
        public event EventHandler ActionSuccessfulyCompleted;

        public DelegateCommand ActionCommand { get; }

        public DefineDivisionViewModel(string divisionCode, string divisionName, IList<FacilityDto> facilities, IList<AccessionAreaDto> accessionAreas, IList<TimeZoneDto> timeZonesModel, IList<string> printers, Func<DefineDivisionViewModel, bool> actionCommandExt, IServiceAdapter<INationalFacilityService> facilitiesService, IAppSettingsPresenter appSettingsPresenter = null) : base(new DefineDivisionViewModelValidator(), appSettingsPresenter)
        {
            // Each facility DTO is wrapped together with the facility service so its details can
            // be loaded lazily. No facility starts selected.
            SelectFacility = new ValidatableSelectFacilityViewModel(facilities.Select(x => new FacilityFieldViewModel(x, facilitiesService)).ToList(), null, field => false, "Associated FDA Registered Facility:", null, appSettingsPresenter); 
            SelectAccessionArea = new ValidatableSelectSimpleFieldViewModel(accessionAreas.Select(x => new StringField<object>(x.Name, x.Id)).ToList(), null, field => false, "Accession Area:", null, new ValidatableSelectFieldViewModelValidator(Messages.SelectAccessionArea), appSettingsPresenter);

            // Enumerable.Range(5, 10) yields ten values, 5 through 14, each shown as its text and
            // carrying the int as its data; the entry for 5 is preselected.
            var timeouts = Enumerable.Range(5, 10).Select(x => new StringField<object>(x.ToString(), x)).ToList();
            SelectLockTimeout = new SelectSimpleFieldViewModel(timeouts, timeouts.SingleOrDefault(x => (int) x.Data == 5), field => false, "Lock Timeout:", null, appSettingsPresenter);

            // A new division starts with the full-service flag set to true.
            IsFullFacility = new UpdateBooleanFieldViewModel(true, "Full Service Division:", string.Empty, vm => false, vm => true, appSettingsPresenter); 
            // The time zone starts unselected, with the DST flag off.
            SelectTimeZoneViewModel = new ValidatableUpdateTimeZoneViewModel(timeZonesModel, null, field => false, "Time Zone:", null, false, appSettingsPresenter); 
            SelectPrinter = new ValidatableSelectSimpleFieldViewModel(printers.Select(x => new StringField<object>(x, x)).ToList(), null, field => false, "Report Printer:", null, new ValidatableSelectFieldViewModelValidator(Messages.SelectReportPrinter), appSettingsPresenter);

            // These subscriptions are the only way child edits reach this model's dirty and valid
            // flags.
            SelectFacility.PropertyChanged += OnPropertyChanged;
            SelectAccessionArea.PropertyChanged += OnPropertyChanged;
            SelectTimeZoneViewModel.PropertyChanged += OnPropertyChanged;
            SelectPrinter.PropertyChanged += OnPropertyChanged;
            IsFullFacility.PropertyChanged += OnPropertyChanged;
            SelectLockTimeout.PropertyChanged += OnPropertyChanged;

            _actionCommandExt = actionCommandExt;
            ActionCommand = new DelegateCommand(on_action_command);
        }

        private void on_action_command()
        {
            IsBusy = true;
            System.Threading.Tasks.Task.Run(() =>
            {
                var success = false;

                try
                {
                    // This runs on a thread-pool thread, so the supplied function must marshal any
                    // UI work itself.
                    success = _actionCommandExt(this);

                    if (success)
                    {
                        // Clearing IsDirtyAndValid marks the saved values as no longer pending;
                        // the flag is recomputed on the next non-IsDirty change from a child.
                        IsDirtyAndValid = false;

                        // Invoking an empty action at ContextIdle priority blocks this worker
                        // until the dispatcher has drained pending higher-priority work, such as
                        // binding and layout updates. Only then is IsBusy cleared and the event
                        // raised.
                        Application.Current.Dispatcher.Invoke(() => { }, DispatcherPriority.ContextIdle);
                    }
                }
                catch (Exception ex)
                {
                    // The message box is shown through the dispatcher because it must be created
                    // on the UI thread. In this path success stays false, so no completion event
                    // follows.
                    Application.Current.Dispatcher.Invoke(() => DialogService.Instance.ShowMessageBox(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK));
                }
                finally
                {
                    // Runs on every path, including after a caught exception, so the form never
                    // stays busy.
                    IsBusy = false;

                    if (success)
                    {
                        ActionSuccessfulyCompleted?.Invoke(this, EventArgs.Empty);
                    }
                }
            });
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // An IsDirty change in any child sets this model dirty when at least one of the six
            // children is dirty.
            if (propertyChangedEventArgs.PropertyName == "IsDirty")
            {
                IsDirty = SelectFacility.IsDirty || SelectAccessionArea.IsDirty || SelectTimeZoneViewModel.IsDirty || SelectPrinter.IsDirty || IsFullFacility.IsDirty || SelectLockTimeout.IsDirty;
            }
            else
            {
                // Any other child property change recomputes IsDirtyAndValid. It is true only when
                // the facility, accession area, time zone and printer all have a selection; lock
                // timeout and the full-service flag are not checked. For example, with the printer
                // still null it stays false.
                IsDirtyAndValid = SelectFacility.SelectedField != null;
                IsDirtyAndValid = IsDirtyAndValid && SelectAccessionArea.SelectedField != null;
                IsDirtyAndValid = IsDirtyAndValid && SelectTimeZoneViewModel.SelectedField != null;
                IsDirtyAndValid = IsDirtyAndValid && SelectPrinter.SelectedField != null;
            }
        }

        protected override void do_on_property_changed(string propertyName = null)
        {
        }

        public override void Reset()
        {
        }
        
        public ValidatableSelectFacilityViewModel SelectFacility { get; }

        public ValidatableSelectSimpleFieldViewModel SelectAccessionArea { get; }

        public SelectSimpleFieldViewModel SelectLockTimeout { get; }

        public ValidatableSelectSimpleFieldViewModel SelectPrinter { get; }

        public ValidatableUpdateTimeZoneViewModel SelectTimeZoneViewModel { get; }

        public UpdateBooleanFieldViewModel IsFullFacility { get; }
    }
}
