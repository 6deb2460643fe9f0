using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using renrelio.vbecs.DAL.HL7.OpenLibrary.Messages;
using renrelio.vbecs.DAL.HL7AL;
using renrelio.VBECS.Communication.Clients;
using renrelio.VBECS.Communication.Common;
using renrelio.VBECS.Communication.Protocols;
using VBECS.Services.Common;

namespace renrelio.vbecs.DAL.HL7.OpenLibrary
{
	/// <summary>
	/// Sends an HL7 message to an interface's end point over TCP with MLLP framing and returns its
	/// acknowledgment. One logon serves one message.
	/// </summary>
	public class HL7Broker
	{
		private SequentialMessager<MockPinger> _messager;

		protected HL7Broker()
		{
		}

		/// <summary>
		/// Connects to the interface's end point; throws HL7NetworkErrorException when it cannot be reached
		/// </summary>
		public bool Logon(HL7Interface hl7Interface)
		{
			try
			{
				var address = Dns.GetHostAddresses(hl7Interface.InterfaceEndPointAddress)[0];
				_messager = new SequentialMessager<MockPinger>(
					ClientFactory.CreateClient<MockPinger>(new IPEndPoint(address, hl7Interface.InterfacePortNumber), new MessagesProtocolMllp()),
					Hl7ServerParameterNames.VBECS_AckTimeout * 1000);
				_messager.Connect();
				return true;
			}
			catch (SocketException exception)
			{
				throw new HL7NetworkErrorException(exception.Message);
			}
		}

		/// <summary>
		/// Sends the message, waits for the acknowledgment (VBECS_AckTimeout seconds) and disconnects
		/// </summary>
		public HL7ProtocolMessage ExecuteHL7Send(HL7ProtocolMessage message)
		{
			try
			{
				var ack = (RawDataMessage)_messager.SendReceive(new RawDataMessage(message.ToByteArrayWithoutControlCharacters()));
				return new HL7ProtocolMessageFactory().ParseCreateHL7ProtocolMessage(new TextMessage(ack.Data).Text);
			}
			catch (Exception exception) when (exception is SocketException || exception is IOException || exception is TimeoutException)
			{
				throw new HL7NetworkErrorException(exception.Message);
			}
			finally
			{
				_messager.Dispose();
			}
		}
	}
}
