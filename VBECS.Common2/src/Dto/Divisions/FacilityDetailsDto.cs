/*
 * Full facility record: FDA registration number, name, address, phone, fax, ICCBBA registration
 * number, and flags for collection, testing and active status.
 */
using System;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.Divisions
{
    public class FacilityDetailsDto : DtoBase
    {
        /// <summary>
        /// Several strings and three Booleans sit side by side in positional order, so a misplaced
        /// argument still compiles. Address comes right after name here, while the property list
        /// puts Phone first.
        /// </summary>
        public FacilityDetailsDto(Guid id, String fdaRegNumber, String name, String address,
                                  String phone, String fax, String iccbbaRegNo,
                                  Boolean collectionFacility, Boolean testingFacility, Boolean activeFacility)
        {
            Id = id;
            FdaRegNumber = fdaRegNumber;
            Name = name;
            Address = address;
            Phone = phone;
            Fax = fax;
            IccbbaRegNo = iccbbaRegNo;
            CollectionFacility = collectionFacility;
            TestingFacility = testingFacility;
            ActiveFacility = activeFacility;
        }

        /// <summary>
        /// Id has no setter at all, while the other properties can be reset by derived classes.
        /// </summary>
        public Guid Id { get; }
        public String FdaRegNumber { get; protected set; }
        public String Name { get; protected set; }
        public String Phone { get; protected set; }
        public String Fax { get; protected set; }
        public String Address { get; protected set; }
        public String IccbbaRegNo { get; protected set; }
        public Boolean CollectionFacility { get; protected set; }
        public Boolean TestingFacility { get; protected set; }
        public Boolean ActiveFacility { get; protected set; }
    }
}
