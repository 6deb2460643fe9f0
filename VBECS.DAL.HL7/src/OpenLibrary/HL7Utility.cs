using System;

namespace renrelio.vbecs.DAL.HL7.OpenLibrary
{
	/// <summary>
	/// Reads the segments and fields of HL7 messages; segments end with a carriage return
	/// </summary>
	public static class HL7Utility
	{
		/// <summary>
		/// Returns the first segment of the given type; throws HL7Exception when the message has none
		/// </summary>
		public static string ParseGetRequiredMessageSegment(string message, SegmentTypeNames segmentType)
		{
			foreach (var segment in message.Split('\r'))
			{
				if (segment.TrimStart('\n').StartsWith(segmentType.ToString(), StringComparison.Ordinal))
				{
					return segment.TrimStart('\n');
				}
			}
			throw new HL7Exception("The HL7 message has no " + segmentType + " segment");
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
		MSH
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
