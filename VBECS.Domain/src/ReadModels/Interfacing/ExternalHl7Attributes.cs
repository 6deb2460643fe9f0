/*
 * Holds the network endpoint and facility name for an external HL7 interface. The constructor
 * writes the endpoint straight into the backing field, so the null and address-type checks in the
 * EndPoint setter run only when a derived class assigns through the property.
 */
using System;
using VBECS.Common2.Message;
using VBECS.Domain.Entities;

namespace VBECS.Domain.ReadModels.Interfacing
{
    public class ExternalHl7Attributes : IExternalInterfaceAttributes
    {
        public string Facility { get; protected set; }
        private VbecsEndPoint _endPoint;

        public VbecsEndPoint EndPoint {
            get { return _endPoint; }
            protected set
            {
                if (value == null)
                {
                throw new BusinessException(BusinessExceptionEnum.TransmissionCorruption, 
                        "Can't instantiate VistALink interface", new ArgumentException("EndPoint"));
                }
                // Only IP address or DNS host name endpoints pass. Any other address type is
                // rejected with a BusinessException that wraps an ArgumentException naming
                // EndPoint.
                if (value.AddressType != Shared.Contracts.VbecsEndPointAddressTypeEnum.IpAddress && value.AddressType != Shared.Contracts.VbecsEndPointAddressTypeEnum.DnsHostName)
                {
                    throw new BusinessException(BusinessExceptionEnum.TransmissionCorruption, 
                        "Can't instantiate VistALink interface", new ArgumentException("Address type must be IPAddress or DnsHostName", "EndPoint"));
                }
                _endPoint = value;
            }
        }

        public ExternalHl7Attributes(VbecsEndPoint endPoint, string facility)
        {
            _endPoint = endPoint;
            Facility = facility;
        }
    }
}
