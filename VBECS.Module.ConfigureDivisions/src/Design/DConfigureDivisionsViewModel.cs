/*
 * Provides a fixed list of five division list items and a list filter, with no service behind
 * them. The constructor fills Divisions, creates ListFilter starting at the Defined choice, and
 * clears IsBusy. Divisions, the selected item and IsBusy notify on change through Prism's
 * SetProperty, while the remaining properties are fixed or plain.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Prism.Mvvm;
using VBECS.ClientDomain.Extensions;
using VBECS.ClientDomain.ViewModels;
using VBECS.Module.ConfigureDivisions.Presenters;
using VBECS.Module.ConfigureDivisions.ViewModels;

namespace VBECS.Module.ConfigureDivisions.Design
{
    public class DConfigureDivisionsViewModel: BindableBase
    {
        private ObservableCollection<DivisionListItemViewModel> _divisions;
        private DivisionListItemViewModel _listItemViewModelSelected;
        private bool _isBusy;



        public DConfigureDivisionsViewModel()
        {
            // The five items use three DivisionListItemViewModel constructor shapes, with five,
            // seven and three arguments. Each ends in (DivisionsPresenter)null; the cast gives the
            // null a type so the compiler can pick the overload, and without it the call may be
            // ambiguous. Three items share code "589A4", one has a null name, and several carry
            // long text, so the list holds repeated codes, a missing name and long values.
            Divisions = new ObservableCollection<DivisionListItemViewModel>
                        {
                             new DivisionListItemViewModel(
                                                       "589GB",
                                                   "RIVERTON",
                                                   System.Guid.NewGuid(),
                                                   System.Guid.NewGuid(),
                                                   (DivisionsPresenter)null),
                             new DivisionListItemViewModel(
                                   "589A4",
                                                   "LAKESIDE MEDICAL CENTER",
                                                   System.Guid.NewGuid(),
                                                   "Facility B, long, long, long, long, long, long, long, long, long, long",
                                                   false,
                                                    "LAKESIDE MEDICAL CENTER",
                                                   (DivisionsPresenter)null),
                             new DivisionListItemViewModel(
                                                    "589CC",
                                                   "MAPLE GROVE",
                                                   (DivisionsPresenter)null),
                             new DivisionListItemViewModel(
                                                   "589A4",
                                                   null,
                                                   System.Guid.NewGuid(),
                                                   "Facility C",
                                                   false,
                                                    "Northfield, Oakdale",
                                                   (DivisionsPresenter)null),
                             new DivisionListItemViewModel(
                                          "589A4",
                                                   "LAKESIDE MEDICAL CENTER, Long Name, Long Name, Long Name, Long Name",
                                                   System.Guid.NewGuid(),
                                                   "Facility B",
                                                   false,
                                                    "VistA div name",
                                                   (DivisionsPresenter)null),
                        };

            // ListFilter is built once and exposed read-only, starting on the Defined choice of
            // ListFilterEnum.
            ListFilter =
                new SelectListItemViewModel<ListFilterEnum>(ListFilterEnum.Defined,
                    filter =>
                    {

                    });

            // Runs after the list is built; because SetProperty notifies only on change and false
            // is already the field's default, no notification is raised here.
            IsBusy = false;


        }

        public ICommand SelectListItemCommand { get; }
        public SelectListItemViewModel<ListFilterEnum> ListFilter { get; }
        public ObservableCollection<DivisionListItemViewModel> Divisions
        {
            get => _divisions;
            set => SetProperty(ref _divisions, value);
        }

        /// <summary>
        /// Holds the item a view selects; changing it notifies but starts no other work in this
        /// class.
        /// </summary>
        public DivisionListItemViewModel ListItemViewModelSelected
        {
            get => _listItemViewModelSelected;
            set => SetProperty(ref _listItemViewModelSelected, value);
        }
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }
        /// <summary>
        /// IsEnabledForFocus is fixed at true and SearchData starts empty; as auto-properties,
        /// neither raises PropertyChanged when changed.
        /// </summary>
        public bool IsEnabledForFocus { get; } = true;
        public string SearchData { get; set; } = "";

    }

}
