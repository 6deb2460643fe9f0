using System;

namespace renrelio.vbecs.Common
{
	/// <summary>
	/// Date and time texts of VBECS
	/// </summary>
	public static class VBECSDateTime
	{
		/// <summary>
		/// Formats a date and time for messages; empty for DateTime.MinValue
		/// </summary>
		public static string FormatDateTimeString(DateTime dateTime)
		{
			return dateTime == DateTime.MinValue ? string.Empty : dateTime.ToString("MM/dd/yyyy HH:mm");
		}
	}
}
