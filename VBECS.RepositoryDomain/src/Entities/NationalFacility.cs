/*
 * Holds a facility's Guid id, its name and its FDA registration number.
 */
using System;
namespace VBECS.RepositoryDomain.Entities
{
    public class NationalFacility
    {
        public Guid Id { get; set; }

        public string FacilityName { get; set; }

        public string FdaRegistrationNumber { get; set; }
    }
}
