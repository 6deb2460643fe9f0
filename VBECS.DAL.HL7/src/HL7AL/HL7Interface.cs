using System;
using System.Data;
using System.Linq;
using renrelio.vbecs.Common;

namespace renrelio.vbecs.DAL.HL7AL
{
	/// <summary>
	/// An HL7 interface of VBECS (dbo.HL7Interface) with its end point and its settings
	/// </summary>
	public class HL7Interface
	{
		private HL7Interface(DataRow row)
		{
			InterfaceId = Convert.ToInt32(row["InterfaceId"]);
			InterfaceName = StDbNullConvert.ToString(row["InterfaceName"]);
			InterfaceApplicationId = StDbNullConvert.ToString(row["InterfaceApplicationId"]);
			VbecsApplicationId = StDbNullConvert.ToString(row["VbecsApplicationId"]);
			InterfaceActiveIndicator = Convert.ToBoolean(row["InterfaceActiveIndicator"]);
			LogEvents = Convert.ToBoolean(row["LogEventsIndicator"]);
			InterfaceEndPointAddress = StDbNullConvert.ToString(row["EndPointAddress"]);
			InterfacePortNumber = row.IsNull("EndPointPort") ? 0 : Convert.ToInt32(row["EndPointPort"]);
			FieldSeparator = StDbNullConvert.ToString(row["FieldSeparator"]);
			EncodingCharacters = StDbNullConvert.ToCharArray(row["EncodingCharacters"]);
			ProcessingId = StDbNullConvert.ToChar(row["ProcessingId"]);
			VersionId = StDbNullConvert.ToString(row["VersionId"]);
			VbecsFacilityId = row.IsNull("VbecsFacilityId") ? null : row["VbecsFacilityId"].ToString();
			InterfaceFacilityId = row.IsNull("InterfaceFacilityId") ? null : row["InterfaceFacilityId"].ToString();
		}

		/// <summary>
		/// The interface of the name
		/// </summary>
		public HL7Interface(string interfaceName)
			: this(StoredProcedure.GetDataTable("dbo.spHL7GetInterface").Rows.Cast<DataRow>().First(row => StDbNullConvert.ToString(row["InterfaceName"]) == interfaceName))
		{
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

		/// <summary>
		/// Gets the interface whose messages come from the sending application (MSH-3) to the receiving one (MSH-5),
		/// or null when there is none
		/// </summary>
		public static HL7Interface GetInterfaceByApplicationIdentifiers(string sendingApplication, string receivingApplication)
		{
			var row = StoredProcedure.GetDataTable("dbo.spHL7GetInterface").Rows.Cast<DataRow>().FirstOrDefault(interfaceRow =>
				StDbNullConvert.ToString(interfaceRow["InterfaceApplicationId"]) == sendingApplication
				&& StDbNullConvert.ToString(interfaceRow["VbecsApplicationId"]) == receivingApplication);
			return row == null ? null : new HL7Interface(row);
		}

		public int InterfaceId { get; }

		public string InterfaceName { get; }

		/// <summary>
		/// The application id of the system at the other end (MSH-3 of its messages)
		/// </summary>
		public string InterfaceApplicationId { get; }

		/// <summary>
		/// The application id of VBECS for this interface (MSH-5 of the messages it receives)
		/// </summary>
		public string VbecsApplicationId { get; }

		/// <summary>
		/// Whether the interface is switched on (the global setting Interface_[name]_IsActive of Hl7Service)
		/// </summary>
		public bool InterfaceActiveIndicator { get; }

		/// <summary>
		/// Whether the messages sent and received are written to the SystemEvents log
		/// </summary>
		public bool LogEvents { get; }

		public string InterfaceEndPointAddress { get; }

		public int InterfacePortNumber { get; }

		/// <summary>
		/// MSH-1 and MSH-2 of the messages VBECS sends on the interface
		/// </summary>
		public string FieldSeparator { get; }

		public char[] EncodingCharacters { get; }

		/// <summary>
		/// MSH-4 (VBECS) and MSH-6 (the system at the other end, the Hl7Service setting Interface_[name]_FacilityID);
		/// null when not set
		/// </summary>
		public string VbecsFacilityId { get; }

		public string InterfaceFacilityId { get; }

		/// <summary>
		/// MSH-11 and MSH-12
		/// </summary>
		public char ProcessingId { get; }

		public string VersionId { get; }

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
