using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using renrelio.vbecs.Common;

namespace VBECS.Shared.AppServices {
    // Reads the settings of the VBECS global configuration (dbo.spGetAllVbecsGlobalConfigValue)
    public class AppSettingsReader {
        public AppSettingsReader(string appName) {
            AppName = appName;
        }

        // The application whose settings GetValue(key) reads
        public string AppName { get; private set; }

        public T GetValue<T>(string key) {
            return GetValue<T>(AppName, key);
        }

        public T GetValue<T>(string appName, string key) {
            var parameters = new[] {
                new SqlParameter("@applicationname", SqlDbType.VarChar) { Value = appName }
            };
            var row = StoredProcedure.GetData("dbo.spGetAllVbecsGlobalConfigValue", parameters).Tables[0].Rows
                .Cast<DataRow>().FirstOrDefault(r => (string)r["ParameterName"] == key);
            if(null == row) {
                throw new ArgumentException($"No setting {key} for application {appName}", nameof(key));
            }
            return (T)Convert.ChangeType(row["ParameterValue"], typeof(T));
        }
    }
}
