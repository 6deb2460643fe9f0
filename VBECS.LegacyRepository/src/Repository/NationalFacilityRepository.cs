/*
 * Reads and writes national facility records through stored procedures. GetFacilities loads the
 * lookup list and projects each row to a FacilityDto of id, FDA registration number and name.
 * GetFacilityDetailsById looks up a supplier by id and formats its address into lines.
 * AddFacilities inserts the given DTOs one stored-procedure call at a time.
 */
using renrelio.vbecs.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VBECS.Common2.Dto.Divisions;
using VBECS.Common2.Message;
using VBECS.Domain.RepositoryContracts;
using VBECS.LegacyRepository.Entity;

namespace VBECS.LegacyRepository.Repository
{
    internal class NationalFacilityRepository : INationalFacilityRepository
    {
        public IEnumerable<FacilityDto> GetFacilities()
        {
            // The rows are materialized before projecting, and the projection is listed again, so
            // callers receive a concrete list rather than a deferred query.
            var list = get_facilities().ToList();

            var facilities = list.Select((item) =>
            {
                return new FacilityDto(item.Id,
                                                    item.FdaRegistrationNumber,
                                                    item.FacilityName);
            });
            return facilities.ToList();
        }

        public FacilityDetailsDto GetFacilityDetailsById(Guid nationalFacilityId)
        {
            // An unknown id yields a BusinessException of kind DataMissingException rather than a
            // null result.
            var supplier = SupplierFinder.SingleOrDefault(nationalFacilityId, null);

            if (supplier == null)
                throw new BusinessException(BusinessExceptionEnum.DataMissingException, "No Local supplier or National Facility is found");

            // Each address line is trimmed and dropped when blank. City, state and zip are then
            // joined into one location line. For example, city "Denver", state "CO" and zip
            // "80220" give "Denver, CO 80220", and without a city this becomes "CO 80220". The
            // lines are finally joined with Environment.NewLine.
            var address = new List<string>();
            if (!string.IsNullOrEmpty(supplier.Address.AddressLine1?.Trim())) address.Add(supplier.Address.AddressLine1?.Trim());
            if (!string.IsNullOrEmpty(supplier.Address.AddressLine2?.Trim())) address.Add(supplier.Address.AddressLine2?.Trim());
            if (!string.IsNullOrEmpty(supplier.Address.AddressLine3?.Trim())) address.Add(supplier.Address.AddressLine3?.Trim());
            string location = string.Empty;
            if (!string.IsNullOrEmpty(supplier.Address.City?.Trim())) location += supplier.Address.City?.Trim();
            if (!string.IsNullOrEmpty(supplier.Address.StateCode?.Trim())) location += (string.IsNullOrEmpty(location) ? "" : ", ") + supplier.Address.StateCode?.Trim();
            if (!string.IsNullOrEmpty(supplier.Address.ZipCode?.Trim())) location += (string.IsNullOrEmpty(location) ? "" : " ") + supplier.Address.ZipCode?.Trim();
            if (!string.IsNullOrEmpty(location.Trim())) address.Add(location.Trim());
            return new FacilityDetailsDto(nationalFacilityId,
                                supplier.FdaRegistrationNumber,
                                supplier.FacilityName,
                                string.Join(Environment.NewLine, address),
                                supplier.PhoneNumber,
                                supplier.FaxNumber,
                                supplier.IccbbaRegistrationNumber,
                                supplier.IsCollectionFacility,
                                supplier.TestingIndicator,
                                false);
        }

        public void AddFacilities(IEnumerable<FacilityDto> facilities)
        {
            foreach (var facility in facilities)
            {
                // Issues one insert call per facility in enumeration order. Its boolean return
                // value is not used here.
                new StoredProcedure().GetBoolReturnValue("dbo.spInsertFacility", new[]
                {
                    StoredProcedure.MakeParameter("@facilityguid", facility.Id, SqlDbType.UniqueIdentifier),
                    StoredProcedure.MakeParameter("@fdaregistrationnumber", facility.FdaRegNumber, SqlDbType.VarChar),
                    StoredProcedure.MakeParameter("@facilityname", facility.Name, SqlDbType.VarChar)
                });
            }
        }

        private IEnumerable<VBECS.RepositoryDomain.Entities.NationalFacility> get_facilities()
        {
            var list = new List<VBECS.RepositoryDomain.Entities.NationalFacility>();

            DataTable dt = StoredProcedure.GetDataTable("dbo.spGetFacilityNationalLookupList", new System.Data.SqlClient.SqlParameter[] { });
            foreach (DataRow row in dt.Rows)
            {
                list.Add(new VBECS.RepositoryDomain.Entities.NationalFacility()
                {
                    Id = (Guid)row["FacilityGuid"],
                    FacilityName = Convert.ToString(row["FacilityName"]).Trim(),
                    FdaRegistrationNumber = Convert.ToString(row["FdaRegistrationNumber"]).Trim()
                });
            }

            return list;
        }
    }

}
