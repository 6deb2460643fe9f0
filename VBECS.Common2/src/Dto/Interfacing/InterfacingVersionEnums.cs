/*
 * Interfacing types: four distinct values plus aliases. Incoming, Generic and ExternalHl7 all
 * equal Hl7, and Outgoing equals VistALink.
 */
using VBECS.Common2.Dto.VistALink;

namespace VBECS.Common2.Dto.Interfacing
{
    public enum InterfacingTypeEnum
    {
        Hl7,
        VistALink,
        Hl7Service,
        VistALinkService,
        ExternalHl7 = Hl7,
        ExternalVistALink = VistALink,
        Incoming = Hl7,
        Outgoing = VistALink,
        Generic = Hl7,
        VBECSWebservice = Hl7Service,
        VistaWebService = VistALinkService
    }
}
