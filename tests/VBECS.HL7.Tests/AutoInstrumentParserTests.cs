/*
 * Sends instrument result messages through Listener, then checks the acknowledgement and the rows
 * stored in the database. Results builds an ORU^R01 message with one OBX segment per test and
 * result pair. AddOrderedSpecimen inserts the user, patient, specimen, order and ordered test that
 * such a message needs. The tests read the pending tests and the task status back with SQL. The
 * last test walks through the refusals: unknown panel, missing observation time, unknown user,
 * unknown specimen, a lock (which also adds one file to the mail spool) and a duplicate result.
 */
using System;
using System.IO;
using Xunit;

namespace VBECS.Tests
{
	/// <summary>
	/// Instrument results (ORU^R01) through the listener: pending tests of a patient specimen's ordered test or of a blood unit
	/// </summary>
	[Collection("Listener")]
	public class AutoInstrumentParserTests
	{
		/// <summary>
		/// The message control id is "AI" plus the sample id, which is why acknowledgements are
		/// compared with "AI" + id. OBR-3 carries the sample id and OBR-4 the panel, and segments
		/// end with \r.
		/// </summary>
		private static string Results(string panel, string sampleId, string techId, params string[] testsAndResults)
		{
			var message = "MSH|^~\\&|IM|LAB|VBECS|589|20261210120000||ORU^R01|AI" + sampleId + "|P|2.4\r"
				+ "OBR|1||" + sampleId + "|" + panel + "||||||||||||||ECHO1\r";
			// testsAndResults alternates test and result, so its length must be even. Each pair
			// becomes an OBX numbered from 1, with the result in OBX-5, the observation time in
			// OBX-14 and the tech in OBX-16.
			for (var i = 0; i < testsAndResults.Length; i += 2)
			{
				message += "OBX|" + (i / 2 + 1) + "|ST|" + testsAndResults[i] + "||" + testsAndResults[i + 1] + "||||||F|||20261210101010||" + techId + "\r";
			}
			return message;
		}

		/// <summary>
		/// A patient with a type and screen ordered on a specimen, and a tech; returns the specimen UID
		/// </summary>
		private static string AddOrderedSpecimen(string techId)
		{
			// Each call gets a fresh specimen uid from CprsParserTests.NewId, so tests do not
			// share a specimen.
			var specimenUid = "S" + CprsParserTests.NewId();
			// ON CONFLICT DO NOTHING lets several tests and repeated runs insert the same tech.
			Database.Scalar("INSERT INTO dbo.VbecsUser (VbecsUserId, UserName, UserEmail, UserDUZ) VALUES (@p0, 'Tech', @p1, @p0) ON CONFLICT DO NOTHING", techId, techId + "@example.org");
			// One statement chains the inserts through CTEs. The patient's guid feeds the
			// specimen, the specimen feeds the order, and the ordered test joins both. The
			// specimen uid doubles as the VistA patient id and the order group number, and the
			// task status starts at D.
			Database.Scalar("WITH p AS (INSERT INTO dbo.Patient (PatientGuid, VistaPatientId, PatientLastName) VALUES (gen_random_uuid(), @p0, 'DOE') RETURNING PatientGuid), "
				+ "s AS (INSERT INTO dbo.PatientSpecimen SELECT gen_random_uuid(), PatientGuid, @p0, '589' FROM p RETURNING PatientSpecimenGuid, PatientGuid), "
				+ "o AS (INSERT INTO dbo.PatientOrder (PatientOrderGuid, PatientGuid, OrderGroupNumber, DivisionCode) SELECT gen_random_uuid(), PatientGuid, @p0, '589' FROM s RETURNING PatientOrderGuid) "
				+ "INSERT INTO dbo.OrderedTest (OrderedTestGuid, PatientOrderGuid, OrderableTestId, PatientSpecimenGuid, OrderStatusCode, TaskStatusCode, DivisionCode) "
				+ "SELECT gen_random_uuid(), PatientOrderGuid, 3, PatientSpecimenGuid, 'A', 'D', '589' FROM o, s", specimenUid);
			return specimenUid;
		}

		[Fact]
		public void ResultsOfASpecimensOrderedTestBecomePendingTestsAndTheTaskAvailable()
		{
			var specimenUid = AddOrderedSpecimen("TECH01");

			var ack = Listener.Send(Results("TypeAndScreen", specimenUid, "TECH01", "AntiA", "4", "AntiB", "0", "ABORhInterp", "A Pos"));

			// ack[1] is the MSA segment; AA acknowledges the control id sent.
			Assert.Equal("MSA|AA|AI" + specimenUid, ack[1]);
			// Rows are aggregated as type:result, ordered by type. The three OBX segments yield
			// four rows, the interpretation giving two.
			Assert.Equal("1:4 2:0 6:A 7:P", Database.Scalar("SELECT string_agg(p.BloodTestTypeId || ':' || p.TestResultId, ' ' ORDER BY p.BloodTestTypeId) FROM dbo.PendingSpecimenTest p "
				+ "JOIN dbo.PatientSpecimen s USING (PatientSpecimenGuid) WHERE s.SpecimenUid = @p0 AND p.TestTechId = 'TECH01'", specimenUid));
			// The task status has moved from D, set at insert, to A.
			Assert.Equal("A", Database.Scalar("SELECT t.TaskStatusCode::text FROM dbo.OrderedTest t JOIN dbo.PatientSpecimen s USING (PatientSpecimenGuid) WHERE s.SpecimenUid = @p0", specimenUid));
		}

		[Fact]
		public void ResultsOfABloodUnitBecomeItsPendingTests()
		{
			var unitId = "W" + CprsParserTests.NewId();
			// The insert is positional: a new guid, the unit id, then the division code.
			Database.Scalar("INSERT INTO dbo.BloodUnit VALUES (gen_random_uuid(), @p0, '589')", unitId);
			Database.Scalar("INSERT INTO dbo.VbecsUser (VbecsUserId, UserName, UserEmail, UserDUZ) VALUES ('TECH01', 'Tech', 'TECH01@example.org', 'TECH01') ON CONFLICT DO NOTHING");

			var ack = Listener.Send(Results("UnitAboRh", unitId, "TECH01", "AntiA", "0", "AntiB", "4", "ABORhInterp", "B Neg"));

			Assert.Equal("MSA|AA|AI" + unitId, ack[1]);
			Assert.Equal("21:0 22:4 24:B 25:N", Database.Scalar("SELECT string_agg(BloodTestTypeId || ':' || TestResultId, ' ' ORDER BY BloodTestTypeId) FROM dbo.PendingBloodUnitTest WHERE BloodUnitId = @p0", unitId));
		}

		[Fact]
		public void ResultsThatCannotBeStoredGetAnApplicationErrorWithTheReason()
		{
			var specimenUid = AddOrderedSpecimen("TECH02");

			// Refusals come back as MSA|AE with the reason after the control id. The second case
			// blanks OBX-14 by replacing the timestamp field with an empty one.
			Assert.StartsWith("MSA|AE|AI" + specimenUid + "|Unsupported test panel", Listener.Send(Results("NoSuchPanel", specimenUid, "TECH02", "AntiA", "4"))[1]);
			Assert.Equal("MSA|AE|AI" + specimenUid + "|Invalid Observation Date/Time OBX.14.", Listener.Send(Results("TypeAndScreen", specimenUid, "TECH02", "AntiA", "4").Replace("|20261210101010|", "||"))[1]);
			// NOBODY has no VbecsUser row, so the tech is refused.
			Assert.Contains("Invalid User ID: NOBODY", Listener.Send(Results("TypeAndScreen", specimenUid, "NOBODY", "AntiA", "4"))[1]);
			Assert.Contains("No Blood Unit Or Specimen Available", Listener.Send(Results("TypeAndScreen", "NOSUCHSPECIMEN", "TECH02", "AntiA", "4"))[1]);

			// A VbecsLock row on the specimen makes the next message be refused as locked.
			Database.Scalar("INSERT INTO dbo.VbecsLock (LockedRecordGuid, DivisionCode) SELECT PatientSpecimenGuid, '589' FROM dbo.PatientSpecimen WHERE SpecimenUid = @p0", specimenUid);
			// The spool is counted before the send; the locked refusal must add exactly one file.
			var mails = Directory.GetFiles("/var/spool/vbecs/mail").Length;
			Assert.Contains("locked by a VBECS user", Listener.Send(Results("TypeAndScreen", specimenUid, "TECH02", "AntiA", "4"))[1]);
			Assert.Equal(mails + 1, Directory.GetFiles("/var/spool/vbecs/mail").Length);

			// This empties the whole lock table, not only the row added above.
			Database.Scalar("DELETE FROM dbo.VbecsLock");
			// With the lock gone, the result is accepted once. The identical message sent again is
			// refused, because a pending test already exists.
			Assert.Equal("AA", Listener.Send(Results("TypeAndScreen", specimenUid, "TECH02", "AntiA", "4"))[1].Split('|')[1]);
			Assert.Contains("already a pending specimen test", Listener.Send(Results("TypeAndScreen", specimenUid, "TECH02", "AntiA", "4"))[1]);
		}
	}
}
