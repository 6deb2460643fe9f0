using System;
using renrelio.vbecs.DAL.HL7.OpenLibrary.Messages;

namespace renrelio.vbecs.DAL.HL7.OpenLibrary
{
	/// <summary>
	/// A message that could not be processed, with the acknowledgment to send back for it
	/// </summary>
	public class Hl7AckException : Exception
	{
		public Hl7AckException(HL7ProtocolMessage ack, Exception innerException)
			: base(innerException.Message, innerException)
		{
			Ack = ack;
		}

		public HL7ProtocolMessage Ack { get; }
	}
}
