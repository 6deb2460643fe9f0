using System;
using System.Data;
using renrelio.vbecs.Common;
using renrelio.vbecs.DAL.HL7.OpenLibrary;
using renrelio.vbecs.DAL.HL7.OpenLibrary.Messages;
using renrelio.vbecs.DAL.HL7AL;

namespace renrelio.vbecs.DAL.HL7.Parsers
{
	/// <summary>
	/// The merges of patients that VistA's MPI sends (ADT^A40): the patient of MRG-1 is merged into the one of PID-3.
	/// When VBECS holds the patient merged from, the merge is recorded as a pending patient change.
	/// </summary>
	public class PatientMergeHL7Parser
	{
		private const string LAST_UPDATE_USER = "MPIF TRIGGER";

		public HL7ProtocolMessage ParseHL7Message(HL7Interface hl7Interface, string message)
		{
			var fromPatient = CprsOmgMessage.GetHl7Patient(null, new Segment(message, SegmentTypeNames.MRG).Value(1));
			if (fromPatient.Rows.Count > 0)
			{
				var to = CprsHL7Parser.patient_table(message, UpdateFunction.HL7NewCPRSOrder, LAST_UPDATE_USER).Rows[0];
				var toPatient = CprsOmgMessage.GetHl7Patient(null, (string)to["VistaPatientId"]);
				var from = fromPatient.Rows[0];
				var change = PatientChange.GetPatientChangeDataTable();
				var row = change.NewRow();
				row["PatientChangeGuid"] = Guid.NewGuid();
				row["PatientChangeStatusCode"] = "P";
				row["FromPatientGuid"] = from["PatientGuid"];
				row["ToPatientGuid"] = toPatient.Rows.Count > 0 ? toPatient.Rows[0]["PatientGuid"] : DBNull.Value;
				foreach (var column in new[] { "PatientIcn", "PatientFirstName", "PatientLastName", "PatientNameSuffix", "PatientDob", "PatientSsn", "SsnPseudoIndicator", "PatientSexCode" })
				{
					row["From" + column] = from[column];
					row["To" + column] = to[column];
				}
				row["FromPatientMIddleName"] = from["PatientMiddleName"];
				row["ToPatientMIddleName"] = to["PatientMiddleName"];
				row["LastUpdateUser"] = LAST_UPDATE_USER;
				row["LastUpdateFunctionId"] = (int)UpdateFunction.HL7NewCPRSOrder;
				change.Rows.Add(row);
				new StoredProcedure().TransactionalGetValue("dbo.spHL7InsertPatientChange", change);
			}
			return HL7AckMessage.BuildAckMessage(message, AckCodes.AA, string.Empty);
		}
	}
}
