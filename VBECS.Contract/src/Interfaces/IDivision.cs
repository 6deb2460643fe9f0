using System;

namespace VBECS.Contract.Interfaces
{
    /// <summary>
    /// Represents one Division.  Used for display on the Configure Division screen.
    /// </summary>
    public interface IDivision
    {
        Guid Id { get; }

        string DisplayName { get; }

        string DivisionCode { get; }

        string DivisionName { get; }

        DivisionStateEnum State { get; }

        /// <summary>
        /// Nullable, so a division may have no VBECS id.
        /// </summary>
        Guid? VbecsId { get; }
    }
}
