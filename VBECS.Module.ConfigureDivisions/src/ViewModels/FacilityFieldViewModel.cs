/*
 * Wraps one facility for a selection list, holding its id, FDA registration number and name from
 * the DTO. It fetches the facility's details from the national facility service only on first
 * read.
 */
using System;
using VBECS.Common2.Dto.Divisions;
using VBECS.Common2.ServiceContract;
using Prism.Mvvm;

namespace VBECS.Module.ConfigureDivisions.ViewModels
{
    public class FacilityFieldViewModel : BindableBase
    {
        private FacilityDetailsDto _details;
        private readonly IServiceAdapter<INationalFacilityService> _nationalFacilityService;
        private bool _isRefreshing;

        public FacilityFieldViewModel(FacilityDto data, IServiceAdapter<INationalFacilityService> nationalFacilityService)
        {
            FdaRegNumber = data.FdaRegNumber;
            FacilityName = data.Name;
            FacilityId = data.Id;

            _nationalFacilityService = nationalFacilityService;
        }

        public Guid FacilityId { get; }
        public string FdaRegNumber { get; }
        public string FacilityName { get; }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { SetProperty(ref _isRefreshing, value); }
        }

        public FacilityDetailsDto Details
        {
            get
            {
                // The first read with no details starts one background fetch and returns null at
                // once. IsRefreshing prevents a second fetch while the first is running.
                if (_details == null && !IsRefreshing)
                {
                    IsRefreshing = true;

                    var getDetailsTask = _nationalFacilityService.ExecuteAsync(s => s.GetNationalFacilityDetails(FacilityId), false);
                    getDetailsTask.ContinueWith(t =>
                    {
                        // On a service exception, _details stays null and IsRefreshing is cleared,
                        // so the next read of Details starts a new fetch.
                        if (t.Result.Response.HasException)
                        {
                            IsRefreshing = false;
                            return;
                        }

                        // Setting through the property raises PropertyChanged, so bindings read
                        // Details again and get the loaded value.
                        Details = t.Result.Result;
                        IsRefreshing = false;
                    });
                }

                return _details;
            }
            set { SetProperty(ref _details, value); }
        }
    }
}
