/*
 * Lists the choices for filtering the division list, pairing each member with a short Description
 * caption and a longer EnumNotes sentence.
 */
using System.ComponentModel;
using VBECS.ClientDomain.Extensions;

namespace VBECS.Module.ConfigureDivisions.ViewModels
{
    public enum ListFilterEnum
    {
        /// <summary>
        /// Numbering starts at 1, so Defined through Invalid are 2 to 5 and the default value 0
        /// names no member.
        /// </summary>
        [Description("All VistA divisions")]
        [EnumNotes("Selecting this will show all VistA divisions.")]
        All = 1,

        [Description("VistA divisions Defined in VBECS")]
        [EnumNotes("Selecting this will show only defined VistA divisions in VBECS.")]
        Defined,

        [Description("VistA divisions Undefined in VBECS")]
        [EnumNotes("Selecting this will show only undefined VistA divisions in VBECS.")]
        Undefined,

        [Description("VistA divisions with mapped orders (CBOC)")]
        [EnumNotes("Selecting this will show only mapped VistA divisions in VBECS.")]
        Mapped,

        [Description("VBECS divisions with no match in VistA")]
        [EnumNotes("Selecting this will show only invalid VBECS divisions.")]
        Invalid
    }
}
