/*
 * Command carrying the endpoint an interface should use, as a VbecsEndPointDto; the id and
 * expected version go unchanged to the Command base.
 */
using System;
using System.Runtime.Serialization;
using VBECS.Common2.Dto.VbecsEndPoint;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.Interfacing
{
    [DataContract]
    public class ChangeInterfaceEndPointCommand : Command
    {
        public ChangeInterfaceEndPointCommand(Guid id, byte[] expectedVersion, VbecsEndPointDto newEndPoint) : base(id, expectedVersion)
        {
            // The reference given is held as is.
            NewEndPoint = newEndPoint;
        }

        [DataMember]
        public VbecsEndPointDto NewEndPoint { get; }
    }
}
