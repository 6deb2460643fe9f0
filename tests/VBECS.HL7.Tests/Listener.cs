using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using Spring.Context.Support;
using VBECS.Services.Common.AppServices;
using VBECS.Shared.Contracts;
using VBECS.Shared.DependencyInjection;
using Xunit;
using SharedGlobalContext = VBECS.Shared.AppServices.GlobalContext;

namespace VBECS.Tests
{
	/// <summary>
	/// The HL7 Listener as the service host starts it from its deployment's Spring XML, on the end point of its settings
	/// </summary>
	public class Listener : IDisposable
	{
		public Listener()
		{
			DiContext.AppContext = new XmlApplicationContext("file://HL7Listener/Spring.xml");
			GlobalContext.Instance().Server.Start();
		}

		public void Dispose()
		{
			GlobalContext.Instance().Server.Stop();
		}

		/// <summary>
		/// Sends the message (segments ending with a carriage return) with MLLP framing and returns the segments of the answer
		/// </summary>
		public static string[] Send(string message)
		{
			// The listener's end point is read from the settings on each call, so a changed
			// setting takes effect on the next send.
			var endPoint = SharedGlobalContext.Instance().AppSettingsReader.GetValue<IVbecsEndPoint>("VBECS_EndPoint");
			// A read blocks for at most 30 s before it throws.
			using (var client = new TcpClient(endPoint.Address, endPoint.PortNumber) { ReceiveTimeout = 30000 })
			{
				var stream = client.GetStream();
				var frame = Encoding.ASCII.GetBytes("\x0b" + message + "\x1c\r");
				stream.Write(frame, 0, frame.Length);
				var answer = new List<byte>();
				// Reads until the last two bytes are 0x1c 0x0d, the end of an MLLP frame.
				while (answer.Count < 2 || answer[answer.Count - 2] != 0x1c || answer[answer.Count - 1] != 0x0d)
				{
					var next = stream.ReadByte();
					Assert.True(next >= 0, "The listener closed the connection without an answer");
					answer.Add((byte)next);
				}
				// Drops the leading 0x0b and the trailing 0x1c 0x0d, three bytes in all. Trimming
				// the final \r keeps an empty segment out of the result.
				return Encoding.ASCII.GetString(answer.ToArray(), 1, answer.Count - 3).TrimEnd('\r').Split('\r');
			}
		}
	}

	/// <summary>
	/// One Listener serves every class in this collection and is disposed after them. xUnit runs
	/// those classes one at a time, so they share the log and end points without overlapping.
	/// </summary>
	[CollectionDefinition("Listener")]
	public class ListenerCollection : ICollectionFixture<Listener>
	{
	}
}
