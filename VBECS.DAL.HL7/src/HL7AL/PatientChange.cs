using System;
using System.Data;

namespace renrelio.vbecs.DAL.HL7AL
{
	/// <summary>
	/// Changes to VBECS patients that the HL7 interfaces report
	/// </summary>
	public static class PatientChange
	{
		/// <summary>
		/// Whether VBECS holds the patient of the VistA patient id
		/// </summary>
		public static bool IsVbecsPatient(string vistaPatientId)
		{
			return CprsOmgMessage.GetHl7Patient(null, vistaPatientId).Rows.Count > 0;
		}

		/// <summary>
		/// The row dbo.spHL7InsertPatientChange takes: a change from one patient's demographics to another's
		/// </summary>
		public static DataTable GetPatientChangeDataTable()
		{
			var table = new DataTable("PatientChange");
			table.Columns.Add("PatientChangeGuid", typeof(Guid));
			table.Columns.Add("PatientChangeStatusCode", typeof(string));
			table.Columns.Add("FromPatientGuid", typeof(Guid));
			table.Columns.Add("ToPatientGuid", typeof(Guid));
			foreach (var direction in new[] { "From", "To" })
			{
				table.Columns.Add(direction + "PatientIcn", typeof(string));
				table.Columns.Add(direction + "PatientFirstName", typeof(string));
				table.Columns.Add(direction + "PatientLastName", typeof(string));
				table.Columns.Add(direction + "PatientMIddleName", typeof(string));
				table.Columns.Add(direction + "PatientNameSuffix", typeof(string));
				table.Columns.Add(direction + "PatientDob", typeof(DateTime));
				table.Columns.Add(direction + "PatientSsn", typeof(string));
				table.Columns.Add(direction + "SsnPseudoIndicator", typeof(bool));
				table.Columns.Add(direction + "PatientSexCode", typeof(string));
			}
			add_last_update_columns(table);
			return table;
		}

		/// <summary>
		/// The row dbo.spHL7UpdatePatient takes: the demographics of the patient of a VistA patient id
		/// </summary>
		public static DataTable GetPatientUpdateDataTable()
		{
			var table = new DataTable("Patient");
			table.Columns.Add("VistaPatientId", typeof(string));
			table.Columns.Add("PatientIcn", typeof(string));
			table.Columns.Add("PatientFirstName", typeof(string));
			table.Columns.Add("PatientLastName", typeof(string));
			table.Columns.Add("PatientMiddleName", typeof(string));
			table.Columns.Add("PatientNameSuffix", typeof(string));
			table.Columns.Add("PatientDob", typeof(DateTime));
			table.Columns.Add("PatientDobCode", typeof(string));
			table.Columns.Add("PatientSsn", typeof(string));
			table.Columns.Add("SsnPseudoIndicator", typeof(bool));
			table.Columns.Add("PatientSexCode", typeof(string));
			add_last_update_columns(table);
			return table;
		}

		private static void add_last_update_columns(DataTable table)
		{
			table.Columns.Add("LastUpdateUser", typeof(string));
			table.Columns.Add("LastUpdateFunctionId", typeof(int));
		}
	}
}
