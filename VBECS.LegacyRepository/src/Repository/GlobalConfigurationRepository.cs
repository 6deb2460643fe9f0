/*
 * Reads and writes per-application configuration values through stored procedures. Reading turns
 * each returned row into a GlobalConfiguration holding the key, the value and the row version.
 * Updating first re-reads all values for the application, finds the key, skips the write when the
 * value is unchanged, and sends the new value with the row version it just read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using VBECS.Domain.Entities;
using VBECS.Domain.RepositoryContracts;
using renrelio.vbecs.Common;
namespace VBECS.LegacyRepository.Repository
{
    /// <summary>
    ///     Legacy repository for Global Configurations.
    /// </summary>
    public class GlobalConfigurationRepository : IGlobalConfigurationRepository
    {
        /// <summary>
        /// Get all values by the application.
        /// </summary>
        public IList<GlobalConfiguration> GetByApplicationName(string applicationName)
        {
            var parameters = new[]
            {
                new SqlParameter("@applicationname", SqlDbType.VarChar) { Value = applicationName }
            };

            // Only the first result table is read.
            var table = StoredProcedure.GetData("dbo.spGetAllVbecsGlobalConfigValue", parameters).Tables[0];
            var result = new List<GlobalConfiguration>();

            foreach (DataRow row in table.Rows)
            {
                // A DBNull key or value comes through as null, because the as cast does not
                // convert it.
                string key = row["ParameterName"] as string;

                string value = row["ParameterValue"] as string;

                byte[] rowVersion = StDbNullConvert.ToRowversion(row["RowVersion"]);

                var item = new GlobalConfiguration(new GlobalConfigurationKey()
                {
                    ApplicationName = applicationName,
                    Key = key
                }, value, rowVersion);
                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Save the value to the DB.
        /// </summary>
        public void Update(GlobalConfiguration item)
        {
            // Only the application name, key and value are used. The row version from the database
            // read replaces any the item holds.
            Update(item.Id.ApplicationName, item.Id.Key, item.Value);
        }

        /// <summary>
        /// The stored value and its current row version are re-read first. Single throws if the key
        /// does not exist for the application.
        /// </summary>
        public void Update(string applicationName, string key, string value)
        {
            // get the existing value from the database (!important)
            var byAppAndKey = GetByApplicationName(applicationName).Single(x => x.Id.Key == key);

            // avoid unneded updates
            if (byAppAndKey.Value == value)
            {
                // An unchanged value, including null matched by null, skips the database write.
                return;
            }

            byAppAndKey.RecordNewValue(value);

            // write the new value to the DB
            var parameters = new[]
            {
                StoredProcedure.MakeParameter("@applicationName",  applicationName,  SqlDbType.VarChar),
                StoredProcedure.MakeParameter("@parameterName",   key,              SqlDbType.VarChar),
                StoredProcedure.MakeParameter("@parameterValue",  value, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("@rowVersion",      byAppAndKey.RowVersion, SqlDbType.Timestamp), // use the retrived rv!
                StoredProcedure.MakeParameter("@lastUpdateFunctionId",  68,  SqlDbType.Int),
                StoredProcedure.MakeParameter("@lastupdateuser",     Environment.UserName, SqlDbType.VarChar),
                StoredProcedure.MakeParameter("@lastUpdateDate",     DateTime.UtcNow, SqlDbType.DateTime)
            };

            var sp = new StoredProcedure();
            // The update sends the row version from the read above, alongside the user name and
            // the UTC time.
            sp.GetBoolReturnValue("dbo.spUpdateVbecsGlobalConfig", parameters);
        }
    }
}
