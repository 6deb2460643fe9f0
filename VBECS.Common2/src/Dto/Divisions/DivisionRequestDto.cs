/*
 * Division request keyed either by an interface id or by an interfacing type.
 */
using System;
using VBECS.Common2.Dto.Interfacing;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.Divisions
{
    public class DivisionRequestDto : DtoBase
    {
        public DivisionRequestDto(String interfaceId)
        {
            InterfaceId = interfaceId;
        }

        public DivisionRequestDto(InterfacingTypeEnum type)
        {
            Type = type;
        }

        /// <summary>
        /// Type is nullable, so it stays null for a request built from an interface id; InterfaceId
        /// stays null for a request built from a type.
        /// </summary>
        public InterfacingTypeEnum? Type { get; }
        public String InterfaceId { get; }
    }
}
