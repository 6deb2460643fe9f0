/*
 * States a VistA division can have in VBECS. Each main state carries a description, an explanatory
 * note and an action text, and several alias names share the same numeric values.
 */
using System.ComponentModel;
using VBECS.ClientDomain.Extensions;

namespace VBECS.Contract.Interfaces
{
    public enum DivisionStateEnum
    {
        [EnumNotes("Selecting this state will define VistA division in VBECS.")]
        [ActionNotes("Click here to Undefine")]
        [Description("VistA division is Defined in VBECS")]
        Defined = 1,
        [EnumNotes("Selecting this state will unassociate VistA division from VBECS.")]
        [ActionNotes("Click here to Define")]
        [Description("VistA division is Undefined in VBECS")]
        Undefined = 2,
        [EnumNotes("Selecting this state will map orders to other VistA division in the VBECS.")]
        [ActionNotes("Click here to Un-map orders")]
        [Description("VistA division is Mapped in VBECS")]
        Mapped = 3,
        // The names the modules use for the same states
        OrdersMapping = Mapped,
        /// <summary>
        /// Unmapped and TransfusionOnly both equal Undefined (2), so ToString on value 2 may give
        /// any of these names, and a switch cannot list them as separate cases.
        /// </summary>
        Unmapped = Undefined,
        TransfusionOnly = Undefined,
        DefinedInDatabase = Defined,
        /// <summary>
        /// Invalid (4) has a description but no EnumNotes or ActionNotes, so code reading those
        /// attributes gets none for it.
        /// </summary>
        [Description("Invalid division in VBECS (no match in VistA)")]
        Invalid = 4
    }
}
