namespace VBECS.Shared.Contracts {
    // The address and port of a VBECS service or of an interface it talks to
    public interface IVbecsEndPoint {
        string Address { get; }
        int PortNumber { get; }
        VbecsEndPointAddressTypeEnum AddressType { get; }
    }

    // The kinds of address; the other spellings the parts use are the same values
    public enum VbecsEndPointAddressTypeEnum {
        None,
        IpAddress,
        Localhost,
        DnsName,
        IPAddress = IpAddress,
        DnsHostName = DnsName,
        DNSHostName = DnsName,
        LocalMachineName = Localhost,
        Ipaddress = IpAddress,
        IpV4 = IpAddress,
        HostName = DnsName,
        NetworkName = DnsName
    }
}
