/*
 * Finds an application's setting among the rows dbo.spGetAllVbecsGlobalConfigValue returns and
 * converts its ParameterValue to the type asked for; for IVbecsEndPoint the value is an end point
 * id, and dbo.spGetVbecsEndPoint supplies that end point's address, port and address type.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using renrelio.vbecs.Common;
using VBECS.Shared.Contracts;

namespace VBECS.Shared.AppServices {
    // Reads the settings of the VBECS global configuration (dbo.spGetAllVbecsGlobalConfigValue); an end point
    // setting holds the id of its dbo.VbecsEndPoint row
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
            // ParameterName must equal the key exactly, case included; when several rows match,
            // the first one is used.
            var row = StoredProcedure.GetData("dbo.spGetAllVbecsGlobalConfigValue", parameters).Tables[0].Rows
                .Cast<DataRow>().FirstOrDefault(r => (string)r["ParameterName"] == key);
            if(null == row) {
                throw new ArgumentException($"No setting {key} for application {appName}", nameof(key));
            }
            if(typeof(T) == typeof(IVbecsEndPoint)) {
                // A value such as 7 is read as the end point's id; casting through object lets the
                // built end point be returned as T.
                return (T)(object)get_end_point(Convert.ToInt32(row["ParameterValue"]));
            }
            // Converts with the current culture: a value of 30 asked for as int gives 30, and one
            // that cannot convert to T throws.
            return (T)Convert.ChangeType(row["ParameterValue"], typeof(T));
        }

        private static IVbecsEndPoint get_end_point(int id) {
            var row = StoredProcedure.GetSingleDataRow("dbo.spGetVbecsEndPoint", StoredProcedure.MakeParameter("@vbecsEndPointId", id, SqlDbType.Int));
            if(null == row) {
                throw new ArgumentException($"No end point {id}", nameof(id));
            }
            return new EndPoint {
                Address = StDbNullConvert.ToString(row["EndPointAddress"]),
                PortNumber = Convert.ToInt32(row["EndPointPort"]),
                AddressType = (VbecsEndPointAddressTypeEnum)Enum.Parse(typeof(VbecsEndPointAddressTypeEnum), Convert.ToString(row["EndPointType"]))
            };
        }

        private class EndPoint : IVbecsEndPoint {
            public string Address { get; set; }
            public int PortNumber { get; set; }
            public VbecsEndPointAddressTypeEnum AddressType { get; set; }
        }
    }
}
