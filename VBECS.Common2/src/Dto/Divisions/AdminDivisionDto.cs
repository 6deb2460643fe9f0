/*
 * Serializable division entry that pairs a code and name with its administrative attributes.
 */
using System;
using VBECS.Common2.Dto.VbecsEndPoint;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.Divisions
{
    public class AdminDivisionDto : DtoBase
    {
        public AdminDivisionDto(String divisionCode, String divisionName,
            AdminDivisionAtributes divisionAtributes)
        {
            // Only the code is required. The name and attributes may be null, but a null code
            // throws ArgumentNullException.
            if (divisionCode == null)
                throw new ArgumentNullException("divisionCode");

            DivisionCode = divisionCode;
            DivisionName = divisionName;
            DivisionAtributes = divisionAtributes;
        }

        public String DivisionCode { get; protected set; }
        public String DivisionName { get; protected set; }
        public AdminDivisionAtributes DivisionAtributes { get; protected set; }
    }
}
