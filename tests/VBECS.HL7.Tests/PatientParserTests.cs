/*
 * Drives the listener with HL7 ADT^A08 updates and an ADT^A40 merge, then checks the
 * acknowledgement and the rows left in dbo.Patient and dbo.PatientChange. AddPatient seeds a
 * patient under a fresh id and Update builds the A08 text for that id. Each test reads ack[1], the
 * MSA segment, whose control id echoes the MSH control id: "P" or "M" followed by a patient id.
 * The Listener collection keeps xUnit from running these tests alongside other classes in that
 * collection.
 */
using Xunit;

namespace VBECS.Tests
{
	/// <summary>
	/// Patient updates (ADT^A08) and merges (ADT^A40) from VistA through the listener
	/// </summary>
	[Collection("Listener")]
	public class PatientParserTests
	{
		/// <summary>
		/// The ICN is '1000V' followed by the id, the same pattern the PID segments below carry, so
		/// messages find this row. DOE is the default last name because the update test expects DOE
		/// as the name before the change.
		/// </summary>
		internal static string AddPatient(string lastName = "DOE")
		{
			var patientId = CprsParserTests.NewId();
			Database.Scalar("INSERT INTO dbo.Patient (PatientGuid, VistaPatientId, PatientIcn, PatientLastName, PatientFirstName, PatientSsn, PatientSexCode) "
				+ "VALUES (gen_random_uuid(), @p0, '1000V' || @p0, @p1, 'JOHN', '123456789', 'M')", patientId, lastName);
			return patientId;
		}

		internal static string Update(string patientId, string name)
		{
			// Segments end in carriage returns. The second PID field is the ICN and the third is
			// the VistA id with type PI, matching what AddPatient writes.
			return "MSH|^~\\&|VAFC PIMS|589|VBECS|589|20261210120000||ADT^A08|P" + patientId + "|P|2.4\r"
				+ "PID||1000V" + patientId + "|" + patientId + "^^^^PI||" + name + "||19500101|M|||||||||||123456789\r";
		}

		[Fact]
		public void AnUpdateOfAVbecsPatientRecordsTheChangeAndUpdatesThePatient()
		{
			var patientId = AddPatient();

			var ack = Listener.Send(Update(patientId, "SMITH^JOHN"));

			Assert.Equal("MSA|AA|P" + patientId, ack[1]);
			Assert.Equal("SMITH", Database.Scalar("SELECT PatientLastName FROM dbo.Patient WHERE VistaPatientId = @p0", patientId));
			// The change row is found through its target patient; DOE SMITH means it recorded DOE
			// before and SMITH after.
			Assert.Equal("DOE SMITH", Database.Scalar("SELECT c.FromPatientLastName || ' ' || c.ToPatientLastName FROM dbo.PatientChange c JOIN dbo.Patient p ON p.PatientGuid = c.ToPatientGuid WHERE p.VistaPatientId = @p0", patientId));
		}

		[Fact]
		public void AnUpdateOfAPatientVbecsDoesNotHoldIsAcceptedUntouched()
		{
			var patientId = CprsParserTests.NewId();

			Assert.Equal("MSA|AA|P" + patientId, Listener.Send(Update(patientId, "SMITH^JOHN"))[1]);
			// This id was never inserted, so the update is acknowledged with AA but creates no
			// patient; count(*) comes back as a long.
			Assert.Equal(0L, Database.Scalar("SELECT count(*) FROM dbo.Patient WHERE VistaPatientId = @p0", patientId));
		}

		[Fact]
		public void AMergeRecordsAPendingChangeFromTheMergedPatientToTheSurvivingOne()
		{
			var from = AddPatient("OLD");
			var to = AddPatient("NEW");

			// MRG carries the merged patient's id and PID the surviving one, so the change should
			// run from OLD to NEW.
			var ack = Listener.Send("MSH|^~\\&|MPIF TRIGGER|589|VBECS|589|20261210120000||ADT^A40|M" + from + "|P|2.4\r"
				+ "PID||1000V" + to + "|" + to + "^^^^PI||NEW^JOHN||19500101|M\rMRG|" + from + "^^^^PI||||||OLD^JOHN\r");

			Assert.Equal("MSA|AA|M" + from, ack[1]);
			Assert.Equal("P OLD NEW", Database.Scalar("SELECT c.PatientChangeStatusCode || ' ' || f.PatientLastName || ' ' || t.PatientLastName FROM dbo.PatientChange c "
				+ "JOIN dbo.Patient f ON f.PatientGuid = c.FromPatientGuid JOIN dbo.Patient t ON t.PatientGuid = c.ToPatientGuid WHERE f.VistaPatientId = @p0", from));
		}
	}
}
