using renrelio.vbecs.DAL.HL7.OpenLibrary.Messages;

namespace renrelio.vbecs.DAL.HL7.OpenLibrary
{
	/// <summary>
	/// Makes the protocol message of an HL7 message's text
	/// </summary>
	public class HL7ProtocolMessageFactory
	{
		public HL7ProtocolMessage ParseCreateHL7ProtocolMessage(string message)
		{
			return new HL7ProtocolMessage(message);
		}
	}
}
