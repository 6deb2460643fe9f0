using renrelio.vbecs.Common;
using renrelio.vbecs.DAL.HL7.OpenLibrary;
using renrelio.vbecs.DAL.HL7.OpenLibrary.Messages;
using renrelio.vbecs.DAL.HL7AL;

namespace renrelio.vbecs.DAL.HL7.Parsers
{
	/// <summary>
	/// What BCE COTS sends: the application acknowledgments (BRP^O30) of the dispense status messages (BPS^O29) VBECS
	/// sends it with MSH-16 AL. The acknowledgment is logged, and the BPS it names (MSA-2) is marked complete when
	/// BCE accepted it (MSA-1 AA), in error when it did not, with the acknowledgment's control ID.
	/// </summary>
	public static class BceHL7Parser
	{
		public static HL7ProtocolMessage ParseHL7Message(HL7Interface hl7Interface, string message)
		{
			var msa = new Segment(message, SegmentTypeNames.MSA);
			if (msa.Value(2) == null)
			{
				return HL7AckMessage.BuildAckMessage(message, AckCodes.AE, "The message acknowledges no message (MSA-2)");
			}
			var acknowledgment = new HL7ProtocolMessageFactory().ParseCreateHL7ProtocolMessage(message);
			HL7MessageLog.InsertMessageLog(HL7MessageLog.GetMessageDataForMessageLogInsert(message, MessageStatus.COMPLETE, hl7Interface, UpdateFunction.DALHL7BRIDGE));
			HL7MessageLog.InsertAckMessageControlId(msa.Value(2), acknowledgment.GetMessageControlID(),
				msa.Value(1) == AckCodes.AA.ToString() ? MessageStatus.COMPLETE : MessageStatus.ERROR, hl7Interface.InterfaceName, UpdateFunction.DALHL7BRIDGE);
			return HL7AckMessage.BuildAckMessage(message, AckCodes.AA, string.Empty);
		}
	}
}
