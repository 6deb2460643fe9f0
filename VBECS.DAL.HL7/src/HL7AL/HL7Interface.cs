using System;
using System.Data;
using renrelio.vbecs.Common;

namespace renrelio.vbecs.DAL.HL7AL
{
	/// <summary>
	/// An HL7 interface of VBECS (dbo.HL7Interface) with its end point
	/// </summary>
	public class HL7Interface
	{
		private HL7Interface(DataRow row)
		{
			InterfaceId = Convert.ToInt32(row["InterfaceId"]);
			InterfaceName = StDbNullConvert.ToString(row["InterfaceName"]);
			LogEvents = Convert.ToBoolean(row["LogEventsIndicator"]);
			InterfaceEndPointAddress = StDbNullConvert.ToString(row["EndPointAddress"]);
			InterfacePortNumber = row.IsNull("EndPointPort") ? 0 : Convert.ToInt32(row["EndPointPort"]);
		}

		/// <summary>
		/// Gets the interface of the id, or null when there is none
		/// </summary>
		public static HL7Interface GetInterfaceById(int interfaceId)
		{
			var row = StoredProcedure.GetSingleDataRow("dbo.spHL7GetInterface",
				StoredProcedure.MakeParameter("@InterfaceId", interfaceId, SqlDbType.Int));
			return row == null ? null : new HL7Interface(row);
		}

		public int InterfaceId { get; }

		public string InterfaceName { get; }

		/// <summary>
		/// Whether the messages sent and received are written to the SystemEvents log
		/// </summary>
		public bool LogEvents { get; }

		public string InterfaceEndPointAddress { get; }

		public int InterfacePortNumber { get; }

		/// <summary>
		/// Describes the interface for alerts, one setting per line (HTML line breaks when asked)
		/// </summary>
		public string GetInstanceData(bool htmlFormat)
		{
			var lineBreak = htmlFormat ? "<br>" : "\n";
			return "Interface Name: " + InterfaceName + lineBreak
				+ "End Point: " + InterfaceEndPointAddress + ":" + InterfacePortNumber + lineBreak
				+ "Log Events: " + LogEvents + lineBreak;
		}
	}
}
