// Stand-in for the VistA server's VistALink and RPC broker listeners: VistA.exe [DATAFILE] [PORT] [BROKERPORT] serves VistA.xml (beside the exe) on 127.0.0.1:8000 and 9200 by default.
using System;
using System.IO;
using System.Threading;

namespace VBECS.Stubs.VistA
{
    /// <summary>
    /// Runs the VistA stand-in until Ctrl-C
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// VistA.exe [DATAFILE] [PORT] [BROKERPORT]
        /// </summary>
        private static int Main(string[] args)
        {
            var dataFile = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VistA.xml");
            var port = 8000;
            var brokerPort = 9200;
            if (args.Length > 3 || (args.Length >= 2 && !int.TryParse(args[1], out port))
                || (args.Length == 3 && !int.TryParse(args[2], out brokerPort)))
            {
                Console.Error.WriteLine("Usage: VistA.exe [DATAFILE] [PORT] [BROKERPORT]");
                return 2;
            }

            VistAServer server = null;
            try
            {
                server = new VistAServer(dataFile) { Log = Console.Out };
                server.Start(port);
                server.StartBroker(brokerPort);
            }
            catch (Exception exception)
            {
                server?.Dispose();
                Console.Error.WriteLine("VistA stand-in: " + exception.Message);
                return 1;
            }

            using (server)
            {
                Console.WriteLine("VistA stand-in listening on 127.0.0.1:" + server.Port + " (VistALink) and 127.0.0.1:"
                                  + server.BrokerPort + " (RPC broker)");
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
