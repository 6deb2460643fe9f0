/*
 * Builds outbound messages from database rows and checks their text. AddUnitOfPatient inserts a
 * patient with an order and one unit, and VbecsBpsMessage queues or returns a dispense status
 * message for it, found by the unit id. Order updates come from a hand-made DataTable: one goes
 * through a Peer of HL7DispatcherTests, while the others are read back from the log.
 */
using System;
using System.Data;
using System.Linq;
using renrelio.vbecs.Common;
using renrelio.vbecs.DAL.HL7AL;
using Xunit;

namespace VBECS.Tests
{
	/// <summary>
	/// The messages VBECS sends: BPS^O29 to BCE COTS for units given to patients, OMG^O19 order updates to CPRS
	/// </summary>
	[Collection("Listener")]
	public class OutboundMessageTests
	{
		/// <summary>
		/// A patient of a Central-time division with a red-cell order whose unit has the status; returns the unit, patient and ordered component
		/// </summary>
		private static (Guid Unit, Guid Patient, Guid Component, string UnitId) AddUnitOfPatient(string unitStatus)
		{
			// Five digits serve as the division code, patient id, order group number and suffix.
			// For a NewId of 483920 they give 48392, unit W48392 and order C48392.
			var id = CprsParserTests.NewId().Substring(0, 5);
			var keys = (Unit: Guid.NewGuid(), Patient: Guid.NewGuid(), Component: Guid.NewGuid(), UnitId: "W" + id);
			// ON CONFLICT DO NOTHING lets a repeated id reuse the existing division row.
			Database.Scalar("INSERT INTO dbo.VamcDivision (DivisionGuid, DivisionCode, DivisionName, TimeZoneId, DaylightSavingsTypeId, FacilityGuid) "
				+ "VALUES (gen_random_uuid(), @p0, 'Heartland', 'C', 2, '5c2e4b8a-1d3f-4a6b-9c7d-8e0f1a2b3c01') ON CONFLICT DO NOTHING", id);
			// One statement with chained inserts adds the patient, two transfusion requirements,
			// and a treatment and an order that share one Guid. It also adds a component needing
			// two units, the unit with the given status, and the ordered unit joining them as
			// 'Compatible'.
			Database.Scalar("WITH p AS (INSERT INTO dbo.Patient (PatientGuid, VistaPatientId, PatientIcn, PatientLastName, PatientFirstName, PatientDob, "
				+ "PatientSsn, PatientSexCode, BloodTypeCode, RhFactorCode, AntibodyScreenResultText) "
				+ "VALUES (@p1, @p0, 'ICN' || @p0, 'DOE', 'JANE', '1950-03-04', '123456789', 'F', 'O', 'Pos', 'Negative')), "
				+ "r AS (INSERT INTO dbo.PatientTransfusionRequirement VALUES (gen_random_uuid(), @p1, 'IRRADIATED'), (gen_random_uuid(), @p1, 'CMV NEG')), "
				+ "t AS (INSERT INTO dbo.PatientTreatment VALUES (@p2, @p1, @p0, '3 WEST', '301-A', true, NULL, '57', 'MED')), "
				+ "o AS (INSERT INTO dbo.PatientOrder (PatientOrderGuid, PatientGuid, PatientTreatmentGuid, OrderGroupNumber, OrderingProviderId, "
				+ "OrderingProviderLastName, OrderingProviderFirstName, OrderingProviderMiddleInitial, DivisionCode) "
				+ "VALUES (@p2, @p1, @p2, @p0, '1234', 'WELBY', 'MARCUS', 'M', @p0)), "
				+ "c AS (INSERT INTO dbo.OrderedComponent (OrderedComponentGuid, PatientOrderGuid, ComponentClassId, CprsOrderNumber, RequiredUnitQuantity) "
				+ "VALUES (@p3, @p2, 1, 'C' || @p0, 2)), "
				+ "u AS (INSERT INTO dbo.BloodUnit VALUES (@p4, 'W' || @p0, @p0, @p5, 1, 'E0336V00', '2026-07-01 23:59', 'A', 'Neg')) "
				+ "INSERT INTO dbo.OrderedUnit VALUES (gen_random_uuid(), @p3, @p4, NULL, 'Compatible', 'OR 2')",
				id, keys.Patient, Guid.NewGuid(), keys.Component, keys.Unit, unitStatus);
			return keys;
		}

		private static string[] QueuedMessage(string unitId)
		{
			// Finds the row with status "R" whose text holds the unit id between two '|'
			// separators, and drops empty segments.
			var message = (string)Database.Scalar("SELECT MessageStream FROM dbo.HL7MessageLog WHERE MessageStatusCode = 'R' AND MessageStream LIKE '%|' || @p0 || '|%'", unitId);
			return message.Split(new[] { '\r' }, StringSplitOptions.RemoveEmptyEntries);
		}

		private static void SetBceActive(bool isActive)
		{
			Database.Scalar("UPDATE dbo.VbecsGlobalConfig SET ParameterValue = @p0 WHERE ParameterName = 'Interface_BCE_COTS_IsActive'", isActive.ToString().ToLower());
		}

		[Fact]
		public void ADispensedUnitIsQueuedForBceWithThePatientUnitAndOrderOfItsRows()
		{
			var unit = AddUnitOfPatient("I");

			VbecsBpsMessage.ConstructAndSendMessage(unit.Unit, unit.Patient, unit.Component, "OR 2", HL7BPDispenseStatus.Dispensed);

			var segments = QueuedMessage(unit.UnitId);
			var msh = segments[0].Split('|');
			var id = unit.UnitId.Substring(1);
			// Split on '|', MSH index n is field n+1: the receiving application and facility, the
			// message type, and both acknowledgment types.
			Assert.Equal(new[] { "BCE", "589", "BPS^O29", "AL", "AL" }, new[] { msh[4], msh[5], msh[8], msh[14], msh[15] });
			// The control id starts with "VBECS" followed by the 12 characters of MSH-7 that come
			// after its first two.
			Assert.Equal("VBECS" + msh[6].Substring(2, 12), msh[9].Substring(0, 17));
			Assert.Equal("PID||ICN" + id + "|" + id + "||DOE^JANE^^||19500304|F|||||||||||123456789", segments[1]);
			Assert.Equal("PV1||I|3 WEST^301-A^^57^^^^^^" + id + "&Heartland|||||||MED", segments[2]);
			Assert.Equal("ORC|SC|C" + id + "^OR||||||||||1234^WELBY^MARCUS^M|||||" + id, segments[3]);
			// The two transfusion requirements can come in either order, so the order is
			// normalized before comparing.
			Assert.Equal("BPO|1|1^RBC|^IRRADIATED~CMV NEG|2", segments[4].Replace("CMV NEG~IRRADIATED", "IRRADIATED~CMV NEG"));
			Assert.StartsWith("BPX|1|DS|P|", segments[5]);
			// The expiry is expected with a -0500 offset for the division's 'C' time zone. The
			// unit's Guid and the "OR 2" argument end the segment.
			Assert.EndsWith("|" + unit.UnitId + "|E0336V00|||||ABORH^A Neg||202607012359-0500|2|||" + unit.Unit + "|OR 2", segments[5]);
			// Results follow in order: crossmatch, antibody screen, patient ABO and Rh, with 'Pos'
			// written as POS.
			Assert.Equal(new[] { "OBX||CE|CMR||Compatible", "OBX||CE|ASR||Negative", "OBX||CE|ABO||O", "OBX||CE|Rh||POS" }, segments.Skip(6));
		}

		[Fact]
		public void AnInactiveBceInterfaceGetsNoMessage()
		{
			var unit = AddUnitOfPatient("C");
			// The interface is turned off here and back on in finally, so other tests keep an
			// active interface.
			SetBceActive(false);
			try
			{
				VbecsBpsMessage.ConstructAndSendMessage(unit.Unit, unit.Patient, unit.Component, null, HL7BPDispenseStatus.Updated);

				// With the interface off, ConstructMessage returns an empty table, the activation
				// update with false reports 0, and nothing reaches the log.
				Assert.Empty(VbecsBpsMessage.ConstructMessage(unit.Unit, unit.Patient, unit.Component, null, HL7BPDispenseStatus.Updated, true).Rows);
				Assert.Equal(0, VbecsBpsMessage.BceCotsInterfaceActivationUpdate(false));
				Assert.Null(Database.Scalar("SELECT MessageStream FROM dbo.HL7MessageLog WHERE MessageStream LIKE '%|' || @p0 || '|%'", unit.UnitId));
			}
			finally
			{
				SetBceActive(true);
			}
		}

		[Fact]
		public void ConstructMessageGivesTheLogRowOfAnElectronicCrossmatchForTheCallersTransaction()
		{
			var unit = AddUnitOfPatient("C");

			// With its last argument true, the row is returned but not stored. It has status "R",
			// BPX status "RS" for a unit in status "C", and extended crossmatch text.
			var row = VbecsBpsMessage.ConstructMessage(unit.Unit, unit.Patient, unit.Component, null, HL7BPDispenseStatus.Updated, true).Rows[0];

			Assert.Equal("R", row["MessageStatusCode"]);
			Assert.Contains("|RS|P|", (string)row["MessageStream"]);
			Assert.Contains("OBX||CE|CMR||Compatible - Electronically Crossmatched\r", (string)row["MessageStream"]);
			Assert.Null(Database.Scalar("SELECT MessageStream FROM dbo.HL7MessageLog WHERE MessageStream LIKE '%|' || @p0 || '|%'", unit.UnitId));
		}

		[Fact]
		public void SwitchingBceOnQueuesTheAssignedCrossmatchedAndIssuedUnitsInOneGo()
		{
			var units = new[] { "S", "C", "I", "T", "A" }.Select(AddUnitOfPatient).ToList();
			var before = Convert.ToInt32(Database.Scalar("SELECT count(*) FROM dbo.HL7MessageLog WHERE MessageStatusCode = 'R'"));

			var count = VbecsBpsMessage.BceCotsInterfaceActivationUpdate(true);

			// The returned count must equal the "R" rows added. BPX-2 of the first three units is
			// RS, RS and DS, and the last two queue nothing.
			Assert.Equal(before + count, Convert.ToInt32(Database.Scalar("SELECT count(*) FROM dbo.HL7MessageLog WHERE MessageStatusCode = 'R'")));
			Assert.Equal(new[] { "RS", "RS", "DS" }, units.Take(3).Select(unit => QueuedMessage(unit.UnitId)[5].Split('|')[2]));
			Assert.All(units.Skip(3), unit => Assert.Null(Database.Scalar("SELECT 1 FROM dbo.HL7MessageLog WHERE MessageStream LIKE '%|' || @p0 || '|%'", unit.UnitId)));
		}

		private static DataTable OrderUpdate(object cannedComment)
		{
			// Eighteen text columns come first, then PatientDob as DateTime and CannedCommentText.
			// Rows.Add fills them in that order, so any new column must keep it.
			var table = new DataTable();
			foreach (var column in new[] { "VistaPatientId", "PatientLastName", "PatientFirstName", "PatientMiddleName", "PatientNameSuffix", "PatientSexCode",
				"CprsOrderNumber", "VbecsOrderNumber", "OrderGroupNumber", "OrderStatusCode", "UserDUZ", "CprsOrderableItemId", "IsOrderedComponent",
				"ComponentClassName", "OrderSpecialInstructions", "OrderableTestName", "LabOrderNumber", "LabTestId" })
			{
				table.Columns.Add(column);
			}
			table.Columns.Add("PatientDob", typeof(DateTime));
			table.Columns.Add("CannedCommentText");
			table.Rows.Add("70001", "DOE", "JANE", "Q", "JR", "F", "C70001", "42", "G70001", "X", "987", "1", "0", null, null, "TYPE & SCREEN", "L7", "T1",
				new DateTime(1950, 3, 4), cannedComment);
			return table;
		}

		[Fact]
		public void AnOrderUpdateIsQueuedForCprsAndTheDispatcherSendsIt()
		{
			// The log is emptied so that the single dispatch pass sends this update; the end point
			// is set back right after the pass.
			Database.Scalar("DELETE FROM dbo.HL7MessageLog");
			var cprsPort = HL7DispatcherTests.CprsPort();
			var peer = new HL7DispatcherTests.Peer(true);

			new VbecsOmgMessage().PatientOrderUpdate(OrderUpdate("Patient\rrefused"));
			new VbecsHL7ClientMonitor.HL7ClientMonitor().GetAndSendHL7Message(null);
			HL7DispatcherTests.PointCprsAt(cprsPort);

			var segments = peer.Received.Result.Trim('\x0b', '\x1c', '\r').Split('\r');
			var msh = segments[0].Split('|');
			Assert.Equal(new[] { "OERR", "589", "OMG^O19", "P", "2.4" }, new[] { msh[4], msh[5], msh[8], msh[10], msh[11] });
			Assert.Equal("PID|||70001||DOE^JANE^Q^JR||19500304|F", segments[1]);
			// Status "X" becomes "OC". The canned comment loses its carriage return, giving
			// "Patientrefused", so it cannot split the segment, and UserDUZ 987 closes the
			// component.
			Assert.Equal("ORC|SC|C70001^OR|42^VBEC|G70001|OC|||||987||||||7^Patientrefused^^^987", segments[2]);
			// The lab order number and the lab test id are joined with ";;;".
			Assert.Equal("OBR|1|C70001^OR|42^VBEC|1^TYPE & SCREEN^99VBC|||||||||L7;;;T1", segments[3]);
			Assert.Equal("C", Database.Scalar("SELECT MessageStatusCode::text FROM dbo.HL7MessageLog WHERE MessageControlId = @p0", msh[9]));
		}

		[Fact]
		public void AnOrderUpdateWithoutACannedCommentEndsItsOrcAtTheStatus()
		{
			Database.Scalar("DELETE FROM dbo.HL7MessageLog");

			new VbecsOmgMessage().PatientOrderUpdate(OrderUpdate(DBNull.Value));

			var segments = ((string)Database.Scalar("SELECT MessageStream FROM dbo.HL7MessageLog WHERE MessageStatusCode = 'P'")).Split('\r');
			// Without a canned comment, the ORC has no trailing empty fields after OC.
			Assert.Equal("ORC|SC|C70001^OR|42^VBEC|G70001|OC", segments[2]);
		}

		[Fact]
		public void TheSpecialInstructionsOfAnOrderedComponentStayInItsObr()
		{
			Database.Scalar("DELETE FROM dbo.HL7MessageLog");
			var update = OrderUpdate(DBNull.Value);
			update.Rows[0]["IsOrderedComponent"] = "1";
			update.Rows[0]["ComponentClassName"] = "RBC";
			update.Rows[0]["OrderSpecialInstructions"] = "Irradiate\r\nwarm to 37C";

			new VbecsOmgMessage().PatientOrderUpdate(update);

			var segments = ((string)Database.Scalar("SELECT MessageStream FROM dbo.HL7MessageLog WHERE MessageStatusCode = 'P'")).Split('\r');
			// For an ordered component, the OBR names the component class and carries the
			// instructions with CRLF turned into LF. The trailing empty string shows that the
			// stream ends with a carriage return.
			Assert.Equal(new[] { "OBR|1|C70001^OR|42^VBEC|1^RBC^99VBC^^Irradiate\nwarm to 37C|||||||||L7;;;T1", "" }, segments.Skip(3));
		}
	}
}
