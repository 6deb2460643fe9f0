/*
 * Declares a WCF contract for reading national facilities. One operation lists them, and the other
 * returns the details for one facility chosen by its Guid.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using VBECS.Common2.Dto.Divisions;

namespace VBECS.Common2.ServiceContract
{
    [ServiceContract]
    public interface INationalFacilityService : IContract
    {
        [OperationContract]
        IEnumerable<FacilityDto> GetNationalFacilities();

        [OperationContract]
        FacilityDetailsDto GetNationalFacilityDetails(Guid nationalFacilityId);
    }
}
