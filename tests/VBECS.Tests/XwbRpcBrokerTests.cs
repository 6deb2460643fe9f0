/*
 * Drives XwbRpcBroker against the test server's broker listener and a bare TCP listener and checks
 * how Connect fails. The Connect helper asserts that each attempt leaves the broker unconnected
 * with no application handle. It returns the exception the broker passed to its error callback.
 * The last test feeds byte strings straight to the reply factory.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using renrelio.VBECS.Communication.Common;
using renrelio.VBECS.XWBRPCBroker;
using VBECS.Common2.Dto.VbecsEndPoint;
using VBECS.Shared.Contracts;
using VBECS.Stubs.VistA;
using Xunit;

namespace VBECS.Tests
{
	/// <summary>
	/// Single sign-on to VistA's RPC broker listener (the VistA stand-in's) as the VistALink Connect module starts it: the
	/// exchange runs up to the user's certificate, which needs the Windows certificate picker and the token service
	/// </summary>
	[Collection("VistA")]
	public class XwbRpcBrokerTests
	{
		private static Exception Connect(int port)
		{
			Exception reported = null;
			using (var broker = new XwbRpcBroker())
			{
				// Connect returns false and passes the failure to the callback, which stores it
				// for the caller.
				Assert.False(broker.Connect(new VbecsEndPointDto(port, "127.0.0.1", VbecsEndPointAddressTypeEnum.IpAddress), exception => reported = exception));
				Assert.False(broker.IsConnected);
				Assert.Null(broker.AppHandle);
			}
			return reported;
		}

		[Fact]
		public void TheBrokerConnectsAndSetsUpTheSignOnThenStopsAtTheUsersCertificate()
		{
			var log = new StringWriter();
			using (var vista = new VistAServer("VistA.xml") { Log = log })
			{
				vista.StartBroker(0);

				Assert.Matches("^(Store My doesn't exists|No user certificates are available)", Connect(vista.BrokerPort).Message);
			}
			// The broker lines of the server log show that the exchange reached TCPConnect and XUS
			// SIGNON SETUP and went no further.
			Assert.Equal(new[] { "TCPConnect", "XUS SIGNON SETUP" }, log.ToString().Split('\n').Where(line => line.Contains("broker")).Select(line => line.Trim().Split(new[] { "broker " }, StringSplitOptions.None)[1].Replace("RPC ", "")));
		}

		[Fact]
		public void ABrokerThatRefusesTheSignOnOrClosesIsReported()
		{
			var file = Path.GetTempFileName();
			// A copy of the data file with brokerSignOn set to false, so the sign-on is answered
			// with "not authenticated".
			File.WriteAllText(file, File.ReadAllText("VistA.xml").Replace("<VistA ", "<VistA brokerSignOn=\"false\" "));
			using (var vista = new VistAServer(file))
			{
				vista.StartBroker(0);
				Assert.Equal("not authenticated", Connect(vista.BrokerPort).Message);
			}
			File.Delete(file);

			var closing = new TcpListener(IPAddress.Loopback, 0);
			closing.Start();
			// Accepts one client and closes it at once, so the broker sees the connection drop;
			// the test only checks that some exception is reported.
			closing.AcceptTcpClientAsync().ContinueWith(accepted => accepted.Result.Close());
			var reported = Connect(((IPEndPoint)closing.LocalEndpoint).Port);
			closing.Stop();
			Assert.NotNull(reported);
		}

		[Fact]
		public void TheReplyFactoryRefusesSegmentsNotAuthenticatedAndShortReplies()
		{
			var factory = new XwbBrokerMessageFactory();
			Func<string, IMessage> reply = text => factory.CreateMessage(Encoding.ASCII.GetBytes(text));

			// The first byte marks the security segment and the second the application segment,
			// and either being non-zero is an error. After them, "Not Authenticated" becomes an
			// error, other text becomes a TextMessage, and a single byte is too short and throws.
			Assert.Equal("Security Segment is not empty", ((ErrorMessage)reply("\x01\x00accept")).Error.Message);
			Assert.Equal("Application Segment is not empty", ((ErrorMessage)reply("\x00\x02accept")).Error.Message);
			Assert.Equal("not authenticated", ((ErrorMessage)reply("\x00\x00Not Authenticated")).Error.Message);
			Assert.Equal("TOKEN1", ((TextMessage)reply("\x00\x00TOKEN1")).Text);
			Assert.Throws<ArgumentException>(() => reply("\x00"));
		}
	}
}
