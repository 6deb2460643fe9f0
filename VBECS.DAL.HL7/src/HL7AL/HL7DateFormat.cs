using System;

namespace renrelio.vbecs.DAL.HL7AL
{
	/// <summary>
	/// Dates in HL7 messages
	/// </summary>
	public static class HL7DateFormat
	{
		/// <summary>
		/// The HL7 time stamp of the date: yyyyMMdd, with HHmmss when it has a time of day
		/// </summary>
		public static string ConvertDateTimeToHL7(DateTime dateTime)
		{
			return dateTime.ToString(dateTime.TimeOfDay == TimeSpan.Zero ? "yyyyMMdd" : "yyyyMMddHHmmss");
		}
	}
}
