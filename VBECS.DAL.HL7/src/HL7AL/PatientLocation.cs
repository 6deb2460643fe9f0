using System;
using System.Data;
using renrelio.vbecs.Common;

namespace renrelio.vbecs.DAL.HL7AL
{
	/// <summary>
	/// Where a patient is treated: the treatment (dbo.PatientTreatment) of the patient's latest order
	/// </summary>
	public class PatientLocation
	{
		/// <summary>
		/// The patient's current location; an outpatient with no location when the patient has no treatment
		/// </summary>
		public static PatientLocation GetCurrentPatientLocation(Guid patientGuid)
		{
			var row = StoredProcedure.GetSingleDataRow("dbo.spGetCurrentPatientLocation", StoredProcedure.MakeParameter("@patientguid", patientGuid, SqlDbType.UniqueIdentifier));
			return row == null ? new PatientLocation() : new PatientLocation
			{
				InPatientIndicator = StDbNullConvert.ToBool(row["InPatientIndicator"], false),
				Name = StDbNullConvert.ToString(row["PatientLocation"]),
				RoomBed = StDbNullConvert.ToString(row["PatientRoomBed"]),
				Ien = StDbNullConvert.ToString(row["PatientLocationIen"]),
				DivisionCode = StDbNullConvert.ToString(row["DivisionCode"]),
				DivisionName = StDbNullConvert.ToString(row["DivisionName"])
			};
		}

		public bool InPatientIndicator { get; private set; }

		public string Name { get; private set; } = string.Empty;

		public string RoomBed { get; private set; } = string.Empty;

		/// <summary>
		/// VistA's number of the location (PV1-3.4)
		/// </summary>
		public string Ien { get; private set; } = string.Empty;

		public string DivisionCode { get; private set; } = string.Empty;

		public string DivisionName { get; private set; } = string.Empty;
	}
}
