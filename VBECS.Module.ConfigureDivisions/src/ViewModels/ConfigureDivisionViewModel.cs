/*
 * Runs the administration page for one division. On navigation or refresh it loads the division
 * list and the lookup lists through the presenter and finds the current division. It then works
 * out whether the division has a VBECS record and fetches that record. For a defined division it
 * builds one editor per setting. Each editor's save callback sends a command that carries the
 * record's current Version, then reloads the record so the next command carries the new one, and
 * patches the cached list item. A state command switches the page into the define, orders-mapping
 * or undefine flow.
 */
#region Namespaces

using Microsoft.Practices.ObjectBuilder2;
using Prism.Commands;
using Prism.Events;
using Prism.Logging;
using Prism.Regions;
using FluentValidation;
using renrelio.vbecs.Control.DialogService;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using VBECS.ClientDomain;
using VBECS.ClientDomain.Interfaces;
using VBECS.ClientDomain.Models;
using VBECS.ClientDomain.ViewModels;
using VBECS.ClientDomain.Validators;
using VBECS.Common2;
using VBECS.Common2.Dto.Divisions;
using VBECS.Common2.Dto.User;
using VBECS.Common2.Dto.VbecsEndPoint;
using VBECS.Common2.Dto.VistALink;
using VBECS.Common2.Message;
using VBECS.Common2.ServiceContract;
using VBECS.Contract.Events;
using VBECS.Contract.Interfaces;
using VBECS.Contract.Models.ToastMessage;
using VBECS.Module.ConfigureDivisions.Exceptions;
using VBECS.Module.ConfigureDivisions.Presenters;
using VBECS.Module.ConfigureDivisions.Resources;

#endregion

namespace VBECS.Module.ConfigureDivisions.ViewModels {
    /// <summary>
    /// Fields below are filled by OnNavigatedTo or Refresh and read later by the editor callbacks.
    /// Those callbacks run after loading has finished, so they always see the latest list and
    /// lookup values.
    /// </summary>
    public class ConfigureDivisionViewModel : CommandsEnabledBase, IRefresh {
        private readonly IServiceAdapter<IDivisionsService> _divisionsService;
        private readonly IAppSettingsPresenter _appSettingsPresenter;
        private readonly DivisionsPresenter _divisionsPresenter;
        private readonly IRegionManager _regionManager;
        private readonly ILoggerFacade _logger;
        private readonly INavigationBarPresenter _navigationBarPresenter;
        private readonly IServiceAdapter<INationalFacilityService> _facilitiesService;
        /// <summary>
        /// Administration record for _vbecsId, or null when the division has none. Its
        /// DivisionAtributes.Version goes into every command this class sends.
        /// </summary>
        private AdminDivisionDto _model;
        private IList<FacilityDto> _facilitiesModel;
        private IList<AccessionAreaDto> _accessionAreasModel;
        private IList<TimeZoneDto> _timeZonesModel;
        private IList<VistaDivisionDto> _vistaDivisions;
        /// <summary>
        /// Cached list items. Save callbacks change them in place, so later lookups see the new
        /// mapping, facility and service type without a reload.
        /// </summary>
        private IList<DivisionListItemViewModel> _divisions;
        private IList<String> _printers;
        /// <summary>
        /// Id of the division's list item, used to find the current row in _divisions; it is a
        /// separate value from _vbecsId.
        /// </summary>
        private Guid _id;
        /// <summary>
        /// VBECS record id. It is non-null only while the division is Defined or OrdersMapping.
        /// </summary>
        private Guid? _vbecsId;
        private DivisionStateEnum? _state;
        private string _mappedToName;
        /// <summary>
        /// VBECS id of the parent division this division's orders are mapped to; null when not
        /// mapped.
        /// </summary>
        private Guid? _mappedTo;
        private string _name;
        private string _code;
        private bool _isRefreshing;

        /// <summary>
        /// Gets an <see cref="ICommand" /> that executes the necessary command based on the given <seealso cref="DivisionStateEnum" />.
        /// </summary>
        public DelegateCommand<DivisionStateEnum?> StateCommand { get; }
        /// <summary>
        /// Opens the parent division's page; does nothing while MappedTo is null.
        /// </summary>
        public ICommand NavigateToParentCommand { get; }

        /// <summary>
        /// Gets the <see cref="DivisionStateEnum" /> of the currently displayed division.
        /// </summary>
        public DivisionStateEnum? State {
            get { return _state; }
            set { 
                SetProperty(ref _state, value);
            }
        }

        /// <summary>
        /// Display name of the parent division, resolved from the cached list; null when there is
        /// no parent or it is not in the list.
        /// </summary>
        public string MappedToName {
            get { return _mappedToName; }
            set { SetProperty(ref _mappedToName, value); }
        }

        public Guid? MappedTo {
            get {
                return _mappedTo;
            }
            set {
                SetProperty(ref _mappedTo, value);
            }
        }

        /// <summary>
        /// Gets the Name of the currently displayed division.
        /// </summary>
        public string Name {
            get {
                return _name;
            }
            set {
                SetProperty(ref _name, value);
            }
        }

        /// <summary>
        /// Gets the Code of the currently displayed division.
        /// </summary>
        public string Code {
            get {
                return _code;
            }
            set {
                SetProperty(ref _code, value);
            }
        }

        /// <summary>
        /// Set to true when loading starts and back to false on each exit path of the load methods.
        /// </summary>
        public bool IsRefreshing {
            get { return _isRefreshing; }
            set { SetProperty(ref _isRefreshing, value); }
        }

        /// <summary>
        /// Only stores dependencies and creates empty lists and the two commands; no data is loaded
        /// until OnNavigatedTo runs.
        /// </summary>
        public ConfigureDivisionViewModel(WindowClosingCompositeCommand closingCommand, IServiceAdapter<IDivisionsService> divisionsService, IEventAggregator eventAggregator, IAppSettingsPresenter appSettingsPresenter, INavigationBarPresenter navigationBarPresenter, IServiceAdapter<INationalFacilityService> facilitiesService, IToastMessagePresenter toastMessagePresenter, DivisionsPresenter divisionsPresenter, IRegionManager regionManager, ILoggerFacade logger)
            : base(closingCommand, eventAggregator, toastMessagePresenter) {
            _divisionsService = divisionsService;
            _appSettingsPresenter = appSettingsPresenter;
            _divisionsPresenter = divisionsPresenter;
            _regionManager = regionManager;
            _logger = logger;
            _navigationBarPresenter = navigationBarPresenter;
            _facilitiesService = facilitiesService;
            _divisions = new List<DivisionListItemViewModel>();
            _printers = new List<string>();
            StateCommand = new DelegateCommand<DivisionStateEnum?>(OnStateCommand);
            NavigateToParentCommand = new DelegateCommand(OnNavigateToParentCommand);
        }

        /// <summary>
        /// async void, so callers cannot await it. A ServiceException only clears the busy flag;
        /// any other exception is logged and rethrown.
        /// </summary>
        public override async void OnNavigatedTo(NavigationContext navigationContext) {
            // A fresh collection drops the editors of any division shown before.
            InnerViewModels = new ObservableCollection<IUpdateControlViewModel>();
            IsRefreshing = true;
            _navigationBarPresenter.SelectButton("ConfigureDivisionView");
            try {
                // Cleared so no state-specific controls show while the new division loads.
                State = null;
                // The "id" parameter must be present and boxed as a Guid; otherwise the cast
                // throws and lands in the general catch.
                _id = (Guid)navigationContext.Parameters["id"];
                Name = navigationContext.Parameters["name"] as string;
                Code = navigationContext.Parameters["code"] as string;
                var divisions = await _divisionsPresenter.GetDivisionsAsync();
                _divisions = divisions.Cast<DivisionListItemViewModel>().ToList();

                // Matches on id or code. Single throws when nothing matches, or when two items
                // match, for example one with the id and another with the code.
                var division = _divisions.Single(x => x.Id == _id || x.DivisionCode == Code );
                // The list item's values replace the navigation parameters, which serve only as
                // lookup keys.
                Name = division.DivisionName;
                Code = division.DivisionCode;
                _id = division.Id;

                // These VistA divisions are passed into every GetDivisionForAdministration call
                // below.
                _vistaDivisions = await _divisionsPresenter.GetVistaDivisions();

                _printers = await _divisionsPresenter.GetPrinters();
                _facilitiesModel = await _divisionsPresenter.GetFacilities();
                _accessionAreasModel = await _divisionsPresenter.GetAccessionAreas();
                _timeZonesModel = await _divisionsPresenter.GetTimeZones();

                State = division.State;
                // Only Defined and OrdersMapping keep their VbecsId. An Unmapped or Invalid item
                // gets null even if it still carries an id, so RefreshModel will not fetch a
                // record for it.
                _vbecsId = (division.State != DivisionStateEnum.Defined && division.State != DivisionStateEnum.OrdersMapping) ? (Guid?)null : division.VbecsId;
                MappedTo = division.MappedTo;

                // SingleOrDefault yields null when the parent is not in the cached list, so the
                // name shows empty rather than throwing.
                MappedToName = MappedTo != null ? _divisions.SingleOrDefault(x => x.VbecsId == MappedTo)?.DisplayName : null;

                // Not awaited because RefreshModel is async void; it manages IsRefreshing itself
                // and finishes after this method returns.
                RefreshModel();
            } catch (ServiceException) {
                IsRefreshing = false;
                return;
            } catch (Exception x) {
                _logger.Log("ConfigureDivisionViewModel->OnNavigatedTo: " + x.Message, Category.Exception, Priority.High);
                IsRefreshing = false;
                throw;
            }
        }
   
        /// <summary>
        /// Fetches the administration record for _vbecsId and rebuilds the editors. It starts from
        /// an empty editor collection on every call.
        /// </summary>
        private async void RefreshModel() {

            InnerViewModels = new ObservableCollection<IUpdateControlViewModel>();
            IsRefreshing = true;
            try {
                // With no VBECS id there is nothing to fetch. _model is cleared so no stale record
                // is used, and RefreshViewModels then stops early for the non-defined states.
                if (_vbecsId == null) {
                    _model = null;
                    // Invoke runs the rebuild on the UI thread and waits for it, because it fills
                    // the bound InnerViewModels collection.
                    Application.Current.Dispatcher.Invoke(RefreshViewModels);
                    return;
                }
                var dto = await _divisionsService.ExecuteAsync(x => x.GetDivisionForAdministration(_vbecsId.Value, _vistaDivisions));
                // On a service error the editor collection stays empty and _model keeps its
                // previous value.
                if (dto.Response.HasException) {
                    IsRefreshing = false;
                    return;
                }
                _model = dto.Result;
                // Only reached when the service returned a record, so RefreshViewModels can read
                // _model.
                Application.Current.Dispatcher.Invoke(RefreshViewModels);
            } finally {

                // Clears the busy flag on every path, including an exception from the service
                // call.
                IsRefreshing = false;
            }
        }


        /// <summary>
        /// Editors are built only for a defined division. Unmapped, OrdersMapping and Invalid show
        /// just the state controls. Any other state, including null, goes on to build the editors
        /// and therefore needs _vbecsId and _model to be set.
        /// </summary>
        private void RefreshViewModels() {
            if (State == DivisionStateEnum.Unmapped
                || State == DivisionStateEnum.OrdersMapping
                || State == DivisionStateEnum.Invalid) {
                IsRefreshing = false;
                return;
            }
            PrepareViewModelsForDefinedState(_vbecsId.Value);

            // All returns true for an empty user list, so a division with no users also gets the
            // missing-supervisor warning.
            if (_model.DivisionAtributes.VbecsDivisionFields.DivisionUsers.All(u => u.RoleType != UserRoleTypeEnum.Supervisor)) {
                var toast = new WarningToastMessage(Guid.NewGuid(), "Warning", Messages.NoSupervisorInDivision);
                toast.Actions = new List<ToastMessageAction>()
                {
                    new ToastMessageAction("Edit Users", action => {
                        // Navigation from the toast is skipped when can_leave_page returns false.
                        if (!can_leave_page()) {
                            return;
                        }
                        var parameters = new NavigationParameters();
                        parameters.Add("refresh", true);
                            _regionManager.RequestNavigate("VbecsAdmin.ConfigurationSectionRegion", new Uri("ConfigureUsersView", UriKind.Relative), (NavigationResult nr) => {
                            // A failed navigation is logged and reported as an error toast; the
                            // page stays as it is.
                            if (nr.Error != null) {
                                _logger.Log(nr.Error.Message, Category.Exception, Priority.Medium);
                                EventAggregator.GetEvent<AddToastMessageEvent>()
                                    .Publish(new AddToastMessageEventPayload(new ErrorToastMessage(Guid.NewGuid(), "Error",
                                        "Can't navigate to Edit Users view. Error: " + nr.Error.Message)));
                            }
                        }, parameters);
                    })
                };
                RegisterLocalToastMessage(toast);
            }
            IsRefreshing = false;
        }

        /// <summary>
        /// Every editor follows one pattern. It sends a command with the current Version; on
        /// success it calls reload_model so _model holds the new Version, publishes a success toast
        /// and returns true. On failure it returns false so the editor can keep its pending value.
        /// vbecsId is captured once, so the callbacks keep using the id that was current when they
        /// were built.
        /// </summary>
        private void PrepareViewModelsForDefinedState(Guid vbecsId) {
            InnerViewModels.Add(
                    new UpdateBooleanFieldViewModel(
                        _model.DivisionAtributes.VbecsDivisionFields.IsFullService,
                        "Full Service Division",
                        b => b ? "Mark as Full Service" : "Mark as Transfusion Only",
                        (vm) => {
                            // Execute is synchronous, so the UI thread waits for the service while
                            // the callback runs.
                            var response = _divisionsService.Execute(s => s.Handle(new AssignDivisionServiceTypeCommand(vbecsId, vm.Data, _model.DivisionAtributes.Version)));
                            if (!response.Response.HasException) {
                                reload_model(vbecsId);
                                // Keeps the cached list item in step; Single throws if no list
                                // item carries this VBECS id.
                                _divisions.Single(x => x.VbecsId == vbecsId).IsFullService = vm.Data;
                                var state = vm.Data ? "Full Service" : "Transfusion Only";

                                EventAggregator.GetEvent<AddToastMessageEvent>()
                                .Publish(new AddToastMessageEventPayload(
                                    new SuccessToastMessage(Guid.NewGuid(), "Command", String.Format(Messages.DivisionHasBeenSuccessfullyMarkedAs, state)) { MillisecondDisplayDuration = 5000 }));
                                
                                return true;
                            }
                            return false;
                        },
        (vm) => true,
                               _appSettingsPresenter));

            // Each facility is wrapped together with the facility service for the selector.
            var facilitiesStrings = _facilitiesModel.Select(x => new FacilityFieldViewModel(x, _facilitiesService)).ToList();
            InnerViewModels.Add(new ValidatableSelectFacilityViewModel(
            facilitiesStrings,
            facilitiesStrings.SingleOrDefault(x => x.FacilityId == _model.DivisionAtributes.VbecsDivisionFields.NationalFacilityId),
            (field) => {
                var response = _divisionsService.Execute(s => s.Handle(new AssignNewDivisionFacilityCommand(vbecsId, field.FacilityId, _model.DivisionAtributes.Version)));
                if (!response.Response.HasException) {
                    reload_model(vbecsId);
                    _divisions.Single(x => x.VbecsId == vbecsId).NationalFacilityName = field.FacilityName;
                    
                    EventAggregator.GetEvent<AddToastMessageEvent>()
                    .Publish(new AddToastMessageEventPayload(
                        new SuccessToastMessage(Guid.NewGuid(), "Command", Messages.FDAFacilitySuccessfullyAssociated) { MillisecondDisplayDuration = 5000 }));
                    
                    return true;
                }
                return false;
            },
            "Associated FDA Registered Facility",
            "Associate new facility",
            _appSettingsPresenter));

            // Offers divisions that are not Invalid and are either already mapped here or still
            // unmapped. For example, with A mapped here, B unmapped and C mapped to another
            // division, only A and B appear.
            var mappedDivisions = _divisions
                .Where(x => x.State != DivisionStateEnum.Invalid
                && (x.MappedTo == vbecsId || x.State == DivisionStateEnum.Unmapped))
                .Select(x => new MappedDivisionViewModel(x.Id, x.VbecsId, x.DivisionName, x.DivisionCode))
                .ToList();

            InnerViewModels.Add(new OrdersMappingViewModel(mappedDivisions, (divs) => {
                // Each checked row gets the id for its mapped record. The dictionary is keyed by
                // the row view model itself.
                var mappedIds = divs.Where(x => x.IsMapped).ToDictionary(x => x, x => get_mapped_division_id(x.DivisionCode));
                // A null value means one id lookup failed, so the whole save is dropped before any
                // command is sent.
                if (mappedIds.ContainsValue(null)) {
                    return false;
                }
                // Pairs each row with its command object. Unchecked rows get a null command object
                // and are sent in the second list by their DivisionId, which must therefore be set
                // for them.
                var mappedDivsDtos = divs.Select(x => new {
                    commandObject = x.IsMapped ?
                    new MappedDivision(mappedIds[x].Value, x.DivisionCode, x.DivisionName, vbecsId) :
                    null,
                    clientObject = x
                })
                .ToList();

                var response = _divisionsService.Execute(s => s.Handle(new AssignOrdersMappingCommand(
                    vbecsId,
                    mappedDivsDtos.Where(d => d.commandObject != null).Select(x => x.commandObject).ToList(),
                    mappedDivsDtos.Where(d => d.commandObject == null).Select(x => x.clientObject.DivisionId.Value).ToList(),
                    _model.DivisionAtributes.Version)));
                if (!response.Response.HasException) {
                    reload_model(vbecsId);
                    EventAggregator.GetEvent<AddToastMessageEvent>()
                     .Publish(new AddToastMessageEventPayload(
                   new SuccessToastMessage(Guid.NewGuid(), "Command", Messages.OrdersMappingSuccessfullyAssigned) { MillisecondDisplayDuration = 5000 }));

                    // Stores each checked row's assigned id in NewGuid, which the loop below
                    // copies into the list cache.
                    mappedDivsDtos.Where(x => x.commandObject != null).ForEach(x => x.clientObject.NewGuid = x.commandObject.Id);
                    // Checked rows now point to this division and take their new VBECS id;
                    // unchecked rows lose both. Single throws if a row's Id is not in the cache.
                    divs.ForEach(x => {
                        var division = _divisions.Single(d => d.Id == x.Id);
                        if (x.IsMapped) {
                            division.MappedTo = vbecsId;
                            division.VbecsId = x.NewGuid;
                        }
                        else {
                            division.MappedTo = null;
                            division.VbecsId = null;
                        }
                        });
                    return true;
                }
                return false;
            },
            EventAggregator,
            _appSettingsPresenter));

            // Each area's DTO is kept in Data and cast back to AccessionAreaDto when it is read.
            var accessionAreasStrings = _accessionAreasModel.Select(x => new StringField<object>(x.Name, x)).ToList();
            InnerViewModels.Add(new SelectSimpleFieldViewModel(
                accessionAreasStrings,
                accessionAreasStrings.SingleOrDefault(x => ((AccessionAreaDto)x.Data).Id == _model.DivisionAtributes.VbecsDivisionFields.AccessionAreaId),
                (field) => {
                    var response = _divisionsService.Execute(s => s.Handle(new AssignAccessionAreaCommand(vbecsId, ((AccessionAreaDto)field.Data).Id, _model.DivisionAtributes.Version)));
                    if (!response.Response.HasException) {
                        reload_model(vbecsId);
                        
                        EventAggregator.GetEvent<AddToastMessageEvent>()
                                    .Publish(new AddToastMessageEventPayload(new SuccessToastMessage(Guid.NewGuid(), "Command", Messages.AccessionAreaSuccessfullyAssigned) { MillisecondDisplayDuration = 5000 }));
                        return true;
                    }
                    return false;
                },
                "Accession Area",
                "Assign new accession area",
                _appSettingsPresenter));

            // Builds every whole minute from min to max inclusive. For example, min 5 and max 10
            // give a count of 10 - 5 + 1 = 6 and the options 5 to 10. If max is below min, the
            // count is negative and Enumerable.Range throws.
            var acceptableTimeoutStrings = Enumerable.Range(_model.DivisionAtributes.VbecsDivisionFields.LockInactivityTimeoutMin, _model.DivisionAtributes.VbecsDivisionFields.LockInactivityTimeoutMax - _model.DivisionAtributes.VbecsDivisionFields.LockInactivityTimeoutMin + 1).Select(x => new StringField<object>(x.ToString(), x)).ToList();
            InnerViewModels.Add(new SelectSimpleFieldViewModel(
                acceptableTimeoutStrings,
                acceptableTimeoutStrings.SingleOrDefault(x => (int)x.Data == _model.DivisionAtributes.VbecsDivisionFields.LockInactivityTimeout),
                (field) => {
                    var response = _divisionsService.Execute(s => s.Handle(new AssignNewLockTimeoutCommand(vbecsId, (int)field.Data, _model.DivisionAtributes.Version)));
                    if (!response.Response.HasException) {
                        reload_model(vbecsId);
                        
                        EventAggregator.GetEvent<AddToastMessageEvent>()
                                    .Publish(new AddToastMessageEventPayload(new SuccessToastMessage(Guid.NewGuid(), "Command", Messages.LockInactivityTimeoutFacilityHasSuccessfullyAssigned) { MillisecondDisplayDuration = 5000 }));
                        return true;
                    }
                    return false;
                },
                "Lock Timeout",
                "Assign new lock timeout",
                _appSettingsPresenter));

            // Receives the stored endpoint and its use indicator; the callback gets the edited
            // endpoint DTO and sends it as is.
            InnerViewModels.Add(new OptionalEndPointViewModel(
                _model.DivisionAtributes.VbecsDivisionFields.LabelPrinterEndPoint,
                _model.DivisionAtributes.VbecsDivisionFields.LabelPrinterUseIndicator,
                "Label Printing",
                "Assign new label printing",
                (dto) => {
                    var response = _divisionsService.Execute(s => s.Handle(new ChangeLabelPrinterEndPointCommand(vbecsId, dto, _model.DivisionAtributes.Version)));
                    if (!response.Response.HasException) {
                        reload_model(vbecsId);
                        
                        EventAggregator.GetEvent<AddToastMessageEvent>()
                                    .Publish(new AddToastMessageEventPayload(new SuccessToastMessage(Guid.NewGuid(), "Command", Messages.LabelPrintingSuccessfullyAssigned) { MillisecondDisplayDuration = 5000 }));
                        return true;
                    }
                    return false;
                },
                _appSettingsPresenter));

            var printerStrings = _printers.Select(x => new StringField<object>(x, x)).ToList();
            // The stored printer name is matched against the printer list; the result is null when
            // that printer is no longer in the list.
            var selectedPrinter = printerStrings.SingleOrDefault(x => x.Name == _model.DivisionAtributes.VbecsDivisionFields.ReportPrinter);
            // The editor is still added with no selection; its validator then asks the user to
            // choose a printer.
            if (selectedPrinter == null) {
                RegisterLocalToastMessage(
                    new WarningToastMessage(Guid.NewGuid(), "Warning", Messages.PleaseAssignCorrectReportPrinter));
            }
            InnerViewModels.Add(new ValidatableSelectSimpleFieldViewModel(
                printerStrings,
                selectedPrinter,
                (field) => {
                    var response = _divisionsService.Execute(s => s.Handle(new AssignReportPrinterCommand(vbecsId, (string)field.Data, _model.DivisionAtributes.Version)));
                    if (!response.Response.HasException) {
                        reload_model(vbecsId);
                        
                        EventAggregator.GetEvent<AddToastMessageEvent>()
                                    .Publish(new AddToastMessageEventPayload(new SuccessToastMessage(Guid.NewGuid(), "Command", Messages.ReportPrinterHasSuccessfullyAssigned) { MillisecondDisplayDuration = 5000 }));
                        return true;
                    }
                    return false;
                },
                "Report Printer",
                "Assign new report printer",
                new ValidatableSelectSimpleFieldViewModelValidator(Messages.SelectReportPrinter),
                _appSettingsPresenter));

            // The callback sends both the selected zone id and the DST flag in one command.
            InnerViewModels.Add(new ValidatableUpdateTimeZoneViewModel(
                _timeZonesModel,
                _timeZonesModel.SingleOrDefault(x => x.Id == _model.DivisionAtributes.VbecsDivisionFields.TimeZoneId),
                vm => {
                    var response = _divisionsService.Execute(s => s.Handle(new AssignTimeSettingsCommand(vbecsId, vm.UsStandardDST, vm.SelectedField.Id, _model.DivisionAtributes.Version)));
                    if (!response.Response.HasException) {
                        reload_model(vbecsId);
                        
                        EventAggregator.GetEvent<AddToastMessageEvent>()
                                    .Publish(new AddToastMessageEventPayload(new SuccessToastMessage(Guid.NewGuid(), "Command", Messages.TimeSettingsSuccessfullyAssigned) { MillisecondDisplayDuration = 5000 }));
                        return true;
                    }
                    return false;
                },
                "Time Zone",
                "Assign new time settings",
                _model.DivisionAtributes.VbecsDivisionFields.ObserveDst,
                _appSettingsPresenter));


            // The user list is passed without a save callback, so this editor sends no command
            // from here.
            InnerViewModels.Add(new DivisionUsersViewModel(_model.DivisionAtributes.VbecsDivisionFields.DivisionUsers));
        }

        /// <summary>
        /// Navigates this same view to the parent division. Single throws if the parent's VBECS id
        /// is not in the cached list.
        /// </summary>
        private void OnNavigateToParentCommand() {
            if (MappedTo == null) {
                return;
            }
            var parentDivision = _divisions.Single(x => x.VbecsId == MappedTo);
            var parameters = new NavigationParameters();
            parameters.Add("id", parentDivision.Id);
            parameters.Add("name", parentDivision.DivisionName);
            parameters.Add("code", parentDivision.DivisionCode);

            // OnNavigatedTo reads these three parameters to load the parent.
            _regionManager.RequestNavigate("VbecsAdmin.ConfigurationSectionRegion", new Uri("ConfigureDivisionView", UriKind.Relative), (NavigationResult nr) => {
                if (nr.Error != null) {
                    _logger.Log(nr.Error.Message, Category.Exception, Priority.Medium);
                    EventAggregator.GetEvent<AddToastMessageEvent>()
                        .Publish(new AddToastMessageEventPayload(new ErrorToastMessage(Guid.NewGuid(), "Error", $"Can't navigate to {parentDivision.DivisionName} view. Error: " + nr.Error.Message)));
                }
            }, parameters);
        }

        /// <summary>
        /// Handles only OrdersMapping, Defined and Unmapped; any other value does nothing. A null
        /// value, or can_leave_page returning false, also stops it.
        /// </summary>
        private void OnStateCommand(DivisionStateEnum? newState)
        {
            if (newState == null || !can_leave_page())
            {
                return;
            }

            // Replaces the editors with a single selector for the parent division.
            if (newState == DivisionStateEnum.OrdersMapping)
            {
                InnerViewModels = new ObservableCollection<IUpdateControlViewModel>();

                // Only Defined divisions are offered as parents; each option carries the list item
                // id, which is looked up again on save.
                var selectParentVM = new ValidatableSelectParentDivisionViewModel(
                    _divisions.Where(x => x.State == DivisionStateEnum.Defined).Select(x => new ParentDivisionField(x.DisplayName, x.Id)).ToList(),
                    (div) => {
                        var selectedParent = _divisions.Single(d => d.Id == div.Data);
                        // A parent without a VBECS id cannot receive mappings, so the callback
                        // throws instead of returning false.
                        if (selectedParent.VbecsId == null) {
                            throw new InvalidOperationException("Orders mapping can be assigned only to Defined division");
                        }
                        var division = _divisions.Single(d => d.Id == _id);
                        // Gets the id for this division's new mapped record; a failed lookup
                        // aborts the save with false.
                        var newDivisionId = get_mapped_division_id(division.DivisionCode);
                        if (newDivisionId == null) {
                            return false;
                        }
                        // The command is keyed by the parent's VBECS id and lists this division as
                        // its only new mapping. The unmap list and the version are both null.
                        var response = _divisionsService.Execute(s => s.Handle(new AssignOrdersMappingCommand(selectedParent.VbecsId.Value, new List<MappedDivision> { new MappedDivision(newDivisionId.Value, division.DivisionCode, division.DivisionName, selectedParent.VbecsId.Value) }, null, null)));
                        if (!response.Response.HasException) {
                            
                            EventAggregator.GetEvent<AddToastMessageEvent>()
                            .Publish(new AddToastMessageEventPayload(
                                new SuccessToastMessage(Guid.NewGuid(), "Command", String.Format(Messages.OrdersSuccessfullyMapped, div.Name)) { MillisecondDisplayDuration = 5000 }));

                            // Updates the cache and the bound properties. State is read back from
                            // the list item after its MappedTo and VbecsId have changed.
                            division.MappedTo = selectedParent.VbecsId;
                            MappedTo = division.MappedTo;
                            MappedToName = selectedParent.DisplayName;
                            division.VbecsId = newDivisionId;
                            State = division.State;
                            // Set so that the RefreshModel run after completion fetches this
                            // division's new record.
                            _vbecsId = division.VbecsId;
                            return true;
                        }
    return false;
                    }, 
                    "VBECS Division",
                    "Assign orders mapping",
                    _appSettingsPresenter);

                // After a successful save, RefreshModel rebuilds the page for the new state.
                selectParentVM.ActionSuccessfulyCompleted += (object sender, EventArgs args) => RefreshModel();

                InnerViewModels.Add(selectParentVM);
            }

            if (newState == DivisionStateEnum.Defined)
            {
                // Replaces the editors with the define form, which is prefilled from the lookup
                // lists loaded earlier.
                InnerViewModels = new ObservableCollection<IUpdateControlViewModel>();

                var division = _divisions.Single(d => d.Id == _id);
                var definDivVM = new DefineDivisionViewModel(
                    division.DivisionCode,
                    division.DivisionName,
                    _facilitiesModel,
                    _accessionAreasModel,
                    _timeZonesModel,
                    _printers,
                    vm => {
                        // If the service finds an inactive division with this code, its id is
                        // reused; otherwise a new Guid is created.
                        var dto = _divisionsService.Execute(s => s.FindInactiveDivisionIdByCode(division.DivisionCode));
                        if (dto.Response.HasException) {
                            return false;
                        }
                        var newDivisionId = dto.Result.Value ?? Guid.NewGuid();

                        // A single command carries every initial setting taken from the form's
                        // selections; its last argument is null.
                        var response = _divisionsService.Execute(s => s.Handle(new DefineDivisionCommand(
                            newDivisionId,
                            division.DivisionCode,
                            division.DivisionName,
                            vm.SelectFacility.SelectedField.FacilityId,
                            (int)vm.SelectAccessionArea.SelectedField.Data,
                            vm.SelectTimeZoneViewModel.SelectedField.Id,
                            vm.SelectTimeZoneViewModel.UsStandardDST,
                            (int)vm.SelectLockTimeout.SelectedField.Data,
                            (string)vm.SelectPrinter.SelectedField.Data,
                            vm.IsFullFacility.Data,
                            null)));
                        if (!response.Response.HasException) {
                            
                            EventAggregator.GetEvent<AddToastMessageEvent>()
                             .Publish(new AddToastMessageEventPayload(
                                new SuccessToastMessage(Guid.NewGuid(), "Command", Messages.DivisioSuccessfullyDefined) { MillisecondDisplayDuration = 5000 }));

                            // The cached item becomes a defined, top-level division, so any parent
                            // mapping is cleared here and in the bound properties.
                            division.VbecsId = newDivisionId;
                            division.IsFullService = vm.IsFullFacility.Data;
                            division.NationalFacilityName = vm.SelectFacility.SelectedField.FacilityName;
                            division.MappedTo = null;
                            MappedTo = null;
                            MappedToName = null;
                            State = division.State;
                            _vbecsId = division.VbecsId;
                            return true;
                        }
                        return false;
                    },
                    _facilitiesService);

                definDivVM.ActionSuccessfulyCompleted += (object sender, EventArgs args) => RefreshModel();

                InnerViewModels.Add(definDivVM);
            }

            // Undefine flow. When MappedTo is set, the same command removes the orders mapping
            // instead, and the messages change to match.
            if (newState == DivisionStateEnum.Unmapped)
            {
                // A division without a VBECS record cannot be undefined.
                if (_vbecsId == null) {
                    throw new InvalidOperationException(Messages.CantUndefineNotDefinedDivision);
                }

                // Blocked while any other division maps its orders here. The check compares
                // against _model's Id, so it relies on the record having been loaded.
                var mappedDivs = _divisions.Any(x => x.MappedTo == _model.DivisionAtributes.Id);
                if (mappedDivs) {
                    RegisterLocalToastMessage(
                        new WarningToastMessage(Guid.NewGuid(), "Warning", Messages.RemoveOrdersMappingFirst));
                    return;
                }

                // A mapped division warns that its mapping will be removed. Otherwise, if users
                // exist, it lists each user as "name (role)" with commas in the name turned into
                // spaces. Failing both, it warns that the VistA division will be unassociated.
                var warningMessage = MappedTo != null ?
                    string.Format(Messages.ThisOperationWillRemoveOrdersMapping, _model.DivisionName) :
                    _model.DivisionAtributes.VbecsDivisionFields.DivisionUsers.Count > 0 ?
                        Messages.AllRolesForAllUsersWithinWillBeRemoved + Environment.NewLine + (_model.DivisionAtributes.VbecsDivisionFields.DivisionUsers.Select(x => $"{x.VistAUserName?.Replace(',', ' ')} ({x.UserRoleName})").JoinStrings(Environment.NewLine)) :
                        string.Format(Messages.ThisOperationWillUnassociateVistADivisionFromVBECS, _model.DivisionName);

                // Cancel is the default button; only OK goes on to send the command.
                if (DialogService.Instance.ShowMessageBox(warningMessage, MappedTo != null ? Messages.AreYouSureYouWouldLikeUnmapOrders : Messages.AreYouSureYouWouldLikeUndefineCurrentDivision, MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel) == MessageBoxResult.OK) {
                    var division = _divisions.Single(d => d.Id == _id);

                    // Sent with the loaded record's Version.
                    var response = _divisionsService.Execute(s => s.Handle(new UndefineDivisionCommand(_vbecsId.Value, _model.DivisionAtributes.Version)));
                    if (!response.Response.HasException) {
                        
                        EventAggregator.GetEvent<AddToastMessageEvent>()
                            .Publish(new AddToastMessageEventPayload(new SuccessToastMessage(Guid.NewGuid(), "Command", MappedTo != null ? String.Format(Messages.OrdersHaveBeenSuccessfullyUnmapped, MappedToName) : Messages.DivisionHasBeenSuccessfullyUndefined) { MillisecondDisplayDuration = 5000 }));

                        // Clears every trace of the record locally and empties the editors, so no
                        // stale editor can send a command.
                        division.Undefine();
                        State = division.State;
                        _vbecsId = null;
                        MappedToName = null;
                        MappedTo = null;
                        _model = null;
                        InnerViewModels = new ObservableCollection<IUpdateControlViewModel>();

                        // Goes back in the region journal when an earlier page exists; otherwise
                        // the emptied page stays.
                        var regionNavigation = _regionManager.Regions["VbecsAdmin.ConfigurationSectionRegion"].NavigationService;
                        if (regionNavigation.Journal.CanGoBack) {
                            regionNavigation.Journal.GoBack();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the division again after one of its editors changed it, so that the next command carries its new version.
        /// </summary>
        private void reload_model(Guid vbecsId) {
            // On a service error _model is left unchanged, so later commands still carry the old
            // Version.
            var dto = _divisionsService.Execute(s => s.GetDivisionForAdministration(vbecsId, _vistaDivisions), true);
            if (!dto.Response.HasException) {
                _model = dto.Result;
            }
        }

        /// <summary>
        /// Returns null when the lookup fails. Otherwise it returns the id of an inactive mapped
        /// division with this code, or a new Guid when there is none.
        /// </summary>
        private Guid? get_mapped_division_id(string divisionCode) {
            var dto = _divisionsService.Execute(s => s.FindInactiveMappedDivisionIdByCode(divisionCode));
            if (dto.Response.HasException) {
                return null;
            }
            return dto.Result.Value ?? Guid.NewGuid();
        }

        /// <summary>
        /// Does nothing when can_leave_page returns false. It resets the presenter first so the
        /// division list is fetched again rather than reused.
        /// </summary>
        public async void Refresh() {
            if (can_leave_page()) {
                IsRefreshing = true;
                try {
                    _divisionsPresenter.Reset();
                    var divisions = await _divisionsPresenter.GetDivisionsAsync();
                    _divisions = divisions.Cast<DivisionListItemViewModel>().ToList();
                    // Looks up by Code only, unlike OnNavigatedTo. SingleOrDefault still throws on
                    // duplicate codes, which the general catch logs and rethrows.
                    var division = _divisions.SingleOrDefault(x => x.DivisionCode == Code);
                    // A vanished division is shown as Invalid with every id cleared; RefreshModel
                    // then clears _model and builds no editors.
                    if (division == null) {
                        EventAggregator.GetEvent<AddToastMessageEvent>()
                            .Publish(new AddToastMessageEventPayload(
                                new ErrorToastMessage(Guid.NewGuid(), "Error", Messages.DivisionIsNotFound)));
                        State = DivisionStateEnum.Invalid;
                        _vbecsId = null;
                        MappedTo = null;
                        MappedToName = null;
                        RefreshModel();
                        return;
                    }
                    _vistaDivisions = await _divisionsPresenter.GetVistaDivisions();

                    _accessionAreasModel = await _divisionsPresenter.GetAccessionAreas();
                    _timeZonesModel = await _divisionsPresenter.GetTimeZones();

                    _printers = await _divisionsPresenter.GetPrinters();
                    _facilitiesModel = await _divisionsPresenter.GetFacilities();

                    Name = division.DivisionName;
                    Code = division.DivisionCode;
                    State = division.State;
                    // Same rule as OnNavigatedTo: only Defined and OrdersMapping keep a VBECS id.
                    _vbecsId = (division.State != DivisionStateEnum.Defined && division.State != DivisionStateEnum.OrdersMapping) ? (Guid?)null : division.VbecsId;
                    MappedTo = division.MappedTo;
                    MappedToName = MappedTo != null ? _divisions.SingleOrDefault(x => x.VbecsId == MappedTo)?.DisplayName : null;
                    // _id follows the item found by code, so later Single lookups by _id hit the
                    // refreshed list.
                    _id = division.Id;

                    RefreshModel();
                } catch (ServiceException) {
                    IsRefreshing = false;
                    return;
                } catch (Exception x) {
                    _logger.Log("ConfigureDivisionViewModel->Refresh: " + x.Message, Category.Exception, Priority.High);
                    IsRefreshing = false;
                    throw;
                }
            }
        }

        /// <summary>
        /// Always allows a refresh; the leave check is made inside Refresh itself.
        /// </summary>
        public bool CanRefresh() => true;
    }
}
