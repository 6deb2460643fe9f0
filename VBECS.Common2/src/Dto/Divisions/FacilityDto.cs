/*
 * Short facility form carrying only the id, the FDA registration number and the name;
 * FacilityDetailsDto holds the full record.
 */
using System;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.Divisions
{
    public class FacilityDto : DtoBase
    {
        public FacilityDto(Guid id, String fdaRegNumber, String name)
        {
            Id = id;
            FdaRegNumber = fdaRegNumber;
            Name = name;
        }

        public Guid Id { get; }
        public String FdaRegNumber { get; protected set; }
        public String Name { get; protected set; }
    }
}
