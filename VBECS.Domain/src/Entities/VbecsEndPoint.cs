/*
 * Holds a validated host-and-port pair. Setting the port checks that it lies within 1024–65535.
 * Setting the address classifies it as an IP address, the literal localhost or a DNS-style name,
 * and throws a BusinessException for anything else. TestConnection attempts a TCP connect with a
 * five-second limit and reports any failure as a Security BusinessException. Equality and hashing
 * use address, address type and port together.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using VBECS.Domain.Resources;
using VBECS.Common2.Message;
using VBECS.Shared.Contracts;

namespace VBECS.Domain.Entities
{
    public class VbecsEndPoint : IValueObject, IVbecsEndPoint
    {
        /// <summary>
        /// Both bounds are inclusive, so 80 and 443 are rejected while 9100 is accepted.
        /// </summary>
        private const int MinValidPortnumber = 1024;
        private const int MaxValidPortnumber = 65535;

        private const string LocalHostString = "localhost";
        /// <summary>
        /// Matches dot-separated labels of letters, digits and hyphens, where no label may start or
        /// end with a hyphen. "print-srv.local" matches, while "-srv", "a..b" and an empty string
        /// do not.
        /// </summary>
        private const string DomainNameRegEx = @"^(([a-zA-Z0-9]|[a-zA-Z0-9][a-zA-Z0-9\-]*[a-zA-Z0-9])\.)*([A-Za-z0-9]|[A-Za-z0-9][A-Za-z0-9\-]*[A-Za-z0-9])$";

        private int _portNumber;
        private string _address;
        private VbecsEndPointAddressTypeEnum _addressType;

        public VbecsEndPoint(int portNumber) : this(portNumber, LocalHostString)
        {
        }

        public VbecsEndPoint(int portNumber, string address)
        {
            // The port is validated before the address, so a call where both are wrong reports the
            // port error.
            PortNumber = portNumber;
            Address = address;
        }

        public int PortNumber
        {
            get { return _portNumber; }

            protected set
            {
                if (value < MinValidPortnumber || value > MaxValidPortnumber)
                {
                    throw new BusinessException("Can't process EndPoint: Port number outside of range",
                        new ArgumentException($"EndPoint Port number should be in the range of {MinValidPortnumber} through {MaxValidPortnumber}.",
                            "PortNumber"));
                }
                _portNumber = value;
            }
        }

        public string Address
        {
            get { return _address; }

            protected set
            {
                if (value == null)
                {
                    throw new BusinessException("Can't process EndPoint: EndPoint Address should be specified",
                        new ArgumentException("EndPoint Address should be specified.", "Address"));
                }

                IPAddress ip;
                if (IPAddress.TryParse(value, out ip))
                {
                    _addressType = VbecsEndPointAddressTypeEnum.IpAddress;
                }
                else if (value == LocalHostString)
                {
                    // Only the exact lowercase literal reaches this branch. "LocalHost" fails the
                    // equality test and is typed DnsName by the regex instead.
                    _addressType = VbecsEndPointAddressTypeEnum.Localhost;
                }
                else if (Regex.IsMatch(value, DomainNameRegEx))
                {
                    _addressType = VbecsEndPointAddressTypeEnum.DnsName;
                }
                else
                {
                    throw new BusinessException("EndPoint Address is not valid",
                        new ArgumentException($"EndPoint Address is not valid: {value}", "Address"));
                }

                // The address is stored only after classification succeeds, so a rejected value
                // leaves the previous address and type in place.
                _address = value;
            }
        }

        public VbecsEndPointAddressTypeEnum AddressType { get { return _addressType; } }

        public void TestConnection()
        {
            try
            {
                using (var tcpClient = new TcpClient())
                {
                    IAsyncResult result;
                    if (AddressType == VbecsEndPointAddressTypeEnum.Localhost)
                    {
                        // A Localhost end point connects to IPAddress.Loopback, the IPv4 loopback,
                        // instead of resolving the name.
                        result = tcpClient.BeginConnect(IPAddress.Loopback, _portNumber, null, null);
                    }
                    else
                    {
                        result = tcpClient.BeginConnect(Address, _portNumber, null, null);
                    }
                    // Waits at most five seconds for the connect attempt. On timeout, the plain
                    // Exception below is caught by the general handler and wrapped like any other
                    // failure.
                    var success = result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(5));

                    if (!success)
                    {
                        throw new Exception("Timeout");
                    }

                    tcpClient.GetStream().Close();
                    tcpClient.Close();
                }
            }
            catch (IOException ex)
            {
                // An IOException wrapping something other than a SocketException is reported with
                // that inner cause. Otherwise the IOException itself is kept as the cause.
                if (ex.InnerException != null && !(ex.InnerException is SocketException))
                {
                    throw new BusinessException(BusinessExceptionEnum.Security, string.Format(Messages.CantConnectTo, Address, PortNumber),
                        ex.InnerException);
                }
                throw new BusinessException(BusinessExceptionEnum.Security, string.Format(Messages.CantConnectTo, Address, PortNumber),
                    ex);
            }
            catch (Exception ex)
            {
                throw new BusinessException(BusinessExceptionEnum.Security, string.Format(Messages.CantConnectTo, Address, PortNumber),
                    ex);
            }
        }

        public override bool Equals(object obj)
        {
            if (!(obj is VbecsEndPoint))
            {
                return false;
            }
            return Equals((VbecsEndPoint)obj);
        }

        protected bool Equals(VbecsEndPoint other)
        {
            // The address comparison is ordinal and case-sensitive, so "Host.local" and
            // "host.local" with the same port are different end points.
            return string.Equals(Address, other.Address) && AddressType == other.AddressType && PortNumber == other.PortNumber;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the same three fields that Equals compares, multiplying by 397 between
                // steps, so equal end points always hash alike. unchecked lets the products wrap
                // instead of throwing.
                var hashCode = (7 * 397) ^ (Address?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ PortNumber;
                hashCode = (hashCode * 397) ^ (int)AddressType;
                return hashCode;
            }
        }
    }
}
