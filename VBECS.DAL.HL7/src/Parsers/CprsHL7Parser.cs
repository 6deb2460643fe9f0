/*
 * Turns a CPRS order message into VBECS data and returns the acknowledgment to send back, choosing
 * the work by ORC-1. For NW, store_new_order looks up the orderable item first and gives up with
 * -1 before touching anything else if it is unknown. It then settles the patient's guid, which the
 * treatment, order and ordered test or component rows all reference. These rows go to
 * CprsOmgMessage.UpdateVistaPatientOrder in one call, followed by the OBX previous results. For
 * CA, cancel_order marks the matching ordered tests, else ordered components, with status X.
 * Either path returns 0 on success, which ParseHL7Message turns into AA; any other value becomes
 * AE.
 */
using System;
using System.Data;
using System.Linq;
using renrelio.vbecs.Common;
using renrelio.vbecs.DAL.HL7.OpenLibrary;
using renrelio.vbecs.DAL.HL7.OpenLibrary.Messages;
using renrelio.vbecs.DAL.HL7AL;

namespace renrelio.vbecs.DAL.HL7.Parsers
{
	/// <summary>
	/// The orders CPRS sends (OMG^O19). ORC-1 NW is a new order: its patient (PID), treatment (PV1, DG1), order group
	/// (ORC-4), and the test or component its orderable item names (OBR-4), with the patient's previous results (OBX);
	/// CA cancels the order of the CPRS order number (ORC-2).
	/// </summary>
	public static class CprsHL7Parser
	{
		/// <summary>
		/// Written as LastUpdateUser on every patient, order and test row this parser builds.
		/// </summary>
		private const string LAST_UPDATE_USER = "CPRS";

		public static HL7ProtocolMessage ParseHL7Message(HL7Interface hl7Interface, string message)
		{
			var orc = new Segment(message, SegmentTypeNames.ORC);
			int result;
			switch (orc.Value(1))
			{
				case "NW":
					result = store_new_order(message);
					break;
				case "CA":
					result = cancel_order(orc.Value(2));
					break;
				default:
					// Any control code other than NW or CA is refused here, before anything is
					// looked up or stored.
					return HL7AckMessage.BuildAckMessage(message, AckCodes.AE, "Unsupported order control code: " + orc.Value(1));
			}
			// Both paths report 0 for success. For a new order, -1 from an unknown orderable item
			// and a nonzero store result give the same AE text citing ORC-2.
			return result == 0
				? HL7AckMessage.BuildAckMessage(message, AckCodes.AA, string.Empty)
				: HL7AckMessage.BuildAckMessage(message, AckCodes.AE, "The order of CPRS order number " + orc.Value(2) + " was not found or not stored");
		}

		private static int store_new_order(string message)
		{
			var msh = new Segment(message, SegmentTypeNames.MSH);
			var pv1 = new Segment(message, SegmentTypeNames.PV1);
			var orc = new Segment(message, SegmentTypeNames.ORC);
			var obr = new Segment(message, SegmentTypeNames.OBR);
			var divisionCode = msh.Value(3);

			var orderableItem = CprsOmgMessage.GetOrderableTestIdOrComponentClassIdFromCprsOrderableItemId(Convert.ToInt32(obr.Value(4)));
			if (orderableItem.Rows.Count == 0)
			{
				return -1;
			}

			var dtPatient = patient_table(message, UpdateFunction.HL7NewCPRSOrder, LAST_UPDATE_USER);
			var drPatient = dtPatient.Rows[0];
			var vbecsPatient = CprsOmgMessage.GetHl7Patient(null, (string)drPatient["VistaPatientId"]);
			// An existing VBECS patient keeps its stored guid; otherwise the new guid made in
			// patient_table is used. Writing it back lets the patient row agree with the treatment
			// and order rows.
			var patientGuid = vbecsPatient.Rows.Count > 0 ? (Guid)vbecsPatient.Rows[0]["PatientGuid"] : (Guid)drPatient["PatientGuid"];
			drPatient["PatientGuid"] = patientGuid;

			var dtPatientTreatment = new DataTable("PatientTreatment");
			dtPatientTreatment.Columns.Add("PatientTreatmentGuid", typeof(Guid));
			dtPatientTreatment.Columns.Add("PatientGuid", typeof(Guid));
			dtPatientTreatment.Columns.Add("PatientTreatingFacility", typeof(string));
			dtPatientTreatment.Columns.Add("PatientLocation", typeof(string));
			dtPatientTreatment.Columns.Add("PatientRoomBed", typeof(string));
			dtPatientTreatment.Columns.Add("InPatientIndicator", typeof(bool));
			dtPatientTreatment.Columns.Add("PatientAdmittingDiagnosis", typeof(string));
			// The location is PV1-3 and the room-bed is its component 1. Inpatient holds only when
			// PV1-2 is exactly "I", so "O" or an empty PV1-2 gives false. The admitting diagnosis
			// is component 1 of DG1-3.
			dtPatientTreatment.Rows.Add(Guid.NewGuid(), patientGuid, divisionCode, pv1.Value(3), pv1.Value(3, 1), pv1.Value(2) == "I",
				new Segment(message, SegmentTypeNames.DG1).Value(3, 1));
			var treatments = CprsOmgMessage.GetHl7PatientTreatment(dtPatientTreatment);
			var patientTreatmentGuid = (Guid)dtPatientTreatment.Rows[0]["PatientTreatmentGuid"];
			// When a stored treatment is found, its guid is reused and the new row is dropped, so
			// only new treatments reach the store.
			if (treatments.Rows.Count > 0)
			{
				patientTreatmentGuid = (Guid)treatments.Rows[0]["PatientTreatmentGuid"];
				dtPatientTreatment.Rows.Clear();
			}

			var dtPatientOrder = new DataTable("PatientOrder");
			dtPatientOrder.Columns.Add("PatientOrderGuid", typeof(Guid));
			dtPatientOrder.Columns.Add("PatientGuid", typeof(Guid));
			dtPatientOrder.Columns.Add("PatientTreatmentGuid", typeof(Guid));
			dtPatientOrder.Columns.Add("OrderGroupNumber", typeof(string));
			dtPatientOrder.Columns.Add("OrderingProviderId", typeof(string));
			dtPatientOrder.Columns.Add("OrderingProviderLastName", typeof(string));
			dtPatientOrder.Columns.Add("OrderingProviderFirstName", typeof(string));
			dtPatientOrder.Columns.Add("DivisionCode", typeof(string));
			add_last_update_columns(dtPatientOrder);
			var orders = CprsOmgMessage.GetPatientOrderbyOrderGroupNumber(orc.Value(4));
			var patientOrderGuid = orders.Rows.Count > 0 ? (Guid)orders.Rows[0]["PatientOrderGuid"] : Guid.NewGuid();
			// Orders are grouped by ORC-4: a known group number reuses its order and adds no order
			// row. ORC-12 gives the provider id, then its components 1 and 2 as last and first
			// name.
			if (orders.Rows.Count == 0)
			{
				dtPatientOrder.Rows.Add(patientOrderGuid, patientGuid, patientTreatmentGuid, orc.Value(4), orc.Value(12), orc.Value(12, 1), orc.Value(12, 2),
					divisionCode, LAST_UPDATE_USER, (int)UpdateFunction.HL7NewCPRSOrder);
			}

			var item = orderableItem.Rows[0];
			// The order type decides whether the row is an OrderedComponent or an OrderedTest, and
			// the table and column names switch with it.
			var isComponent = CprsOmgMessage.GetOrderTableTypeID(Convert.ToString(item["OrderTypeId"])) == "comp";
			var dtTest = new DataTable(isComponent ? "OrderedComponent" : "OrderedTest");
			dtTest.Columns.Add(isComponent ? "OrderedComponentGuid" : "OrderedTestGuid", typeof(Guid));
			dtTest.Columns.Add("PatientOrderGuid", typeof(Guid));
			dtTest.Columns.Add(isComponent ? "ComponentClassId" : "OrderableTestId", typeof(int));
			dtTest.Columns.Add("CprsOrderNumber", typeof(string));
			if (isComponent)
			{
				dtTest.Columns.Add("RequiredUnitQuantity", typeof(int));
			}
			dtTest.Columns.Add("OrderStatusCode", typeof(string));
			dtTest.Columns.Add("TaskStatusCode", typeof(string));
			dtTest.Columns.Add("DivisionCode", typeof(string));
			add_last_update_columns(dtTest);
			var test = dtTest.NewRow();
			// Columns 0 and 2 are set by position because their names differ between the component
			// and test layouts.
			test[0] = Guid.NewGuid();
			test["PatientOrderGuid"] = patientOrderGuid;
			test[2] = item[isComponent ? "ComponentClassId" : "OrderableTestId"];
			test["CprsOrderNumber"] = orc.Value(2);
			if (isComponent)
			{
				// ORC-7 is the unit quantity, 1 when absent; "2" gives 2.
				test["RequiredUnitQuantity"] = Convert.ToInt32(orc.Value(7) ?? "1");
			}
			// New orders are active ("A"); cancel_order sets "X".
			test["OrderStatusCode"] = "A";
			test["TaskStatusCode"] = Utility.GetTaskStatusCodeFromEnum(TaskStatus.Due).ToString();
			test["DivisionCode"] = divisionCode;
			test["LastUpdateUser"] = LAST_UPDATE_USER;
			test["LastUpdateFunctionId"] = (int)UpdateFunction.HL7NewCPRSOrder;
			dtTest.Rows.Add(test);

			var result = CprsOmgMessage.UpdateVistaPatientOrder(dtPatient, drPatient, dtPatientTreatment, dtPatientOrder, dtTest);
			if (result != 0)
			{
				return result;
			}
			// Previous results are stored only after the order is stored. With no OBX segments the
			// result stays 0.
			var previousResults = previous_results_table(message, patientGuid);
			return previousResults.Rows.Count == 0 ? 0 : CprsOmgMessage.UpdatePatientPreviousResults(previousResults);
		}

		private static int cancel_order(string cprsOrderNumber)
		{
			// A CPRS order number is searched among ordered tests first, and among ordered
			// components only when no test matches.
			var tests = CprsOmgMessage.GetOrderedTestbyCPRSOrderNumber(cprsOrderNumber);
			if (tests.Rows.Count == 0)
			{
				tests = CprsOmgMessage.GetOrderedComponentbyCPRSOrderNumber(cprsOrderNumber);
			}
			foreach (DataRow test in tests.Rows)
			{
				test["OrderStatusCode"] = "X";
				test["LastUpdateUser"] = LAST_UPDATE_USER;
				test["LastUpdateFunctionId"] = (int)UpdateFunction.HL7NewCPRSOrder;
			}
			return new CprsOmgMessage().CancelPatientOrder(tests);
		}

		/// <summary>
		/// The patient of the PID: PID-2 the ICN, PID-3 the VistA patient id, PID-5 the name, PID-7 the date of birth,
		/// PID-8 the sex, PID-19 the social security number (ending with P when it is a pseudo number)
		/// </summary>
		internal static DataTable patient_table(string message, UpdateFunction updateFunction, string lastUpdateUser)
		{
			var pid = new Segment(message, SegmentTypeNames.PID);
			var dtPatient = PatientChange.GetPatientUpdateDataTable();
			dtPatient.Columns.Add("PatientGuid", typeof(Guid));
			var patient = dtPatient.NewRow();
			patient["PatientGuid"] = Guid.NewGuid();
			// The VistA patient id is the PID-3 identifier of type PI, else the first identifier.
			patient["VistaPatientId"] = HL7Utility.ParseGetVistAPatientId(HL7Utility.ParseGetRequiredMessageSegment(message, SegmentTypeNames.PID),
				HL7Utility.ParseGetMessageDelimiters(message));
			patient["PatientIcn"] = db_value(pid.Value(2));
			patient["PatientLastName"] = pid.Value(5);
			patient["PatientFirstName"] = db_value(pid.Value(5, 1));
			patient["PatientMiddleName"] = db_value(pid.Value(5, 2));
			patient["PatientNameSuffix"] = db_value(pid.Value(5, 3));
			patient["PatientDob"] = pid.DateValue(7);
			// "U" marks a date of birth that PID-7 does not give; "V" marks one it gives.
			patient["PatientDobCode"] = pid.Value(7) == null ? "U" : "V";
			// An SSN of "123456789P" is stored as "123456789" with the pseudo indicator set. A
			// missing PID-19 gives an empty SSN and false.
			var ssn = pid.Value(19) ?? string.Empty;
			patient["PatientSsn"] = ssn.TrimEnd('P');
			patient["SsnPseudoIndicator"] = ssn.EndsWith("P");
			patient["PatientSexCode"] = db_value(pid.Value(8));
			patient["LastUpdateUser"] = lastUpdateUser;
			patient["LastUpdateFunctionId"] = (int)updateFunction;
			dtPatient.Rows.Add(patient);
			return dtPatient;
		}

		/// <summary>
		/// Maps a missing HL7 value to DBNull.Value so the data row holds a database null.
		/// </summary>
		internal static object db_value(string value)
		{
			return (object)value ?? DBNull.Value;
		}

		/// <summary>
		/// The previous results of the patient: OBX-3 the test (id^name), OBX-5 the result, OBX-6 its units, OBX-14 its date
		/// </summary>
		private static DataTable previous_results_table(string message, Guid patientGuid)
		{
			var table = new DataTable("PatientTest");
			table.Columns.Add("PatientTestGuid", typeof(Guid));
			table.Columns.Add("PatientGuid", typeof(Guid));
			table.Columns.Add("TestName", typeof(string));
			table.Columns.Add("TestResult", typeof(string));
			table.Columns.Add("TestUnits", typeof(string));
			table.Columns.Add("TestDate", typeof(DateTime));
			var delimiters = HL7Utility.ParseGetMessageDelimiters(message);
			foreach (var obx in HL7Utility.ParseGetMessageSegments(message, SegmentTypeNames.OBX).Select(segment => new Segment(segment, delimiters)))
			{
				// OBX-3 "1234^HGB" gives the test name "HGB". When the name component is absent,
				// Value(3) is used instead.
				table.Rows.Add(Guid.NewGuid(), patientGuid, obx.Value(3, 1) ?? obx.Value(3), obx.Value(5), obx.Value(6), obx.DateValue(14));
			}
			return table;
		}

		/// <summary>
		/// Adds the audit columns that each stored table carries besides the patient table, which
		/// gets them from PatientChange.
		/// </summary>
		private static void add_last_update_columns(DataTable table)
		{
			table.Columns.Add("LastUpdateUser", typeof(string));
			table.Columns.Add("LastUpdateFunctionId", typeof(int));
		}
	}
}
