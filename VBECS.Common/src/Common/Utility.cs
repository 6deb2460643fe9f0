namespace renrelio.vbecs.Common
{
	/// <summary>
	/// Conversions between enumerations and the codes the database holds, and of names to text
	/// </summary>
	public static class Utility
	{
		/// <summary>
		/// Spells a name written in camel case as words: "GetOrderedTest" gives "Get Ordered Test"
		/// </summary>
		public static string ParseStringwithSpaces(string text)
		{
			return System.Text.RegularExpressions.Regex.Replace(text, "(?<=[a-z])(?=[A-Z])", " ");
		}

		/// <summary>
		/// Gets the RecordStatusCode column value of an active flag
		/// </summary>
		public static char GetRecordStatusCodeCharFromBoolean(bool isActive)
		{
			return GetRecordStatusCodeCharFromEnum(isActive ? RecordStatusCode.Active : RecordStatusCode.Inactive);
		}

		/// <summary>
		/// Gets the RecordStatusCode column value of a record status
		/// </summary>
		public static char GetRecordStatusCodeCharFromEnum(RecordStatusCode recordStatusCode)
		{
			return (char)recordStatusCode;
		}

		/// <summary>
		/// Gets the record status of a RecordStatusCode column value
		/// </summary>
		public static RecordStatusCode GetRecordStatusCodeFromString(string recordStatusCode)
		{
			return (RecordStatusCode)recordStatusCode.Trim()[0];
		}

		/// <summary>
		/// Whether a RecordStatusCode column value is active
		/// </summary>
		public static bool GetIsActiveStatusByStatusCode(object recordStatusCode)
		{
			return StDbNullConvert.ToChar(recordStatusCode) == (char)RecordStatusCode.Active;
		}

		/// <summary>
		/// Gets the TaskStatusCode column value of a task status
		/// </summary>
		public static char GetTaskStatusCodeFromEnum(TaskStatus taskStatus)
		{
			switch (taskStatus)
			{
				case TaskStatus.Due:
					return 'D';
				case TaskStatus.Processing:
					return 'P';
				case TaskStatus.Ready:
					return 'R';
				default:
					return 'A';
			}
		}

		/// <summary>
		/// Gets the BPX-2 code of a blood product dispense status (HL7 table 0510): RS reserved for the patient, DS
		/// dispensed to the patient's location
		/// </summary>
		public static string GetHL7BPDispenseStatusStringFromEnum(HL7BPDispenseStatus dispenseStatus)
		{
			switch (dispenseStatus)
			{
				case HL7BPDispenseStatus.Updated:
					return "RS";
				case HL7BPDispenseStatus.Dispensed:
					return "DS";
				default:
					return string.Empty;
			}
		}
	}
}
