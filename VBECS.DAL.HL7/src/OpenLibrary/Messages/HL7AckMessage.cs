using System;

namespace renrelio.vbecs.DAL.HL7.OpenLibrary.Messages
{
	/// <summary>
	/// The acknowledgment of an HL7 message
	/// </summary>
	public class HL7AckMessage : HL7ProtocolMessage
	{
		private HL7AckMessage(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Builds the ACK of an inbound message: its sender becomes the receiver, MSA-2 names its control ID,
		/// MSA-3 carries the error text, if any
		/// </summary>
		public static HL7ProtocolMessage BuildAckMessage(string inboundMessage, AckCodes ackCode, string errorText)
		{
			var msh = HL7Utility.ParseGetRequiredMessageSegment(inboundMessage, SegmentTypeNames.MSH);
			var delimiter = msh.Substring(3, 1);
			Func<int, string> field = index => HL7Utility.ParseGetSegmentData(msh, delimiter, index);
			var now = DateTime.Now;
			var ackMsh = string.Join(delimiter, "MSH", field(1), field(4), field(5), field(2), field(3), now.ToString("yyyyMMddHHmmss"), string.Empty,
				"ACK", "VBECS" + now.ToString("yyMMddHHmmssfff"), field(10), field(11));
			var msa = string.Join(delimiter, "MSA", ackCode.ToString(), field(9));
			if (!string.IsNullOrEmpty(errorText))
			{
				msa += delimiter + errorText;
			}
			return new HL7AckMessage(ackMsh + "\r" + msa + "\r");
		}
	}
}
