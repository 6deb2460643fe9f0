/*
 * Loads the data that the division configuration screens need and caches it: national facilities,
 * time zones, accession areas, VistA divisions, report printers, and the division list built from
 * them. Each async getter calls its service adapter the first time, keeps the result in a field,
 * and returns that field on later calls until Reset clears every field. These getters turn a
 * reported service error into a ServiceException, except the printer getter, which returns an
 * empty list instead. GetDivisionsAsync builds view models from facilities, VistA divisions and
 * admin division data, and each view model holds a reference back to this presenter. A VistALink
 * login event also calls GetDivisionsAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Events;
using VBECS.Common2.Dto.Divisions;
using VBECS.Common2.Dto.VistALink;
using VBECS.Common2.Message;
using VBECS.Common2.ServiceContract;
using VBECS.Contract.Events;
using VBECS.Contract.Extensions;
using VBECS.Contract.Interfaces;
using VBECS.Module.ConfigureDivisions.Exceptions;
using VBECS.Module.ConfigureDivisions.ViewModels;

namespace VBECS.Module.ConfigureDivisions.Presenters
{
    public class DivisionsPresenter : IDivisionsPresenter
    {
        /// <summary>
        /// A null field means the data is not loaded yet, so the next matching getter calls its
        /// service.
        /// </summary>
        private IList<FacilityDto> _facilities;
        private IList<TimeZoneDto> _timeZones;
        private IList<AccessionAreaDto> _accessionAreas;
        private IList<VistaDivisionDto> _vistaDivisions;
        private IList<IDivision> _divisions;
        private IList<string> _printers;

        private readonly IServiceAdapter<IVistALinkService> _vistALinkService;
        private readonly IServiceAdapter<IDivisionsService> _divisionsService;
        private readonly IServiceAdapter<INationalFacilityService> _facilitiesService;

        public DivisionsPresenter(IServiceAdapter<IVistALinkService> vistALinkService,
            IServiceAdapter<IDivisionsService> divisionsService,
            IServiceAdapter<INationalFacilityService> facilitiesService,
            IEventAggregator eventAggregator)
        {
            _vistALinkService = vistALinkService;
            _divisionsService = divisionsService;
            _facilitiesService = facilitiesService;

            // Only the subscription is needed, so the event aggregator is not kept in a field.
            eventAggregator.GetEvent<VistALinkLoginEvent>().Subscribe(on_vista_login_event);
        }

        private async void on_vista_login_event(VistALinkLoginEventPayload payload)
        {
            try
            {
                // GetDivisionsAsync returns the cached list when one exists, so a login loads
                // divisions only when none are cached, for example after Reset.
                await GetDivisionsAsync();
            }
            catch (ServiceException)
            {
                // Purposefully left blank. This refresh event does not require the user to do anything.
            }
        }

        // Resets state.
        public void Reset()
        {
            // Clearing every cache makes the next call to each getter fetch fresh data from its
            // service.
            _vistaDivisions = null;
            _accessionAreas = null;
            _timeZones = null;
            _facilities = null;
            _divisions = null;
            _printers = null;
        }

        public async Task<IList<FacilityDto>> GetFacilities()
        {
            // A failed call throws before the field is set, so the field stays null and the next
            // call tries again.
            if (_facilities == null)
            {
                var response = await _facilitiesService.ExecuteAsync(s => s.GetNationalFacilities());
                if (response.Response.HasException)
                {
                    throw new ServiceException(response.Response.BusinessException.Message);
                }
                _facilities = response.Result.ToList();
            }

            return _facilities;
        }

        public async Task<IList<TimeZoneDto>> GetTimeZones()
        {
            // Uses the same load-once pattern as GetFacilities.
            if (_timeZones == null)
            {
                var response = await _divisionsService.ExecuteAsync(s => s.GetTimeZones());
                if (response.Response.HasException)
                {
                    throw new ServiceException(response.Response.BusinessException.Message);
                }
                _timeZones = response.Result.ToList();
            }

            return _timeZones;
        }

        public async Task<IList<AccessionAreaDto>> GetAccessionAreas()
        {
            // Uses the same load-once pattern as GetFacilities.
            if (_accessionAreas == null)
            {
                var response = await _vistALinkService.ExecuteAsync(s => s.GetAccessionAreas());
                if (response.Response.HasException)
                {
                    throw new ServiceException(response.Response.BusinessException.Message);
                }
                _accessionAreas = response.Result.ToList();
            }

            return _accessionAreas;
        }

        public async Task<IList<VistaDivisionDto>> GetVistaDivisions()
        {
            // Uses the same load-once pattern as GetFacilities.
            if (_vistaDivisions == null)
            {
                var response = await _vistALinkService.ExecuteAsync(s => s.GetDivisions());
                if (response.Response.HasException)
                {
                    throw new ServiceException(response.Response.BusinessException.Message);
                }
                _vistaDivisions = response.Result.ToList();
            }

            return _vistaDivisions;
        }

        public async Task<IList<string>> GetPrinters()
        {
            if (_printers == null)
            {
                var response = await _divisionsService.ExecuteAsync(s => s.GetReportPrinters());
                if (response.Response.HasException)
                {
                    // Printers are optional, so an error gives a new empty list instead of an
                    // exception; nothing is cached, so the next call asks the service again.
                    return new List<string>();
                }
                _printers = response.Result.Value.ToList();
            }

            return _printers;
        }

        /// <summary>
        /// Returns the cache without loading, so the result is null until GetDivisionsAsync has
        /// finished and again after Reset.
        /// </summary>
        public IList<IDivision> GetDivisions()
        {
            return _divisions;
        }

        public async Task<IList<IDivision>> GetDivisionsAsync()
        {
            if (_divisions != null) {
                return _divisions;
            }

            // the following network calls are all protected and could throw a ServiceException
            var facilities = await GetFacilities();

            // Calls the service directly rather than through GetVistaDivisions, so on this path
            // the cached VistA divisions are always replaced with a fresh list.
            var response = await _vistALinkService.ExecuteAsync(s => s.GetDivisions());
            if (response.Response.HasException)
            {
                throw new ServiceException(response.Response.BusinessException.Message);
            }

            _vistaDivisions = response.Result.ToList();

            // The admin lookup is built from the VistA division list just fetched, so it must run
            // after that call.
            var adminDivisionsResponse = await _divisionsService.ExecuteAsync(s => s.GetDivisionsForAdmin(_vistaDivisions));
            if (adminDivisionsResponse.Response.HasException)
            {
                throw new ServiceException(adminDivisionsResponse.Response.BusinessException.Message);
            }

            // Transform the DTO into an object graph that is easier to consume by UI
            _divisions = adminDivisionsResponse.Result.Select(x =>
                x.DivisionAtributes?.VbecsDivisionFields != null
                    ? new DivisionListItemViewModel(x.DivisionCode, x.DivisionName, x.DivisionAtributes.Id, facilities.Single(f => f.Id == x.DivisionAtributes.VbecsDivisionFields.NationalFacilityId).Name, x.DivisionAtributes.VbecsDivisionFields.IsFullService, x.DivisionAtributes.VbecsDivisionFields.VistADivisionNameOffline, this)
                : x.DivisionAtributes?.MappedTo != null
                    ? new DivisionListItemViewModel(x.DivisionCode, x.DivisionName, x.DivisionAtributes.Id, x.DivisionAtributes.MappedTo.Value, this)
                : new DivisionListItemViewModel(x.DivisionCode, x.DivisionName, this)).ToObservableCollection<IDivision>();

            // Sends one SyncDivisionWithVistADataCommand for each division flagged
            // IsOutOfSyncWithVistA, keyed by its VBECS id. The result of this call is not checked,
            // and ToDictionary throws if two flagged divisions share an id.
            await _divisionsService.ExecuteAsync(_divisions.Cast<DivisionListItemViewModel>().Where(d => d.IsOutOfSyncWithVistA == true).ToDictionary(u => u.VbecsId.Value, u => new Func<IDivisionsService, DtoUnassigned>(s => s.Handle(new SyncDivisionWithVistADataCommand(u.VbecsId.Value, new byte[0], u.DivisionName)))), true);

            return _divisions;
        }
    }
}
