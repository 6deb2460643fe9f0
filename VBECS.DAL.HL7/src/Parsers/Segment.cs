using System;
using renrelio.vbecs.DAL.HL7.OpenLibrary;

namespace renrelio.vbecs.DAL.HL7.Parsers
{
	/// <summary>
	/// The fields of one segment of a message, read with the message's delimiters
	/// </summary>
	internal class Segment
	{
		private readonly string[] _fields;
		private readonly char[] _delimiters;

		/// <summary>
		/// The first segment of the type, or an empty one when the message has none
		/// </summary>
		internal Segment(string message, SegmentTypeNames segmentType)
			: this(HL7Utility.ParseGetOptionalMessageSegment(message, segmentType) ?? string.Empty, HL7Utility.ParseGetMessageDelimiters(message))
		{
		}

		internal Segment(string segment, char[] delimiters)
		{
			_delimiters = delimiters;
			// delimiters[0] is the field separator. In MSH the separator itself is MSH-1, so the
			// indexes are one lower than the field numbers.
			_fields = segment.Split(delimiters[0]);
		}

		/// <summary>
		/// A component of a field (0 the first) as text, null when it is empty or absent. In MSH, field 2 is MSH-3.
		/// </summary>
		internal string Value(int field, int component = 0)
		{
			// A field or component past the end gives null, not an exception.
			var components = (field < _fields.Length ? _fields[field] : string.Empty).Split(_delimiters[1]);
			return HL7Utility.ConvertString(component < components.Length ? components[component] : null);
		}

		/// <summary>
		/// A date of the field (yyyyMMdd with an optional time), or DBNull
		/// </summary>
		internal object DateValue(int field)
		{
			var value = Value(field);
			if (value == null || value.Length < 8)
			{
				return DBNull.Value;
			}
			// Everything from the first '-' or '+' (the time zone) is dropped. Anything past 14
			// characters is cut off, so "yyyyMMddHHmmss.ffff" keeps its first 14 characters.
			var digits = value.Split('-', '+')[0];
			// Only 8, 10, 12 or 14 digits parse. A length such as 9 or 13, or any non-digit,
			// throws FormatException.
			return DateTime.ParseExact(digits.Substring(0, Math.Min(digits.Length, 14)), new[] { "yyyyMMdd", "yyyyMMddHH", "yyyyMMddHHmm", "yyyyMMddHHmmss" },
				System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
		}
	}
}
