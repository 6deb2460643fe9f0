/*
 * Sends new and cancel orders through the listener and checks the patient, order and result rows
 * they leave. Order builds the message text, and NewId supplies random keys for each test's
 * patient and order number.
 */
using System;
using Xunit;

namespace VBECS.Tests
{
	/// <summary>
	/// CPRS orders (OMG^O19) through the listener
	/// </summary>
	[Collection("Listener")]
	public class CprsParserTests
	{
		/// <summary>
		/// Builds a five-segment order whose MSH-10 control id is "C" plus the order number, which
		/// the acknowledgment's MSA repeats. ORC-1 carries the order control, such as "NW" or "CA",
		/// and PID-2 carries an ICN of "1000V" plus the patient id.
		/// </summary>
		internal static string Order(string orderControl, string patientId, string cprsOrderNumber, int orderableItem, string lastName = "DOE")
		{
			return "MSH|^~\\&|OERR|589|VBECS|589|20261210120000||OMG^O19|C" + cprsOrderNumber + "|P|2.4\r"
				+ "PID||1000V" + patientId + "|" + patientId + "^^^^PI||" + lastName + "^JOHN^Q||19500101|M|||||||||||123456789\r"
				+ "PV1||I|3 WEST^301-A\r"
				+ "ORC|" + orderControl + "|" + cprsOrderNumber + "^OR||G" + cprsOrderNumber + "^OR|||2||||||12345^WELBY^MARCUS\r"
				+ "OBR|1|" + cprsOrderNumber + "^OR||" + orderableItem + "^ORDERED ITEM^99VBC\r"
				+ "OBX|1|NM|HGB^HEMOGLOBIN||12.5|g/dL|||||F|||20261201\r";
		}

		/// <summary>
		/// Returns six digits from 100000 to 999998, since the upper bound of Next is exclusive.
		/// </summary>
		internal static string NewId()
		{
			return new Random().Next(100000, 999999).ToString();
		}

		[Fact]
		public void ANewOrderIsStoredWithItsPatientAndResultsAndItsCancellationCancelsIt()
		{
			var patientId = NewId();
			var cprsOrderNumber = NewId();

			var ack = Listener.Send(Order("NW", patientId, cprsOrderNumber, 1));

			Assert.Equal("MSA|AA|C" + cprsOrderNumber, ack[1]);
			Assert.Equal("DOE JOHN 1000V" + patientId, Database.Scalar("SELECT PatientLastName || ' ' || PatientFirstName || ' ' || PatientIcn FROM dbo.Patient WHERE VistaPatientId = @p0", patientId));
			Assert.Equal("TAS A", Database.Scalar("SELECT o.OrderableTestName || ' ' || t.OrderStatusCode FROM dbo.OrderedTest t JOIN dbo.OrderableTest o USING (OrderableTestId) WHERE t.CprsOrderNumber = @p0", cprsOrderNumber));
			Assert.Equal("HEMOGLOBIN 12.5", Database.Scalar("SELECT TestName || ' ' || TestResult FROM dbo.PatientTest t JOIN dbo.Patient p USING (PatientGuid) WHERE p.VistaPatientId = @p0", patientId));

			// Resending the same order number with "CA" must change the stored order's status from
			// "A" to "X".
			ack = Listener.Send(Order("CA", patientId, cprsOrderNumber, 1));

			Assert.Equal("MSA|AA|C" + cprsOrderNumber, ack[1]);
			Assert.Equal("X", Database.Scalar("SELECT OrderStatusCode::text FROM dbo.OrderedTest WHERE CprsOrderNumber = @p0", cprsOrderNumber));
		}
	}
}
