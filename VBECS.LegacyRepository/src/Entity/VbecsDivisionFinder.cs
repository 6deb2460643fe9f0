/*
 * Reads VBECS divisions and their mapped institution divisions from stored procedures and maps
 * each row to a domain object. Lookups by id return the first row or null, while Single wraps
 * SingleOrDefault and throws BusinessException when nothing is found; the list methods map every
 * row. load_mapped_division and load hold the column-to-property mapping, and is_observe_dst
 * reduces the daylight savings type to a flag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using renrelio.vbecs.Common;
using VBECS.Common2.Message;
using VBECS.RepositoryDomain.Entities;

namespace VBECS.LegacyRepository.Entity
{
	internal class VbecsDivisionFinder
	{
        #region MappedDivision

        /// <summary>
        /// Every row the procedure returns is mapped; IsActive is read from each row's status and
        /// is not used here to filter.
        /// </summary>
        public static IEnumerable<MappedDivision> FindActiveMappedDivisions(string divisionCode)
        {
            var mappedDivisions = new List<MappedDivision>();
            SqlParameter[] parameters = {
                new SqlParameter("@divisioncode", SqlDbType.VarChar) {Value = divisionCode}
            };

            var table = StoredProcedure.GetDataTable("dbo.spGetAssociatedInstitutionByDivision", parameters);

            foreach (DataRow dtRow in table.Rows)
            {

                mappedDivisions.Add( load_mapped_division(dtRow) );
            }

            return mappedDivisions;
        }

        /// <summary>
        /// All rows are mapped before the first is returned, so a row that cannot be mapped throws
        /// even when it is not the first; no rows gives null.
        /// </summary>
        public static MappedDivision FindMappedDivisionByGuid(Guid id)
        {
            var mappedDivisions = new List<MappedDivision>();
            SqlParameter[] parameters = {
                new SqlParameter("@divisionguid", SqlDbType.UniqueIdentifier) {Value = id}
            };

            DataTable table = StoredProcedure.GetDataTable("dbo.spGetAssociatedInstitutionsByGUID", parameters);

            foreach (DataRow dtRow in table.Rows)
            {
                mappedDivisions.Add(load_mapped_division(dtRow) );
            }

            if (mappedDivisions.Count == 0){
                return null;
            }
            return mappedDivisions[0];
        }

        /// <summary>
        /// Calls the procedure without parameters and maps every returned row.
        /// </summary>
        public static IEnumerable<MappedDivision> FindMappedDivisions()
        {
            var records = StoredProcedure.GetDataTable("dbo.spGetVbecsAssociatedInstitution");
            var mappedDivisions = new List<MappedDivision>();

            foreach (DataRow row in records.Rows)
            {
                mappedDivisions.Add(load_mapped_division(row));
            }

            return mappedDivisions;
        }

        /// <summary>
        /// InstitutionDivisionCode becomes DivisionCode and the row's DivisionCode column becomes
        /// MappedTo, both trimmed of padding.
        /// </summary>
        private static MappedDivision load_mapped_division(DataRow dtRow)
        {
            return new MappedDivision
            {
                Id = StDbNullConvert.ToGuid(dtRow["AssociatedInstitutionGuid"]),
                DivisionCode = StDbNullConvert.ToString(dtRow["InstitutionDivisionCode"]).Trim(),
                MappedTo = StDbNullConvert.ToString(dtRow["DivisionCode"]).Trim(),
                IsActive = Utility.GetIsActiveStatusByStatusCode(dtRow["RecordStatusCode"]),
                RowVersion = StDbNullConvert.ToRowversion(dtRow["RowVersion"])
            };
        }

        #endregion

        #region Find

        /// <summary>
		/// Find VBECS Division by specified id.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public static VbecsDivision SingleOrDefault( Guid id )
		{
			SqlParameter[] parameters = {
				new SqlParameter( "@divisionguid", SqlDbType.UniqueIdentifier ) { Value = id }
			};

			var table = StoredProcedure.GetDataTable( "dbo.spGetVbecsDivisionByGUID", parameters );

			// An empty table gives null; with several rows only the first is used.
			if ( table.Rows.Count <= 0 )
			{
				return null;
			}

			return load( table.Rows[ 0 ] );
		}

        /// <summary>
        /// Find a single VBECS Division by Id
        /// Will throw BusinessException if not found.
        /// </summary>
        /// <param name="id">VBECS Division Id</param>
        /// <returns>Found VBECS Division</returns>
        public static VbecsDivision Single( Guid id )
        {
            var record = SingleOrDefault( id );
            if ( record == null )
                throw new BusinessException( BusinessExceptionEnum.InvalidArgument, $"No VBECS division was found by provided Guid [{id}]" );

            return record;
        }
        #endregion

        #region All

        /// <summary>
        /// Find all VBECS divisions in the system. This method does not leverage a query to constrain the division type after it finds all divisions.
        /// </summary>
        /// <returns>Collection of VBECS divisions.</returns>
        public static IEnumerable<VbecsDivision> FindVbecsDivisions()
        {
            // The method is an iterator: the procedure runs only when the result is enumerated,
            // and again on each new enumeration, so a caller that enumerates twice queries twice.
            SqlParameter activeOnlyParameter = new SqlParameter("@activeonly", SqlDbType.Bit) { Value = false };
            var records = StoredProcedure.GetDataTable("dbo.spGetVbecsDivisions", activeOnlyParameter);
            foreach (DataRow row in records.Rows)
            {
                yield return load(row);
            }
        }
        #endregion

        #region Load

        /// <summary>
        /// Shared by SingleOrDefault and FindVbecsDivisions, so both procedures must return the
        /// column names read here.
        /// </summary>
        private static VbecsDivision load(DataRow dtRow)
		{
			// ServiceTypeIndicator and LabelPrinterUseIndicator are cast straight to bool, so they
			// must be non-null; the other columns go through StDbNullConvert. DivisionCode is
			// trimmed, but DivisionName is not.
			return new VbecsDivision
			{
				Id = StDbNullConvert.ToGuid( dtRow[ "DivisionGuid" ] ),
				DivisionName = StDbNullConvert.ToString( dtRow[ "DivisionName" ] ),
				DivisionCode = StDbNullConvert.ToString( dtRow[ "DivisionCode" ] ).Trim(),
				IsActive = Utility.GetIsActiveStatusByStatusCode( dtRow[ "RecordStatusCode" ] ),
				LockInactivityTimeout = StDbNullConvert.ToInt32( dtRow[ "LockInactivityTimeoutMin" ] ),
				NationalFacilityId = StDbNullConvert.ToGuid( dtRow[ "FacilityGuid" ] ),
				LabelPrinterEndPointId = StDbNullConvert.ToInt32( dtRow[ "LabelPrinterEndPointId" ] ),
				ReportPrinter = StDbNullConvert.ToString( dtRow[ "PrinterName" ] ),
				AccessionAreaId = StDbNullConvert.ToInt32( dtRow[ "AccessionAreaId" ] ),
				ObserverDst = is_observe_dst( StDbNullConvert.ToInt32( dtRow[ "DaylightSavingsTypeId" ] ) ),
				TimeZoneId = StDbNullConvert.ToChar( dtRow[ "TimeZoneId" ] ),
				IsFullService = (bool) dtRow[ "ServiceTypeIndicator" ],
				LabelPrinterUseIndicator = (bool) dtRow[ "LabelPrinterUseIndicator" ],
				RowVersion = StDbNullConvert.ToRowversion( dtRow[ "RowVersion" ] ),
				LocalSupplierId = StDbNullConvert.ToGuid( dtRow[ "LocalSupplierGuid" ] )
			};
		}
		#endregion

		#region Private

		/// <summary>
		/// Only type id 2 gives true; for example 0, 1 or 3 give false.
		/// </summary>
		private static bool is_observe_dst( int daylightSavingsTypeId )
		{
			bool observeDst = false;
			if ( daylightSavingsTypeId == 2 )
			{
				observeDst = true;
			}

			return observeDst;
		}
		#endregion
	}
}
