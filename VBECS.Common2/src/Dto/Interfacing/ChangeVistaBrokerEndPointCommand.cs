/*
 * Command carrying a new broker endpoint as a VbecsEndPointDto, matching BrokerEndPoint of
 * ExternalVistALinkAttributes rather than its EndPoint; id and expected version go to Command.
 */
using System;
using System.Runtime.Serialization;
using VBECS.Common2.Dto.VbecsEndPoint;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.Interfacing
{
    [DataContract]
    public class ChangeVistaBrokerEndPointCommand : Command
    {
        public ChangeVistaBrokerEndPointCommand(Guid id, byte[] expectedVersion, VbecsEndPointDto newVistaBrokerEndPoint) : base(id, expectedVersion)
        {
            NewVistaBrokerEndPoint = newVistaBrokerEndPoint;
        }

        [DataMember]
        public VbecsEndPointDto NewVistaBrokerEndPoint { get; }
    }
}
