/*
 * Builds the full state of one division editor in its constructor from fixed, hard-coded values,
 * without calling any service. The constructor creates lists of facilities, accession areas, time
 * zones, printers, division users and mapped divisions, and wraps them in the module's field view
 * models. It collects those into InnerViewModels, the one list a view can enumerate to get an
 * editor per field. Validation callbacks are lambdas that always accept, and the trailing
 * arguments are null.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Mvvm;
using VBECS.ClientDomain.Interfaces;
using VBECS.ClientDomain.Models;
using VBECS.ClientDomain.ViewModels;
using VBECS.Common2.Dto.Divisions;
using VBECS.Common2.Dto.User;
using VBECS.Common2.Dto.VistALink;
using VBECS.Contract.Interfaces;
using VBECS.Module.ConfigureDivisions.ViewModels;

namespace VBECS.Module.ConfigureDivisions.Design
{
    public class DConfigureDivisionViewModel: BindableBase
    {
        private ObservableCollection<IUpdateControlViewModel> _innerViewModels;
        private string _name;
        private string _code;
        private bool _isDirty;
        private bool _isBusy;
        private bool _isRefreshing;


        public DConfigureDivisionViewModel()
        {
            Name = "RIVERTON";
            Code = "589GB";
            // Holds one facility; the same list feeds DefineDivisionViewModel and, once wrapped,
            // the facility selector, which preselects its first and only entry.
            var mappedFacilities = new System.Collections.Generic.List<FacilityDto> { new FacilityDto (System.Guid.NewGuid() , "1244352", "Sample Health System6")};
            var facilityFieldViewModels = mappedFacilities.Select(x => new FacilityFieldViewModel(x, null)).ToList();

            var areasDto = new System.Collections.Generic.List<AccessionAreaDto>
                            {
                                new AccessionAreaDto(1,"Blood Bank"),
                                new AccessionAreaDto(2, "Coblood Bank"),
                                new AccessionAreaDto(3,"Leblood Bank"),
                                new AccessionAreaDto(4, "Toblood Bank"),
                                new AccessionAreaDto(5,"Wiblood Bank")
                            };

            // Wraps each area as a StringField whose name is the area name and whose data is the
            // DTO itself, so a selection carries the whole AccessionAreaDto.
            var areaModels = areasDto.Select(x => new StringField<object>(x.Name, x)).ToList();

            // The raw DTO list, not wrapped fields, goes both to DefineDivisionViewModel and later
            // to the time zone editor.
            var hoursDto = new System.Collections.Generic.List<TimeZoneDto>
                            {
                                new TimeZoneDto( 's', "Central Standard","Central Standard"),
                                new TimeZoneDto( 'c', "China Coast","China Coast"),
                                new TimeZoneDto( 'e', "Eastern Standard","Eastern Standard")
                            };

            var reportPrintersDto = new System.Collections.Generic.List<string>
                            {
                                "printer 1",
                                "printer 2",
                                "printer 3"
                            };

            // Three users with distinct role values (Tech, Commander, Administrator), each given
            // new random ids, so every construction yields different Guids.
            var divisionUsers = new System.Collections.Generic.List<DivisionUser>
                            {
                                new DivisionUser(System.Guid.NewGuid(), System.Guid.NewGuid(), "Bruce Willis", "Technologist", UserRoleTypeEnum.Tech,  "Bruce Willis","111"),
                                new DivisionUser(System.Guid.NewGuid(), System.Guid.NewGuid(), "Al Pacino", "Commander", UserRoleTypeEnum.Commander, "Al Pacino","222"),
                                new DivisionUser(System.Guid.NewGuid(), System.Guid.NewGuid(), "Mel Gibson", "Potato",  UserRoleTypeEnum.Administrator, "Mel Gibson","333")
                            };

            // Starts the list with five editors in a fixed sequence: users, division definition,
            // facility, full service flag and accession area. The adds below append four more,
            // giving nine. The accession selector preselects areaModels[1], the second area, and
            // the facility selector indexes [0], which needs a non-empty list. The full service
            // label lambda picks its text from the flag, so true, the starting value, yields "Mark
            // as Full Service".
            InnerViewModels = new ObservableCollection<IUpdateControlViewModel>
            {
                new DivisionUsersViewModel(divisionUsers),

                // Name
                new DefineDivisionViewModel("584B",
                                            "RIVERTON",
                                            mappedFacilities,
                                            areasDto,
                                            hoursDto,
                                            reportPrintersDto,
                                            vm => true,
                                            null,
                                            null),

                // Facility
                new ValidatableSelectFacilityViewModel(facilityFieldViewModels,
                                                       facilityFieldViewModels[0],
                                          field => true,
                                           "Select Facility",
                                           "Assign new facility",
                                           null),

                // Full Service
                new UpdateBooleanFieldViewModel(true,
                                                "Division Full Service",
                                                b => b ? "Mark as Full Service" : "Mark as Transfusion Only Service",
                                                vm => true,
                                                vm => true,
                                                null),

                // Accession Area
                new SelectSimpleFieldViewModel(areaModels,
                                               areaModels[1],
                                                field => true,
                                               "Accession Area",
                                               "Assign new accession area",
                                                null),
                

            };


            // Six mapped divisions; the third and fourth pass null for the second id while the
            // others get a Guid, so the orders mapping editor receives both forms.
            var orderMappingDefaults = new System.Collections.Generic.List<MappedDivisionViewModel>
                            {
                               new MappedDivisionViewModel(System.Guid.NewGuid(),System.Guid.NewGuid(),"Division 1","111" ),
                               new MappedDivisionViewModel(System.Guid.NewGuid(),System.Guid.NewGuid(),"Division 2","222" ),
                               new MappedDivisionViewModel(System.Guid.NewGuid(),null,"Division 3","333" ),
                               new MappedDivisionViewModel(System.Guid.NewGuid(),null,"Division 4","444" ),
                               new MappedDivisionViewModel(System.Guid.NewGuid(),System.Guid.NewGuid(),"Division 5","555" ),
                               new MappedDivisionViewModel(System.Guid.NewGuid(),System.Guid.NewGuid(),"Division 6","666" ),
                            };

            // Appended after the initial five, which makes the orders mapping editor the sixth
            // entry; its predicate accepts any division list.
            InnerViewModels.Add(new OrdersMappingViewModel(orderMappingDefaults,divs => true,null,null));

            // Builds ten choices, 1 through 10, each named by its number's text with the int boxed
            // as data, for example name "3" and data 3.
            var times = Enumerable.Range(1, 10).Select(x => new StringField<object>(x.ToString(), x)).ToList();
            // Casts each boxed Data back to int and picks the entry equal to 3, the third choice;
            // SingleOrDefault would give null with no match and throw on a duplicate.
            var lockTimeout = times.SingleOrDefault(x => (int)x.Data == 3);

            InnerViewModels.Add(new SelectSimpleFieldViewModel(times,
                                                 lockTimeout,
                                                field => true,
                                                "Lock Timeout",
                                                "Assign new lock timeout",
                                                null));

            var printers = reportPrintersDto.Select(x => new StringField<object>(x, x)).ToList();
            // Matches by display name, so "printer 2", the second of the three printers, starts
            // selected; a name not in the list would leave the selection null.
            var reportprinter = printers.SingleOrDefault(x => x.Name == "printer 2");

            InnerViewModels.Add(new SelectSimpleFieldViewModel(printers,
                                                 reportprinter ,
                                                field => true,
                                                "Report Printer",
                                                "Assign new report printer",
                                                 null));

            var timeZone = hoursDto.SingleOrDefault(x=> x.Id == 3);

            // Appended last, so the time zone editor closes the nine-entry list.
            InnerViewModels.Add( new ValidatableUpdateTimeZoneViewModel(hoursDto,
                                                   timeZone,
                                                                         field => true,
                                                      "Report Printer",
                                                      "Assign new report printer",
                                                      true,
                                                      null));
        }

        public ObservableCollection<IUpdateControlViewModel> InnerViewModels
        {
            get => _innerViewModels;
            set => SetProperty(ref _innerViewModels, value);
        }
        /// <summary>
        /// Always reports DefinedInDatabase and has no setter or notification, so anything bound to
        /// State sees one fixed value.
        /// </summary>
        public DivisionStateEnum State
        { 
            get => DivisionStateEnum.DefinedInDatabase;
        }

        public string MappedToName => "568";

        /// <summary>
        /// Prism's SetProperty raises PropertyChanged only when the new value differs from the
        /// stored one; the constructor sets Name and Code this way before any binding exists.
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                SetProperty(ref _name, value);
            }
        }

        

        public string Code 
        {
            get => _code;
            set => SetProperty(ref _code, value);
        }

        /// <summary>
        /// IsDirty, IsBusy and IsRefreshing start false and change only when something outside sets
        /// them; nothing in this class does.
        /// </summary>
        public bool IsDirty  
        {
            get => _isDirty;
            set => SetProperty(ref _isDirty, value);
        }
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }
    }
}
