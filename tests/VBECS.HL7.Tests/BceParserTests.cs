/*
 * Checks that a BRP^O30 acknowledgment sent through the listener updates the logged BPS^O29 it
 * answers. The test first inserts a row for the outbound message, then sends the acknowledgment
 * naming that row's control id, and finally reads back three things: the listener's reply, the
 * answered row and the logged acknowledgment.
 */
using Xunit;

namespace VBECS.Tests
{
	/// <summary>
	/// BCE COTS's application acknowledgments (BRP^O30) of the dispense status messages VBECS sent it, through the listener
	/// </summary>
	[Collection("Listener")]
	public class BceParserTests
	{
		[Theory]
		[InlineData("AA", "C")]
		[InlineData("AE", "E")]
		public void AnAcknowledgmentMarksTheMessageItAnswers(string bceCode, string status)
		{
			var controlId = "BPS" + CprsParserTests.NewId();
			Database.Scalar("INSERT INTO dbo.HL7MessageLog (MessageControlId, InterfaceId, MessageStream, MessageStatusCode) "
				+ "SELECT @p0, InterfaceId, 'MSH|^~\\&|VBECS|589|BCE|589|||BPS^O29|' || @p0 || '|P|2.4', 'C' FROM dbo.HL7Interface WHERE InterfaceName = 'BCE_COTS'", controlId);

			var ack = Listener.Send("MSH|^~\\&|BCE|589|VBECS|589|20261210120000||BRP^O30|R" + controlId + "|P|2.4\r"
				+ "MSA|" + bceCode + "|" + controlId + "\rPID|||1^^^^PI||DOE^JOHN\r");

			// With bceCode "AE" and controlId "BPS123456", the answered row must read "E
			// RBPS123456". Its status follows MSA-1, and its ack id is the acknowledgment's own
			// MSH-10.
			Assert.Equal("MSA|AA|R" + controlId, ack[1]);
			Assert.Equal(status + " R" + controlId, Database.Scalar("SELECT MessageStatusCode || ' ' || AckMessageControlId FROM dbo.HL7MessageLog WHERE MessageControlId = @p0", controlId));
			Assert.Equal("C", Database.Scalar("SELECT MessageStatusCode::text FROM dbo.HL7MessageLog WHERE MessageControlId = @p0", "R" + controlId));
		}
	}
}
