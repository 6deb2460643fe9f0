using System.Collections;
using renrelio.vbecs.Common;
using renrelio.vbecs.DAL.HL7.OpenLibrary;
using renrelio.vbecs.DAL.HL7.OpenLibrary.Messages;
using renrelio.vbecs.DAL.HL7AL;

namespace renrelio.vbecs.DAL.HL7.Parsers
{
	/// <summary>
	/// The demographics of a VBECS patient that VistA sends (ADT): a change is recorded and the patient updated
	/// </summary>
	public static class PatientUpdateHL7Parser
	{
		private const string LAST_UPDATE_USER = "VAFC PIMS";

		public static HL7ProtocolMessage ParseHL7Message(HL7Interface hl7Interface, string message)
		{
			var patient = CprsHL7Parser.patient_table(message, UpdateFunction.HL7NewCPRSOrder, LAST_UPDATE_USER).Rows[0];
			var storedProcNames = new ArrayList();
			var tables = new ArrayList();
			CprsOmgMessage.DeterminePatientUpdateNeeds(patient, ref storedProcNames, ref tables);
			new StoredProcedure().TransactionalGetValue(storedProcNames, tables);
			return HL7AckMessage.BuildAckMessage(message, AckCodes.AA, string.Empty);
		}
	}
}
