/*
 * Immutable end point made of a port, an address and an address type. It implements the shared
 * IVbecsEndPoint contract, and nothing checks the port range or the address format.
 */
using VBECS.Common2.Message;
using VBECS.Shared.Contracts;

namespace VBECS.Common2.Dto.VbecsEndPoint
{
    public class VbecsEndPointDto : DtoBase, IVbecsEndPoint
    {
        public VbecsEndPointDto(int portNumber, string address, VbecsEndPointAddressTypeEnum addressType)
        {
            PortNumber = portNumber;
            Address = address;
            AddressType = addressType;
        }

        public int PortNumber { get; }
        public string Address { get; }
        public VbecsEndPointAddressTypeEnum AddressType { get; }
    }
}
