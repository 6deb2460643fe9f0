using VBECS.Common2.Dto.VistALink;

namespace VBECS.Common2.Dto.Interfacing
{
    public enum InterfacingTypeEnum
    {
        Hl7,
        VistALink
    }
}
