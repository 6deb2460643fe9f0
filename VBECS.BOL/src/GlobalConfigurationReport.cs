using System.Collections.Generic;
using System.Data;
using renrelio.vbecs.Common;

namespace renrelio.vbecs.BOL
{
	/// <summary>
	/// Report of the global configuration settings of one application
	/// </summary>
	public class GlobalConfigurationReport : VbecsReport
	{
		/// <summary>
		/// Gets or sets the application whose settings are printed
		/// </summary>
		public string ApplicationName { get; set; }

		protected override string Title => "VBECS Global Configuration Report";

		public override void LoadPropertiesFromDataRow(DataRow dataRow)
		{
			ApplicationName = dataRow["ApplicationName"].ToString();
		}

		protected override IList<string> GenerateReport()
		{
			var lines = new List<string> { "Application: " + ApplicationName };
			foreach (DataRow row in StoredProcedure.GetDataTable("dbo.spGetAllVbecsGlobalConfigValue",
				StoredProcedure.MakeParameter("@applicationname", ApplicationName, SqlDbType.VarChar)).Rows)
			{
				lines.Add(row["ParameterName"] + " = " + row["ParameterValue"]);
			}
			return lines;
		}
	}
}
