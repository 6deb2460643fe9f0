using System;
using System.Net;

namespace renrelio.vbecs.DAL.VistALink.OpenLibrary
{
    /// <summary>
    /// Server connection Info
    /// </summary>
    public class ServerConnectionInfo : global::VBECS.Shared.Contracts.IVbecsEndPoint
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="portNumber"></param>
        public ServerConnectionInfo(IPAddress ip, int portNumber)
        {
            // Null is rejected up front so that Address and GetConnectionEndPoint always have an
            // address to work with.
            if (ip == null)
            {
                throw new ArgumentNullException("ip");
            }
            // Accepted ports run from 1 to 65534 inclusive. Zero, negative values and anything
            // higher fail here, so every instance holds a port in that range.
            if ((portNumber < MinPort) || (portNumber > MaxPort))
            {
                throw new ArgumentOutOfRangeException("portNumber", SR.Exceptions.ServerConnectionInfoPortNumberIsOutOfRange(MinPort, MaxPort));
            }

            IPAddress = ip;
            PortNumber = portNumber;
        }
        #endregion

        #region Properties
        /// <summary>
        /// IPAddress
        /// </summary>
        public IPAddress IPAddress { get; }

        /// <summary>
        /// PortNumber
        /// </summary>
        public int PortNumber { get; }
        #endregion

        #region Constants

        /// <summary>
        /// MinPort
        /// </summary>
        public const int MinPort = 1;

        /// <summary>
        /// MaxPort
        /// </summary>
        public const int MaxPort = 65534;

        #endregion

        /// <summary>
        /// Address type of the end point
        /// </summary>
        public global::VBECS.Shared.Contracts.VbecsEndPointAddressTypeEnum AddressType => global::VBECS.Shared.Contracts.VbecsEndPointAddressTypeEnum.IpAddress;

        /// <summary>
        /// Connection end point
        /// </summary>
        /// <returns>End point built from the IP address and port number</returns>
        public EndPoint GetConnectionEndPoint()
        {
            // A new end point is built on every call from the read-only address and port.
            return new IPEndPoint(IPAddress, PortNumber);
        }

        /// <summary>
        /// Address as string
        /// </summary>
        public string Address => IPAddress.ToString();
    }
}
