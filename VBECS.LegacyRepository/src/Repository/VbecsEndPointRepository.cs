/*
 * Reads and updates stored end point records through stored procedures and converts them to the
 * domain end point type. get_by_id runs dbo.spGetVbecsEndPoint and maps the first row into a
 * repository entity that carries the row version. GetById returns that entity as a domain object
 * only when the stored type agrees with the type the domain object derives. Update re-reads the
 * same record first, so it can skip unchanged values and send the current row version.
 */
using renrelio.vbecs.Common;
using System;
using System.Data;
using System.Data.SqlClient;
using VBECS.Domain.Entities;
using VBECS.Domain.Repository;
using VBECS.RepositoryDomain.Entities;
using VBECS.RepositoryDomain.Interfaces;
using VBECS.Shared.Contracts;

namespace VBECS.LegacyRepository.Repository
{
    internal class VbecsEndPointRepository : IVbecsEndPointRepository
    {
        /// <summary>
        /// Returns null when there is no row or the stored type is None; otherwise only port and
        /// address are passed on.
        /// </summary>
        public VBECS.Domain.Entities.VbecsEndPoint GetById(int id)
        {
            var record = get_by_id(id);

            if (record == null || record.AddressType == VbecsEndPointAddressTypeEnum.None)
                return null;

            // The domain object works out its own address type from port and address, so a stored
            // type that disagrees with it is treated as corrupt data and throws instead of being
            // returned.
            var endPoint = new VBECS.Domain.Entities.VbecsEndPoint(record.PortNumber, record.Address);
            if (endPoint.AddressType != record.AddressType)
                throw new ApplicationException($"Invalid end point type in the repository [id={id}]");

            return endPoint;
        }

        public void Update(VBECS.Domain.Entities.VbecsEndPoint endPoint, int id)
        {
            var epEntity = get_by_id(id);
            // If both address and port equal the stored values, nothing is written and the row
            // version stays as it is.
            if (epEntity.PortNumber == endPoint.PortNumber && epEntity.Address == endPoint.Address)
                return;

            var procedureParams = new[]
            {
                StoredProcedure.MakeParameter("@vbecsEndPointId", id, SqlDbType.Int),
                StoredProcedure.MakeParameter("@endPointAddress", endPoint.Address, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("@endPointType", endPoint.AddressType, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("@endPointPort", endPoint.PortNumber, SqlDbType.Int),
                StoredProcedure.MakeParameter("@rowVersion", epEntity.RowVersion, SqlDbType.Timestamp),
                StoredProcedure.MakeParameter("@lastUpdateFunctionId", 68, SqlDbType.Int),
                StoredProcedure.MakeParameter("@lastupdateuser", Environment.UserName, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("@lastUpdateDate", DateTime.UtcNow, SqlDbType.DateTime)
            };

            new StoredProcedure().GetBoolReturnValue("dbo.spUpdateVbecsEndPoint", procedureParams);
        }

        private static VBECS.RepositoryDomain.Entities.VbecsEndPoint get_by_id(int id)
        {
            var procedureParams = new[] { StoredProcedure.MakeParameter("@vbecsEndPointId", id, SqlDbType.Int) };

            using (var dbt = StoredProcedure.GetDataTable("dbo.spGetVbecsEndPoint", procedureParams))
            {
                // An empty result gives null; when more than one row comes back, only the first is
                // used.
                if (dbt.Rows.Count <= 0)
                    return null;

                var row = dbt.Rows[0];

                // Enum.Parse throws when the stored text is neither a member name nor a number of
                // the enum.
                var endPointAddressType = (VbecsEndPointAddressTypeEnum)Enum.Parse(typeof(VbecsEndPointAddressTypeEnum), Convert.ToString(row["EndPointType"]));
                // A null address stays null and a null port becomes 0, so the domain object is
                // built from those values.
                var endPointAddress = row["EndPointAddress"] == DBNull.Value ? null : Convert.ToString(row["EndPointAddress"]);
                var endPointPort = row["EndPointPort"] == DBNull.Value ? 0 : Convert.ToInt32(row["EndPointPort"]);
                var rowVersion = StDbNullConvert.ToRowversion(row["RowVersion"]);

                return new VBECS.RepositoryDomain.Entities.VbecsEndPoint
                {
                    Id = id,
                    PortNumber = endPointPort,
                    Address = endPointAddress,
                    AddressType = endPointAddressType,
                    RowVersion = rowVersion
                };
            }
        }
    }
}
