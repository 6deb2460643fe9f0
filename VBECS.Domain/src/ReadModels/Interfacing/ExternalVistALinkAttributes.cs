/*
 * Holds the two endpoints of an external VistALink interface: the interface endpoint and the
 * broker endpoint. The constructor rejects a null for either argument with ArgumentNullException.
 * It stores both in their backing fields without the address-type check. That check runs only when
 * a derived class assigns through the protected setters.
 */
using System;
using VBECS.Common2.Message;
using VBECS.Domain.Entities;

namespace VBECS.Domain.ReadModels.Interfacing
{
    public class ExternalVistALinkAttributes : IExternalInterfaceAttributes
    {
        private VbecsEndPoint _endPoint;
        private VbecsEndPoint _brokerEndPoint;

        /// <summary>
        /// Both arguments are required; the null checks run before either field is set, so a
        /// failure leaves no partly built object.
        /// </summary>
        public ExternalVistALinkAttributes(VbecsEndPoint endPoint, VbecsEndPoint brokerEndPoint)
        {
            if (endPoint == null)
            {
                throw new ArgumentNullException("endPoint");
            }
            if (brokerEndPoint == null)
            {
                throw new ArgumentNullException("brokerEndPoint");
            }
            _endPoint = endPoint;
            _brokerEndPoint = brokerEndPoint;
        }

        public VbecsEndPoint EndPoint
        {
            get { return _endPoint; }
            protected set
            {
                if (value == null)
                {
                    throw new BusinessException(BusinessExceptionEnum.TransmissionCorruption,
                        "Can't instantiate VistALink interface", new ArgumentException("EndPoint"));
                }
                // An endpoint is accepted only when its address type is IpAddress or DnsHostName;
                // any other type throws a BusinessException.
                if (value.AddressType != Shared.Contracts.VbecsEndPointAddressTypeEnum.IpAddress && value.AddressType != Shared.Contracts.VbecsEndPointAddressTypeEnum.DnsHostName)
                {
                    throw new BusinessException(BusinessExceptionEnum.TransmissionCorruption,
                        "Can't instantiate VistALink interface", 
                        new ArgumentException("Address type must be IPAddress or DnsHostName", "EndPoint"));
                }
                _endPoint = value;
            }
        }

        public VbecsEndPoint BrokerEndPoint {
            get { return _brokerEndPoint; }
            // Unlike EndPoint, this setter reports a null value or a wrong address type with a
            // plain ArgumentException rather than a BusinessException.
            protected set
            {
                if (value == null)
                {
                    throw new ArgumentException("_brokerEndPoint");
                }
                if (value.AddressType != Shared.Contracts.VbecsEndPointAddressTypeEnum.IpAddress && value.AddressType != Shared.Contracts.VbecsEndPointAddressTypeEnum.DnsHostName)
                {
                    throw new ArgumentException("Address type must be IPAddress or DnsHostName", "BrokerEndPoint");
                }
                _brokerEndPoint = value;
            }
        }
    }
}
