/*
 * Drives the division list screen. It loads divisions from the presenter into a default collection
 * view, which it sorts by DisplayName and filters by the selected state filter and the search
 * text. Selecting a division opens ConfigureDivisionView through region navigation, while
 * selecting an Invalid one offers to undefine it through the divisions service. Removals are
 * applied both to the bound Divisions list and to the presenter's list, so returning via the
 * navigation journal shows the same data. check_filters runs after each load or removal to show or
 * hide the Invalid filter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using renrelio.vbecs.Control.DialogService;
using Microsoft.Practices.ObjectBuilder2;
using Prism.Commands;
using Prism.Events;
using Prism.Logging;
using Prism.Mvvm;
using Prism.Regions;
using VBECS.ClientDomain.Extensions;
using VBECS.ClientDomain.ViewModels;
using VBECS.Common2.Message;
using VBECS.Common2.ServiceContract;
using VBECS.Contract.Events;
using VBECS.Contract.Interfaces;
using VBECS.Contract.Models.ToastMessage;
using VBECS.Module.ConfigureDivisions.Exceptions;
using VBECS.Module.ConfigureDivisions.Presenters;
using VBECS.Module.ConfigureDivisions.Resources;

namespace VBECS.Module.ConfigureDivisions.ViewModels
{
    public class ConfigureDivisionsViewModel : BindableBase, IRefresh, INavigationAware
    {
        private readonly IRegionManager _regionManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILoggerFacade _logger;
        private readonly IServiceAdapter<IDivisionsService> _divisionsService;
        private readonly DivisionsPresenter _divisionsPresenter;

        /// <summary>
        /// Starts as an empty list, so Divisions.All and Where in check_filters and
        /// on_clear_invalid_divisions work before the first load completes.
        /// </summary>
        private IList<IDivision> _divisions;
        private DivisionListItemViewModel _listItemViewModelSelected;
        private bool _isBusy;
        private bool _isEnabledForFocus;
        /// <summary>
        /// Default view over _divisions, built by create_filters; it stays null until the first
        /// load, which is why every Refresh on it uses the null-conditional call.
        /// </summary>
        private ICollectionView _itemsView;
        public ICommand SelectListItemCommand { get; }

        public ConfigureDivisionsViewModel(
            IDivisionsPresenter divisionsPresenter,
            IToastMessagePresenter toastMessagePresenter,
            IServiceAdapter<IDivisionsService> divisionsService,
            IEventAggregator eventAggregator,
            IRegionManager regionManager,
            ILoggerFacade logger)
        {
            _eventAggregator = eventAggregator;
            _regionManager = regionManager;
            _logger = logger;
            _divisionsService = divisionsService;
            _divisions = new List<IDivision>();

            // The injected presenter must be a DivisionsPresenter, because this cast throws
            // InvalidCastException for any other implementation.
            _divisionsPresenter = (DivisionsPresenter)divisionsPresenter;

            SelectListItemCommand = new DelegateCommand(on_select_command);

            // One id is shared by every Invalid-filter toast from this instance, so CloseMessage
            // can remove that toast when another filter is chosen.
            var invalidItemsNotificationId = Guid.NewGuid();

            // The callback gets the chosen filter. For Invalid it posts an information toast with
            // a clear-all action; for any other value it closes that toast. In both cases it
            // re-runs the view filter.
            ListFilter = new SelectListFilterViewModel(ListFilterEnum.All, (ListFilterEnum filter) =>
            {
                if (filter.Equals(ListFilterEnum.Invalid))
                {
                    var toast = new InformToastMessage(invalidItemsNotificationId, "Information", ListFilterEnum.Invalid.DescriptionAttr());
                    toast.Actions = new List<ToastMessageAction>() { new ToastMessageAction("Click here to Clear all invalid divisions", on_clear_invalid_divisions) };
                    _eventAggregator.GetEvent<AddToastMessageEvent>().Publish(new AddToastMessageEventPayload(toast));
                }
                else
                {
                    toastMessagePresenter.CloseMessage(invalidItemsNotificationId);
                }

                _itemsView?.Refresh();
            });
        }

        /// <summary>
        /// With no selection it does nothing. An Invalid item asks for confirmation and is
        /// undefined in place. Any other item navigates to ConfigureDivisionView with id, name and
        /// code as navigation parameters.
        /// </summary>
        private void on_select_command()
        {
            if (ListItemViewModelSelected == null)
                return;

            var parameters = new NavigationParameters();
            parameters.Add("id", ListItemViewModelSelected.Id);
            parameters.Add("name", ListItemViewModelSelected.DivisionName);
            parameters.Add("code", ListItemViewModelSelected.DivisionCode);

            if (ListItemViewModelSelected.State == DivisionStateEnum.Invalid)
            {
                var result = DialogService.Instance.ShowMessageBox(Messages.InvalidDivisionUndefineConfirmation,
                  "Warning", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel);

                if (result == MessageBoxResult.OK)
                {
                    IsBusy = true;

                    // The call is synchronous and blocks the UI thread; an Invalid item must have
                    // a VbecsId, because .Value throws InvalidOperationException when it is null.
                    var itemResponse = _divisionsService.Execute(s => s.Handle(new Common2.Dto.Divisions.UndefineInvalidDivisionCommand(ListItemViewModelSelected.VbecsId.Value, new byte[0])), false).Response;
                    if (!itemResponse.HasException)
                    {
                        _eventAggregator.GetEvent<AddToastMessageEvent>()
                            .Publish(new AddToastMessageEventPayload(
                                new SuccessToastMessage(Guid.NewGuid(), "Command", string.Format(Messages.DivisionHasBeenSuccessfullyCleared, ListItemViewModelSelected.DisplayName), 5000, false), false));

                        // Divisions mapped to the cleared one are undefined too, and any that
                        // still report Invalid afterwards leave both lists. ToList takes a copy
                        // first because the loop removes from Divisions, and removing from a list
                        // while enumerating it would throw.
                        Divisions.Cast<DivisionListItemViewModel>()
                                 .Where(d => d.MappedTo == ListItemViewModelSelected.VbecsId)
                                 .ToList()
                                 .ForEach(d =>
                                 {
                                     d.Undefine();
                                     if (d.State == DivisionStateEnum.Invalid)
                                     {
                                         Divisions.Remove(d);
                                         _divisionsPresenter.GetDivisions().Remove(d);
                                     }
                                 });

                        _divisionsPresenter.GetDivisions().Remove(ListItemViewModelSelected);
                        Divisions.Remove(ListItemViewModelSelected);
                    }

                    // Runs whether or not the service call failed, so the Invalid filter is hidden
                    // once no invalid divisions remain.
                    check_filters(false);
                    IsBusy = false;
                }

                return;
            }

            // Failures arrive in the navigation callback: the error is logged and shown as an
            // error toast naming the division.
            _regionManager.RequestNavigate("VbecsAdmin.ConfigurationSectionRegion", new Uri("ConfigureDivisionView", UriKind.Relative),
                nr =>
                {
                    if (nr.Error != null)
                    {
                        _logger.Log(nr.Error.Message, Category.Exception, Priority.Medium);

                        _eventAggregator.GetEvent<AddToastMessageEvent>()
                            .Publish(new AddToastMessageEventPayload(
                                new ErrorToastMessage(Guid.NewGuid(), "Error", string.Format(Messages.CantNavigate, ListItemViewModelSelected.DivisionName) + nr.Error.Message, null, false, nr.Error)));
                    }
                }, parameters);
        }

        /// <summary>
        /// IRefresh entry point. It passes false, so the current filter is kept instead of jumping
        /// to Invalid.
        /// </summary>
        public async void Refresh()
        {
            await this.refresh(false);
        }

        /// <summary>
        /// Clears the presenter, awaits the division list, then applies it through the dispatcher.
        /// A ServiceException only clears IsBusy; any other exception is logged and rethrown, and
        /// because the callers are async void it is raised on their synchronization context instead
        /// of being returned.
        /// </summary>
        private async Task refresh(bool enableInvalidFilterIfAny)
        {
            IsBusy = true;
            _divisionsPresenter.Reset();

            try
            {
                IList<IDivision> divisions = await _divisionsPresenter.GetDivisionsAsync();

                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Order matters: Divisions must hold the new list before create_filters builds
                    // the view over _divisions, and check_filters needs that list to look for
                    // Invalid items.
                    Divisions = divisions;
                    IsEnabledForFocus = true;
                    create_filters();
                    check_filters(enableInvalidFilterIfAny);
                    IsBusy = false;
                });
            }
            catch (ServiceException)
            {
                IsBusy = false;
            }
            catch (Exception ex)
            {
                _logger.Log("ConfigureDivisionsViewModel->Refresh: " + ex.Message, Category.Exception, Priority.High);
                IsBusy = false;
                throw;
            }
        }

        /// <summary>
        /// With no Invalid divisions, an Invalid selection falls back to All and the Invalid option
        /// is hidden. Otherwise the filter is reset and either Invalid is forced or the prior
        /// choice is restored. For example, when Defined was selected and refresh(true) finds an
        /// Invalid item, Invalid becomes selected. Single throws unless exactly one field matches
        /// the value.
        /// </summary>
        private void check_filters(bool enableInvalidFilterIfAny)
        {
            if (Divisions.All(u => u.State != DivisionStateEnum.Invalid))
            {
                if (ListFilter.SelectedField.Data == ListFilterEnum.Invalid)
                    ListFilter.SelectedField = ListFilter.Fields.Single(f => f.Data == ListFilterEnum.All);

                ListFilter.HideInvalidFilter();
            }
            else
            {
                // The selection is read before ListFilter.Reset so the same value can be selected
                // again afterwards.
                var selectedOriginal = ListFilter.SelectedField.Data;

                ListFilter.Reset();

                if (enableInvalidFilterIfAny)
                    ListFilter.SelectedField = ListFilter.Fields.First(f => f.Data == ListFilterEnum.Invalid);
                else
                    ListFilter.SelectedField = ListFilter.Fields.Single(f => f.Data == selectedOriginal); 
            }
        }

        /// <summary>
        /// Bound search text; each change re-runs the view filter through the OnPropertyChanged
        /// override.
        /// </summary>
        public string SearchData
        {
            get => _searchData;
            set
            {
                SetProperty(ref _searchData, value);
            }
        }
        private string _searchData = string.Empty;

        public SelectListFilterViewModel ListFilter { get; }

        public DivisionListItemViewModel ListItemViewModelSelected
        {
            get { return _listItemViewModelSelected; }
            set { SetProperty(ref _listItemViewModelSelected, value); }
        }

        public IList<IDivision> Divisions
        {
            get { return _divisions; }
            set { SetProperty(ref _divisions, value); }
        }

        public bool CanRefresh()
        {
            return true;
        }

        public bool IsEnabledForFocus
        {
            get { return _isEnabledForFocus; }
            set { SetProperty(ref _isEnabledForFocus, value); }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        /// <summary>
        /// With no back entry in the journal this is a fresh visit: the search is cleared and the
        /// list is reloaded, preselecting Invalid when any exist. Coming back through the journal
        /// reuses the presenter's list without calling the service.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (!navigationContext.NavigationService.Journal.CanGoBack)
            {
                SearchData = "";

                await this.refresh(true); 
                return;
            }

            Divisions = _divisionsPresenter.GetDivisions();
            _itemsView?.Refresh();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext) { }

        /// <summary>
        /// Hooks SearchData changes here so that typing refilters the list without a separate
        /// handler.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            if (args.PropertyName == nameof(SearchData))
            {
                _itemsView?.Refresh();
            }
        }

        /// <summary>
        /// GetDefaultView returns the view shared by every binding to this list instance, so the
        /// sort and filter set here apply to the bound UI. The first visible item is then
        /// preselected.
        /// </summary>
        private void create_filters()
        {
            _itemsView = CollectionViewSource.GetDefaultView(_divisions);
            _itemsView.SortDescriptions.Clear();
            _itemsView.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
            _itemsView.Filter = item_list_filters;
            ListItemViewModelSelected = get_first_element_from_view();
        }

        /// <summary>
        /// Returns the first item of the sorted, filtered view, or null when there is no view yet
        /// or no item passes the filter.
        /// </summary>
        private DivisionListItemViewModel get_first_element_from_view()
        {
            if (_itemsView == null || _itemsView.IsEmpty)
                return null;

            System.Collections.IEnumerator itemsViewEnumerator = _itemsView.GetEnumerator();
            itemsViewEnumerator.MoveNext();
            return (DivisionListItemViewModel)itemsViewEnumerator.Current;
        }

        /// <summary>
        /// An item passes when it is a DivisionListItemViewModel, its state matches the selected
        /// filter, and, if search text is set, the text occurs case-insensitively in its name or
        /// code.
        /// </summary>
        private bool item_list_filters(object item)
        {
            if (!(item is DivisionListItemViewModel vm))
                return false;

            // A filter value not handled in the switch leaves apply false, which hides every item.
            var apply = false;

            switch (ListFilter.SelectedField.Data)
            {
                case ListFilterEnum.All:
                    apply = true;
                    break;
                case ListFilterEnum.Defined:
                    apply = vm.State == DivisionStateEnum.Defined;
                    break;
                case ListFilterEnum.Undefined:
                    apply = vm.State == DivisionStateEnum.Undefined;
                    break;
                case ListFilterEnum.Mapped:
                    apply = vm.State == DivisionStateEnum.Mapped;
                    break;
                case ListFilterEnum.Invalid:
                    apply = vm.State == DivisionStateEnum.Invalid;
                    break;
            }

            if (!apply)
                return false;

            if (string.IsNullOrEmpty(SearchData))
                return true;

            // Name and code are joined with a newline, so a match cannot span both. For example,
            // name "Main" and code "ABC" give "Main\nABC": the search "ab" is found at index 5 and
            // passes, while "nA" is not found.
            var text = vm.DivisionName;
            text += Environment.NewLine + vm.DivisionCode;

            return System.Globalization.CultureInfo.InvariantCulture.CompareInfo.IndexOf(text, SearchData, System.Globalization.CompareOptions.IgnoreCase) >= 0;
        }

        /// <summary>
        /// Toast action for clearing every invalid division after confirmation. One undefine
        /// command per VbecsId is sent in a single ExecuteAsync batch keyed by id. Only the
        /// divisions whose response has no exception are undefined locally, and the success toast
        /// appears only when none failed.
        /// </summary>
        private async void on_clear_invalid_divisions(ToastMessageBase toast)
        {
            var result = DialogService.Instance.ShowMessageBox(Messages.InvalidDivisionsUndefineConfirmation,
                  "Warning", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel);

            if (result == MessageBoxResult.OK)
            {
                IsBusy = true;

                // The snapshot lets the later loop remove items from Divisions while it enumerates
                // this separate list.
                var invalidDivisions = Divisions.Where(u => u.State == DivisionStateEnum.Invalid).ToList();

                if (!invalidDivisions.Any())
                {
                    IsBusy = false;
                    return;
                }

                IDictionary<Guid, IDtoResponseEnvelop<DtoUnassigned>> undefineResults = await _divisionsService
                    .ExecuteAsync(invalidDivisions.Select(u => u.VbecsId.Value)
                    .ToDictionary(id => id, id => new Func<IDivisionsService, DtoUnassigned>(s => s.Handle(new Common2.Dto.Divisions.UndefineInvalidDivisionCommand(id, new byte[0])))), false);

                // This query is lazy and is re-evaluated on each Contains and Any call. The
                // dictionary does not change afterwards, so every evaluation gives the same ids.
                var failedUndefining = undefineResults.Where(x => x.Value.Response.HasException).Select(x => x.Key);

                invalidDivisions.Where(u => !failedUndefining.Contains(u.VbecsId.Value))
                                .ForEach(u =>
                                {
                                    ((DivisionListItemViewModel)u).Undefine();
                                    // An item is removed from both lists only if it still reports
                                    // Invalid after Undefine; otherwise it stays, showing its new
                                    // state.
                                    if (u.State == DivisionStateEnum.Invalid)
                                    {
                                        Divisions.Remove(u);
                                        _divisionsPresenter.GetDivisions().Remove(u);
                                    }
                                });

                // When any undefine fails, no toast is posted here, and the failed divisions
                // remain in the list as Invalid.
                if (!failedUndefining.Any())
                    _eventAggregator.GetEvent<AddToastMessageEvent>()
                        .Publish(new AddToastMessageEventPayload(
                            new SuccessToastMessage(Guid.NewGuid(), "Command", Messages.AllInvalidDivisionsSuccessfullyCleared, 5000, false), false));

                // Hides the Invalid filter and falls back to All once no invalid division remains;
                // otherwise keeps the current selection.
                check_filters(false);
                IsBusy = false;
            }
        }
    }
}
