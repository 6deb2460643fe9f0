/*
 * Describes a network endpoint by integer id, port number, typed address kind, address text and
 * row-version bytes.
 */
using VBECS.Shared.Contracts;

namespace VBECS.RepositoryDomain.Entities
{
    public class VbecsEndPoint
    {
        public int Id { get; set; }

        public int PortNumber { get; set; }

        public VbecsEndPointAddressTypeEnum AddressType { get; set; }

        public string Address { get; set; }

        public byte[] RowVersion { get; set; }
    }
}
