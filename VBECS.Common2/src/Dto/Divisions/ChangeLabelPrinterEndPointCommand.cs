/*
 * Command that replaces the label printer endpoint of the division identified by id, passing the
 * expected version to the base Command. The new endpoint is a data member.
 */
using System;
using System.Runtime.Serialization;
using VBECS.Common2.Dto.VbecsEndPoint;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.Divisions
{
    [DataContract]
    public class ChangeLabelPrinterEndPointCommand : Command
    {
        public ChangeLabelPrinterEndPointCommand(Guid id, VbecsEndPointDto newEndPoint, byte[] expectedVersion)
            : base(id, expectedVersion)
        {
            NewEndPoint = newEndPoint;
        }

        [DataMember]
        public VbecsEndPointDto NewEndPoint { get; }
    }
}
