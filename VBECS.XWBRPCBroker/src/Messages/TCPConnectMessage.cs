/*
 * Builds the first handshake frame sent after the socket opens: a fixed header and the TCPConnect
 * name, then three length-packed fields (the local IPv4 address, port zero and the address again),
 * encoded as ASCII.
 */
using System;
using System.Net;
using System.Net.Sockets;
using renrelio.VBECS.Communication.Common;

namespace renrelio.VBECS.XWBRPCBroker.Messages
{
    public class TCPConnectMessage : BaseMessage
    {
        private const char LF = '\n';

        public override byte[] GetBytes()
        {
            var ipAddress = GetLocalIPAddress();
            // LPack("0") yields "0010", so this field reads "00010f".
            const int port = 0;

            var strMessage = $"[XWB]10304{LF}TCPConnect" +
                             $"50{XubRpcUtils.LPack(ipAddress)}f" +
                             $"0{XubRpcUtils.LPack(port.ToString())}f" +
                             $"0{XubRpcUtils.LPack(ipAddress)}f";

            return System.Text.Encoding.ASCII.GetBytes(strMessage);
        }

        public static string GetLocalIPAddress()
        {
            // Uses the first IPv4 entry that the host's DNS lookup returns and skips IPv6 entries;
            // a host with no IPv4 entry throws.
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            throw new Exception("Local IP Address Not Found!");
        }
    }
}
