using System;
using System.Linq;
using renrelio.vbecs.Common;

namespace renrelio.vbecs.DAL.HL7.OpenLibrary
{
	/// <summary>
	/// Reads the segments and fields of HL7 messages; segments end with a carriage return
	/// </summary>
	public static class HL7Utility
	{
		/// <summary>
		/// Returns the delimiters of the message, from its MSH: field separator, then the encoding characters
		/// (component, repetition, escape, subcomponent)
		/// </summary>
		public static char[] ParseGetMessageDelimiters(string message)
		{
			return message.ToCharArray(3, 5);
		}

		/// <summary>
		/// Returns the first segment of the given type; throws HL7Exception when the message has none
		/// </summary>
		public static string ParseGetRequiredMessageSegment(string message, SegmentTypeNames segmentType)
		{
			var segment = ParseGetOptionalMessageSegment(message, segmentType);
			if (segment == null)
			{
				throw new HL7Exception("The HL7 message has no " + segmentType + " segment");
			}
			return segment;
		}

		/// <summary>
		/// Returns the segments of the given type, in their order; none when the message has none
		/// </summary>
		public static string[] ParseGetMessageSegments(string message, SegmentTypeNames segmentType)
		{
			return message.Split('\r').Select(segment => segment.TrimStart('\n'))
				.Where(segment => segment.StartsWith(segmentType.ToString(), StringComparison.Ordinal)).ToArray();
		}

		/// <summary>
		/// Returns the segment of the given type, or null when the message has none
		/// </summary>
		public static string ParseGetOptionalMessageSegment(string message, SegmentTypeNames segmentType)
		{
			return ParseGetMessageSegments(message, segmentType).FirstOrDefault();
		}

		/// <summary>
		/// Returns a field of a segment, 0 being the segment's name (in MSH, 2 is MSH-3); empty when the segment is shorter
		/// </summary>
		public static string ParseGetSegmentData(string segment, string delimiter, int fieldIndex)
		{
			var fields = segment.Split(new[] { delimiter }, StringSplitOptions.None);
			return fieldIndex < fields.Length ? fields[fieldIndex] : string.Empty;
		}

		/// <summary>
		/// Returns the VistA patient id (DFN) of a PID segment: the PID-3 identifier of type PI, else the first
		/// </summary>
		public static string ParseGetVistAPatientId(string pidSegment, char[] delimiters)
		{
			var identifiers = ParseGetSegmentData(pidSegment, delimiters[0].ToString(), 3).Split(delimiters[2]);
			var patientIdentifier = identifiers.FirstOrDefault(identifier => ParseGetSegmentData(identifier, delimiters[1].ToString(), 4) == "PI")
				?? identifiers[0];
			return ConvertString(ParseGetSegmentData(patientIdentifier, delimiters[1].ToString(), 0));
		}

		/// <summary>
		/// Converts an HL7 value to text: an empty value or the HL7 null ("") gives null; the escape
		/// sequences of the default delimiters give their characters
		/// </summary>
		public static string ConvertString(string value)
		{
			if (string.IsNullOrEmpty(value) || value == "\"\"")
			{
				return null;
			}
			return value.Replace("\\F\\", "|").Replace("\\S\\", "^").Replace("\\R\\", "~").Replace("\\T\\", "&").Replace("\\E\\", "\\").Trim();
		}

		/// <summary>
		/// Returns the observation result status of an OBX-11 code: F final, P preliminary, C corrected
		/// </summary>
		public static ObservationResultStatus GetObservationResultStatusEnumFromChar(char resultStatus)
		{
			switch (resultStatus)
			{
				case 'F':
					return ObservationResultStatus.Final;
				case 'P':
					return ObservationResultStatus.Preliminary;
				case 'C':
					return ObservationResultStatus.Corrected;
				default:
					return ObservationResultStatus.Unknown;
			}
		}

		/// <summary>
		/// Returns the message of the innermost exception
		/// </summary>
		public static string GetInnerExceptionFromException(Exception exception)
		{
			while (exception.InnerException != null)
			{
				exception = exception.InnerException;
			}
			return exception.Message;
		}
	}

	/// <summary>
	/// The HL7 segment types VBECS reads
	/// </summary>
	public enum SegmentTypeNames
	{
		MSH,
		PID,
		PV1,
		ORC,
		OBR,
		OBX,
		DG1,
		MRG,
		NTE,
		MSA
	}

	/// <summary>
	/// HL7 acknowledgment codes (MSA-1): application accept and application error
	/// </summary>
	public enum AckCodes
	{
		AA,
		AE
	}
}
