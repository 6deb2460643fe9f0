/*
 * Exercises the outbound side: pending rows of the message log go to the end point of the 'CPRS'
 * interface. PointCprsAt redirects that end point to a loopback Peer, which reads one MLLP frame
 * and may answer it. Dispatch runs either through the server built from the deployment's Spring
 * XML or through single GetAndSendHL7Message passes. Each test starts from an emptied log, and
 * Dispose restores the end point's port.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using renrelio.vbecs.Common;
using renrelio.vbecs.DAL.HL7.OpenLibrary;
using renrelio.vbecs.DAL.HL7.OpenLibrary.Messages;
using renrelio.vbecs.DAL.HL7AL;
using renrelio.VBECS.Communication.Clients;
using renrelio.VBECS.Communication.Protocols;
using Spring.Context.Support;
using Xunit;

namespace VBECS.Tests
{
	/// <summary>
	/// The HL7 Dispatcher: the pending messages of the message log sent to their interface's end point (CPRS's here)
	/// </summary>
	[Collection("Listener")]
	public class HL7DispatcherTests : IDisposable
	{
		/// <summary>
		/// Alert mails are expected as files here; the retry-limit test looks for the one file
		/// whose text holds its control id.
		/// </summary>
		private const string MailDirectory = "/var/spool/vbecs/mail";

		/// <summary>
		/// Read as each test's instance is built, before the constructor body, so Dispose can
		/// restore the port that the tests move.
		/// </summary>
		private readonly int _cprsPort = CprsPort();

		public HL7DispatcherTests()
		{
			// Empties the whole log so that a dispatch pass finds only the rows the test adds.
			Database.Scalar("DELETE FROM dbo.HL7MessageLog");
		}

		public void Dispose()
		{
			PointCprsAt(_cprsPort);
		}

		internal static int CprsPort()
		{
			return (int)Database.Scalar("SELECT EndPointPort FROM dbo.VbecsEndPoint WHERE VbecsEndPointId = (SELECT EndPointId FROM dbo.HL7Interface WHERE InterfaceName = 'CPRS')");
		}

		[Fact]
		public void TheDeploymentsServerSendsAPendingMessageAndMarksItCompleteWithItsAck()
		{
			var peer = new Peer(true);
			var controlId = AddPendingMessage(0);

			var server = (IServer)new XmlApplicationContext("file://HL7Dispatcher/Spring.xml").GetObject("Server");
			server.Start();
			try
			{
				var watch = Stopwatch.StartNew();
				// Polls every 200 ms for at most 20 seconds; the asserts below then report any
				// message that never completed.
				while (Status(controlId) != "C" && watch.Elapsed < TimeSpan.FromSeconds(20))
				{
					Thread.Sleep(200);
				}
			}
			finally
			{
				server.Stop();
			}

			Assert.Contains("|" + controlId + "|", peer.Received.Result);
			Assert.Equal("C", Status(controlId));
			// The Peer answers with control id "ACK" plus the sent id. The sent row must record
			// that id, and the acknowledgment itself is logged as complete.
			Assert.Equal("ACK" + controlId, Database.Scalar("SELECT AckMessageControlId FROM dbo.HL7MessageLog WHERE MessageControlId = @p0", controlId));
			Assert.Equal("C", Status("ACK" + controlId));
		}

		[Fact]
		public void APeerThatIsDownOrGivesNoAckLeavesTheMessagePendingWithOneMoreTransmit()
		{
			var controlId = AddPendingMessage(0);
			Peer.Down();

			// Runs one dispatcher pass. A failed send keeps status "P", adds one to TransmitCount
			// and stores error text.
			new VbecsHL7ClientMonitor.HL7ClientMonitor().GetAndSendHL7Message(null);
			Assert.Equal("P", Status(controlId));
			Assert.Equal(1, Database.Scalar("SELECT TransmitCount FROM dbo.HL7MessageLog WHERE MessageControlId = @p0", controlId));
			Assert.NotNull(Database.Scalar("SELECT MessageErrorText FROM dbo.HL7MessageLog WHERE MessageControlId = @p0", controlId));

			// This Peer reads the frame but writes nothing back, so the delivered message still
			// counts as a failed transmit.
			var silentPeer = new Peer(false);
			PointCprsAt(silentPeer.Port);
			new VbecsHL7ClientMonitor.HL7ClientMonitor().GetAndSendHL7Message(null);
			Assert.Contains(controlId, silentPeer.Received.Result);
			Assert.Equal("P", Status(controlId));
			Assert.Equal(2, Database.Scalar("SELECT TransmitCount FROM dbo.HL7MessageLog WHERE MessageControlId = @p0", controlId));
		}

		[Fact]
		public void AMessageAtTheRetryLimitIsMarkedInErrorForGoodWithOneAlert()
		{
			// The retry limit is stored as text in the global config and parsed here. The message
			// starts with TransmitCount already at that limit.
			var limit = int.Parse((string)Database.Scalar("SELECT ParameterValue FROM dbo.VbecsGlobalConfig WHERE ApplicationName = 'Hl7Service' AND ParameterName = 'VBECS_ReTransmitAttempts'"));
			var controlId = AddPendingMessage(limit);
			Peer.Down();

			// After two passes, the status must be "E", TransmitCount must stay at the limit, and
			// exactly one mail file may name the control id.
			new VbecsHL7ClientMonitor.HL7ClientMonitor().GetAndSendHL7Message(null);
			new VbecsHL7ClientMonitor.HL7ClientMonitor().GetAndSendHL7Message(null);

			Assert.Equal("E", Status(controlId));
			Assert.Equal(limit, Database.Scalar("SELECT TransmitCount FROM dbo.HL7MessageLog WHERE MessageControlId = @p0", controlId));
			Assert.Single(Directory.GetFiles(MailDirectory), file => File.ReadAllText(file).Contains(controlId));
		}

		[Fact]
		public void AnEmptyMessageIsMarkedInErrorAndTheMessageAfterItIsSent()
		{
			// A row with an empty message text is queued first. After two passes it must be in
			// error, while the normal message still reaches the Peer.
			Database.Scalar("INSERT INTO dbo.HL7MessageLog (MessageControlId, InterfaceId, MessageStream, MessageStatusCode) "
				+ "SELECT 'EMPTY', InterfaceId, '', 'P' FROM dbo.HL7Interface WHERE InterfaceName = 'CPRS'");
			var controlId = AddPendingMessage(0);
			var peer = new Peer(true);

			new VbecsHL7ClientMonitor.HL7ClientMonitor().GetAndSendHL7Message(null);
			new VbecsHL7ClientMonitor.HL7ClientMonitor().GetAndSendHL7Message(null);

			Assert.Equal("E", Status("EMPTY"));
			Assert.Equal("C", Status(controlId));
			Assert.Contains("|" + controlId + "|", peer.Received.Result);
		}

		[Fact]
		public void AnErrorTheDispatcherCannotHandleStopsItAndIsReportedToItsHost()
		{
			// Queues a pending row without an MSH segment while nothing listens. The server must
			// then raise FatalErrorOccured with an HL7Exception within 20 seconds.
			Database.Scalar("INSERT INTO dbo.HL7MessageLog (MessageControlId, InterfaceId, MessageStream, MessageStatusCode) "
				+ "SELECT 'NOHEADER', InterfaceId, @p0, 'P' FROM dbo.HL7Interface WHERE InterfaceName = 'CPRS'", "PID|||12345\r");
			Peer.Down();

			var server = (IServer)new XmlApplicationContext("file://HL7Dispatcher/Spring.xml").GetObject("Server");
			var fatalError = new TaskCompletionSource<Exception>();
			server.FatalErrorOccured += (sender, e) => fatalError.TrySetResult(e.Exception);
			server.Start();
			try
			{
				Assert.True(fatalError.Task.Wait(TimeSpan.FromSeconds(20)));
				Assert.IsType<HL7Exception>(fatalError.Task.Result);
			}
			finally
			{
				server.Stop();
			}
		}

		[Fact]
		public void OrderNumbersFollowOneAnotherAndAMessageTextGivesItsControlId()
		{
			var first = VbecsHL7Bridge.GetNextVbecsOrderNumber();

			Assert.Equal(first + 1, VbecsHL7Bridge.GetNextVbecsOrderNumber());
			// The control id is index 9 of the fields split on '|', which is MSH-10, so it is
			// "X42" here.
			Assert.Equal("X42", VbecsHL7Bridge.BuildHL7ProtocolMessage(Message("X42")).GetMessageControlID());
		}

		[Fact]
		public void AnAckAnswersTheMessageFromItsReceiverWithTheCodeAndTheError()
		{
			// The acknowledgment swaps sender and receiver, so its MSH starts with the original
			// receiver. Its own MSH-10 is only checked to sit between ACK and "P|2.4", and the MSA
			// carries the code, the answered id and the error text.
			var ack = HL7AckMessage.BuildAckMessage(Message("X42"), AckCodes.AE, "Unknown patient").GetMessage().Split('\r');

			Assert.StartsWith("MSH|^~\\&|OERR|589|VBECS|589|", ack[0]);
			Assert.EndsWith("||ACK|" + ack[0].Split('|')[9] + "|P|2.4", ack[0]);
			Assert.Equal("MSA|AE|X42|Unknown patient", ack[1]);
		}

		[Fact]
		public void MllpFramesAreCutFromSplitAndJoinedReads()
		{
			var protocol = new MessagesProtocolMllp();
			// Trace: the second read ends "MSH|abc" without its carriage return, which the third
			// read supplies. The third read also holds all of "MSH|d" and opens "MSH|e", which the
			// fourth read closes, giving three messages in all.
			var reads = new[] { "\x0bMSH|a", "bc\x1c", "\r\x0bMSH|d\x1c\r\x0bMSH|e", "\x1c\r" };

			// Each buffer carries "junk" after the read length, so only the given byte count may
			// be parsed.
			var messages = reads.SelectMany(read => protocol.ReadMessages(Encoding.ASCII.GetBytes(read + "junk"), read.Length))
				.Select(message => Encoding.ASCII.GetString(message.GetBytes())).ToList();

			Assert.Equal(new List<string> { "MSH|abc", "MSH|d", "MSH|e" }, messages);
			Assert.Equal("\x0bMSH|f\x1c\r", Encoding.ASCII.GetString(protocol.GetFrame(new renrelio.VBECS.Communication.Common.TextMessage("MSH|f"))));
		}

		[Fact]
		public void AMessagerConnectedAgainAfterItsConnectionDroppedGetsItsReplies()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			// The server closes its first connection at once, which the test awaits as
			// Disconnected. On the second connection it reads up to the request's carriage return
			// and then writes one reply frame.
			Task.Run(() =>
			{
				listener.AcceptTcpClient().Close();
				using (var client = listener.AcceptTcpClient())
				{
					var stream = client.GetStream();
					while (stream.ReadByte() != '\r')
					{
					}
					var reply = Encoding.ASCII.GetBytes("\x0bMSH|reply\x1c\r");
					stream.Write(reply, 0, reply.Length);
				}
			});
			var messager = new SequentialMessager<MockPinger>(ClientFactory.CreateClient<MockPinger>(listener.LocalEndpoint, new MessagesProtocolMllp()), 5000);
			var dropped = new ManualResetEventSlim();
			messager.Disconnected += (sender, e) => dropped.Set();

			messager.Connect();
			Assert.True(dropped.Wait(5000));
			messager.Connect();

			Assert.Equal("MSH|reply", Encoding.ASCII.GetString(messager.SendReceive(new renrelio.VBECS.Communication.Common.TextMessage("MSH|request")).GetBytes()));
			messager.Dispose();
			listener.Stop();
		}

		private static string Message(string controlId)
		{
			return "MSH|^~\\&|VBECS|589|OERR|589|20261210120000||OMG^O19|" + controlId + "|P|2.4\rPID|||12345\r";
		}

		/// <summary>
		/// Queues a pending 'CPRS' message with the given TransmitCount. Its control id is "T"
		/// followed by the first 12 hex digits of a new Guid, 13 characters in all.
		/// </summary>
		private static string AddPendingMessage(int transmitCount)
		{
			var controlId = "T" + Guid.NewGuid().ToString("N").Substring(0, 12);
			Database.Scalar("INSERT INTO dbo.HL7MessageLog (MessageControlId, InterfaceId, MessageStream, MessageStatusCode, TransmitCount) "
				+ "SELECT @p0, InterfaceId, @p1, 'P', @p2 FROM dbo.HL7Interface WHERE InterfaceName = 'CPRS'", controlId, Message(controlId), transmitCount);
			return controlId;
		}

		private static string Status(string controlId)
		{
			return (string)Database.Scalar("SELECT MessageStatusCode::text FROM dbo.HL7MessageLog WHERE MessageControlId = @p0", controlId);
		}

		/// <summary>
		/// Rewrites the end point row that the 'CPRS' interface references, giving it the loopback
		/// address and the given port.
		/// </summary>
		internal static void PointCprsAt(int port)
		{
			Database.Scalar("UPDATE dbo.VbecsEndPoint SET EndPointAddress = '127.0.0.1', EndPointPort = @p0 "
				+ "WHERE VbecsEndPointId = (SELECT EndPointId FROM dbo.HL7Interface WHERE InterfaceName = 'CPRS')", port);
		}

		/// <summary>
		/// An interface on 127.0.0.1 that CPRS's end point names: it takes one MLLP message and answers it with an ACK,
		/// or closes without one; or, Down, a port where nothing listens
		/// </summary>
		internal class Peer
		{
			/// <summary>
			/// Points the end point at a free port before returning. The task accepts one client
			/// and stops listening, so later connections are refused. It then reads up to the bytes
			/// 0x1C and carriage return, and answers only when acknowledges is true.
			/// </summary>
			public Peer(bool acknowledges)
			{
				var listener = new TcpListener(IPAddress.Loopback, 0);
				listener.Start();
				Port = ((IPEndPoint)listener.LocalEndpoint).Port;
				PointCprsAt(Port);
				Received = Task.Run(() =>
				{
					using (var client = listener.AcceptTcpClient())
					{
						listener.Stop();
						var stream = client.GetStream();
						var message = new StringBuilder();
						while (!message.ToString().EndsWith("\x1c\r"))
						{
							message.Append((char)stream.ReadByte());
						}
						var controlId = message.ToString().Split('|')[9];
						var ack = Encoding.ASCII.GetBytes("\x0bMSH|^~\\&|OERR|589|VBECS|589|20261210120001||ACK|ACK" + controlId + "|P|2.4\rMSA|AA|" + controlId + "\r\x1c\r");
						if (acknowledges)
						{
							stream.Write(ack, 0, ack.Length);
						}
						return message.ToString();
					}
				});
			}

			/// <summary>
			/// Binds a free port and releases it at once, so the end point names a port where
			/// nothing listens.
			/// </summary>
			public static void Down()
			{
				var listener = new TcpListener(IPAddress.Loopback, 0);
				listener.Start();
				PointCprsAt(((IPEndPoint)listener.LocalEndpoint).Port);
				listener.Stop();
			}

			public int Port { get; }

			public Task<string> Received { get; }
		}
	}
}
