using System.Net;
using VBECS.Shared.Contracts;

namespace VBECS.Shared.Extensions {
    public static class VbecsEndPointExtensions {
        // The end point to connect to or listen on: an IP end point for an IP address (FormatException when the
        // address is not one) or localhost, a DNS end point for a host name
        public static EndPoint GetConnectionEndPoint(this IVbecsEndPoint endPoint) {
            switch(endPoint.AddressType) {
                case VbecsEndPointAddressTypeEnum.Localhost:
                    return new IPEndPoint(IPAddress.Loopback, endPoint.PortNumber);
                case VbecsEndPointAddressTypeEnum.DnsName:
                    return new DnsEndPoint(endPoint.Address, endPoint.PortNumber);
                default:
                    return new IPEndPoint(IPAddress.Parse(endPoint.Address), endPoint.PortNumber);
            }
        }
    }
}
