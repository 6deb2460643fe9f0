/*
 * Immutable pair of VistALink endpoints: EndPoint and BrokerEndPoint, the values
 * ChangeInterfaceEndPointCommand and ChangeVistaBrokerEndPointCommand carry.
 */
using VBECS.Common2.Dto.VbecsEndPoint;

namespace VBECS.Common2.Dto.Interfacing
{
    public class ExternalVistALinkAttributes
    {
        public ExternalVistALinkAttributes(VbecsEndPointDto endPoint, VbecsEndPointDto brokerEndPoint)
        {
            EndPoint = endPoint;
            BrokerEndPoint = brokerEndPoint;
        }

        public VbecsEndPointDto EndPoint { get; }
        public VbecsEndPointDto BrokerEndPoint { get; }
    }
}
