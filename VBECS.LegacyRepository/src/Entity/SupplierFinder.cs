/*
 * Finds the local supplier tied to a national facility. SingleOrDefault first reads the facility's
 * FDA registration number, then queries suppliers by that number and a division code. It hands the
 * first returned row to load, which maps the columns to a Supplier and its nested address. When no
 * row comes back, the caller gets null rather than an exception.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using renrelio.vbecs.Common;
using renrelio.vbecs.DAL;

namespace VBECS.LegacyRepository.Entity
{
	internal class SupplierFinder
	{
		/// <summary>
		/// Find single supplier by national facility id
		/// </summary>
		/// <param name="nationalFacilityId"></param>
		/// <param name="divisionCode"></param>
		/// <returns></returns>
		public static Supplier SingleOrDefault(Guid nationalFacilityId, string divisionCode)
		{
			//Get parent facility's FDA Registration Number
			var facilityDef = LocalSupplier.GetFacilityDefinitionByGuid(nationalFacilityId);
			// Convert.ToString turns a DBNull value into an empty string, and Trim strips
			// surrounding whitespace, so the number sent to the procedure carries none.
			string parentFacilityFdaRegNo = Convert.ToString(facilityDef["FdaRegistrationNumber"]).Trim();

			var parameters = new[]
			{
				new SqlParameter( "@fdaregistrationnumber", SqlDbType.VarChar ) { Value = parentFacilityFdaRegNo },
				new SqlParameter( "@activeonly", SqlDbType.Bit){Value = false },
				new SqlParameter( "@divisioncode", SqlDbType.Char ) { Value = divisionCode }
			};

			var records = StoredProcedure.GetDataTable("dbo.spGetLocalSupplierByFdaRegistrationNumber", parameters);
			if (records.Rows.Count == 0)
			{
				return null;
			}

			// Only the first row is mapped; any further rows are ignored.
			return load(records.Rows[0]);
		}

		private static Supplier load(DataRow dtRow)
		{
		    // The status column is cast straight to string, so each row must carry a non-null
		    // status before any mapping can happen.
		    var statusCode = Utility.GetRecordStatusCodeFromString((string)dtRow["RecordStatusCode"]);
		    // The status picks where Id comes from: FacilityActive reads FacilityGuid, and any
		    // other status reads LocalSupplierGuid.
		    var isFascility = statusCode == RecordStatusCode.FacilityActive;

            // Null flags default differently: a null LabelUnitIdTrimIndicator or TestingIndicator
            // becomes false, but a null CollectionIndicator makes IsCollectionFacility true. The
            // supplier and its address both take the one RowVersion column.
            return new Supplier
            {
                Id = StDbNullConvert.ToGuid((isFascility ? dtRow["FacilityGuid"] : dtRow["LocalSupplierGuid"])),
                FacilityName = StDbNullConvert.ToString(dtRow["FacilityName"]),
                FdaRegistrationNumber = StDbNullConvert.ToString(dtRow["FdaRegistrationNumber"]),
                IccbbaRegistrationNumber = StDbNullConvert.ToString(dtRow["IccbbaRegistrationNumber"]),
                LabelUnitIdTrimIndicator = !dtRow.IsNull("LabelUnitIdTrimIndicator") && (bool) dtRow["LabelUnitIdTrimIndicator"],
                FacilityPrefix = StDbNullConvert.ToString(dtRow["FacilityPrefix"]),
                PhoneNumber = StDbNullConvert.ToString(dtRow["PhoneNumber"]),
                FaxNumber = StDbNullConvert.ToString(dtRow["FaxNumber"]),
                TestingIndicator = !dtRow.IsNull("TestingIndicator") && (bool) dtRow["TestingIndicator"],
                IsCollectionFacility = dtRow.IsNull("CollectionIndicator") || (bool) dtRow["CollectionIndicator"],
                RecordStatusCode = statusCode,
                Address = new SupplierAddress
                {
                    Id = StDbNullConvert.ToGuid(dtRow["AddressGuid"]),
                    AddressLine1 = StDbNullConvert.ToString(dtRow["AddressLine1"]),
                    AddressLine2 = StDbNullConvert.ToString(dtRow["AddressLine2"]),
                    AddressLine3 = StDbNullConvert.ToString(dtRow["AddressLine3"]),
                    City = StDbNullConvert.ToString(dtRow["AddressCity"]),
                    StateCode = StDbNullConvert.ToString(dtRow["StateCode"]),
                    ZipCode = StDbNullConvert.ToString(dtRow["AddressZipCode"]),
                    RowVersion = StDbNullConvert.ToRowversion(dtRow["RowVersion"])
                },
                RowVersion = StDbNullConvert.ToRowversion(dtRow["RowVersion"])
			};
		}
	}
}
