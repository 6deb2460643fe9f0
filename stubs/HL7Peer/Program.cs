// Stand-in for the HL7 systems VBECS exchanges messages with (CPRS, BCE COTS, instruments); not part of VBECS.
//   HL7Peer listen PORT            accepts MLLP connections on PORT, prints each message and answers it
//                                  with an AA acknowledgment built from its MSH
//   HL7Peer send HOST PORT FILE    sends the HL7 message of the file (one segment per line) and prints the answer
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace HL7Peer
{
    internal static class Program
    {
        private const byte StartBlock = 0x0B;
        private const byte EndBlock = 0x1C;
        private const byte CarriageReturn = 0x0D;

        private static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "listen")
            {
                listen(int.Parse(args[1]));
                return 0;
            }
            if (args.Length == 4 && args[0] == "send")
            {
                return send(args[1], int.Parse(args[2]), args[3]);
            }
            Console.Error.WriteLine("Usage: HL7Peer listen PORT | HL7Peer send HOST PORT FILE");
            return 2;
        }

        private static void listen(int port)
        {
            var listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            Console.WriteLine("Listening on port " + port);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => answer(client)) { IsBackground = true }.Start();
            }
        }

        private static void answer(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                string message;
                while ((message = read_frame(stream)) != null)
                {
                    lock (typeof(Program))
                    {
                        Console.WriteLine("Received:\n" + message.Replace('\r', '\n'));
                    }
                    write_frame(stream, acknowledgment(message));
                }
            }
        }

        private static int send(string host, int port, string file)
        {
            var lines = File.ReadAllLines(file);
            using (var client = new TcpClient(host, port))
            {
                var stream = client.GetStream();
                write_frame(stream, string.Join("\r", lines).TrimEnd('\r') + "\r");
                var answer = read_frame(stream);
                if (answer == null)
                {
                    Console.Error.WriteLine("The connection closed without an answer");
                    return 1;
                }
                Console.WriteLine(answer.Replace('\r', '\n'));
                return 0;
            }
        }

        /// <summary>
        /// Answers every message with AA, whatever its content, whereas an HL7 receiver under the
        /// standard may answer AE or AR to a message it cannot process; as the standard asks, the
        /// ack swaps the sending and receiving fields of MSH and echoes MSH-10 in MSA-2.
        /// </summary>
        private static string acknowledgment(string message)
        {
            var msh = message.Split('\r')[0];
            var separator = msh.Length > 3 ? msh[3] : '|';
            var fields = new List<string>(msh.Split(separator));
            while (fields.Count < 12)
            {
                fields.Add(string.Empty);
            }
            var now = DateTime.Now;
            return string.Join(separator.ToString(), "MSH", fields[1], fields[4], fields[5], fields[2], fields[3], now.ToString("yyyyMMddHHmmss"), "",
                       "ACK", "PEER" + now.ToString("yyMMddHHmmssfff"), fields[10], fields[11]) + "\r"
                   + string.Join(separator.ToString(), "MSA", "AA", fields[9]) + "\r";
        }

        private static void write_frame(Stream stream, string message)
        {
            var frame = new List<byte> { StartBlock };
            frame.AddRange(Encoding.ASCII.GetBytes(message));
            frame.Add(EndBlock);
            frame.Add(CarriageReturn);
            stream.Write(frame.ToArray(), 0, frame.Count);
        }

        // Returns the message of the next frame, or null when the connection closes
        private static string read_frame(Stream stream)
        {
            var data = new List<byte>();
            int current;
            while ((current = stream.ReadByte()) != StartBlock)
            {
                if (current < 0)
                {
                    return null;
                }
            }
            while ((current = stream.ReadByte()) >= 0)
            {
                if (current == CarriageReturn && data.Count > 0 && data[data.Count - 1] == EndBlock)
                {
                    data.RemoveAt(data.Count - 1);
                    return Encoding.ASCII.GetString(data.ToArray());
                }
                data.Add((byte)current);
            }
            return null;
        }
    }
}
