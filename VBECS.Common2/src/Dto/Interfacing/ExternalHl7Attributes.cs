/*
 * Immutable endpoint and facility of an HL7 interface, as InterfaceAdminDto holds them; either
 * value may be null, since nothing checks them.
 */
using VBECS.Common2.Dto.VbecsEndPoint;

namespace VBECS.Common2.Dto.Interfacing
{
    public class ExternalHl7Attributes
    {
        public ExternalHl7Attributes(VbecsEndPointDto endPoint, string facility)
        {
            EndPoint = endPoint;
            Facility = facility;
        }

        public VbecsEndPointDto EndPoint { get; }
        public string Facility { get; }
    }
}
