using System;
using System.Collections.Generic;
using System.Data;

namespace renrelio.vbecs.Common
{
	/// <summary>
	/// Date and time texts of VBECS
	/// </summary>
	public static class VBECSDateTime
	{
		/// <summary>
		/// The zones of the divisions' TimeZoneId (dbo.TimeZone)
		/// </summary>
		private static readonly Dictionary<string, string> TimeZones = new Dictionary<string, string>
		{
			{ "E", "America/New_York" },
			{ "C", "America/Chicago" },
			{ "M", "America/Denver" },
			{ "P", "America/Los_Angeles" },
			{ "A", "America/Anchorage" },
			{ "H", "America/Adak" }
		};

		/// <summary>
		/// Formats a date and time for messages; empty for DateTime.MinValue
		/// </summary>
		public static string FormatDateTimeString(DateTime dateTime)
		{
			return dateTime == DateTime.MinValue ? string.Empty : dateTime.ToString("MM/dd/yyyy HH:mm");
		}

		/// <summary>
		/// Formats a date and time of the division for HL7 (yyyyMMddHHmm) with the offset of the division's time zone,
		/// daylight saving time included when the division observes it; without an offset when the division has no zone
		/// </summary>
		public static string AddDivisionTimeZoneForHL7Messages(DateTime dateTime, string divisionCode)
		{
			var division = StoredProcedure.GetSingleDataRow("dbo.spGetVbecsDivisionByCode", StoredProcedure.MakeParameter("@divisioncode", divisionCode, SqlDbType.VarChar));
			var text = dateTime.ToString("yyyyMMddHHmm");
			if (division == null || division.IsNull("TimeZoneId"))
			{
				return text;
			}
			var zone = TimeZoneInfo.FindSystemTimeZoneById(TimeZones[division["TimeZoneId"].ToString()]);
			var offset = StDbNullConvert.ToInt32(division["DaylightSavingsTypeId"]) == 2 ? zone.GetUtcOffset(dateTime) : zone.BaseUtcOffset;
			return text + (offset < TimeSpan.Zero ? "-" : "+") + offset.ToString("hhmm");
		}
	}
}
