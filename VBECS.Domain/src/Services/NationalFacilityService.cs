/*
 * Read-only service that passes national facility list and detail queries straight to the facility
 * repository.
 */
using System;
using System.Collections.Generic;
using VBECS.Common2.Dto.Divisions;
using VBECS.Common2.ServiceContract;
using VBECS.Domain.AppServices;
using VBECS.Domain.RepositoryContracts;
using Unity;

namespace VBECS.Domain.Services
{
    public class NationalFacilityService : ServiceBase, INationalFacilityService
    {
        private readonly INationalFacilityRepository _facilityRepository;

        public NationalFacilityService(IRequestContext requestContext, IUnityContainer container,
            INationalFacilityRepository facilityRepository)
            : base(requestContext, container)
        {
            _facilityRepository = facilityRepository;
        }


        public IEnumerable<FacilityDto> GetNationalFacilities()
        {
            // Whatever the repository returns is passed back as is, without copying or filtering.
            return _facilityRepository.GetFacilities();
        }

        public FacilityDetailsDto GetNationalFacilityDetails(Guid nationalFacilityId)
        {
            // Looks up one facility's details by its id; what happens for an unknown id is up to
            // the repository.
            return _facilityRepository.GetFacilityDetailsById(nationalFacilityId);
        }
    }
}
