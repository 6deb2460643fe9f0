namespace VBECS.Domain.DomainModels.Division
{
    /// <summary>
    /// A state a division is created in: defined in VBECS, or mapped to a VBECS division
    /// </summary>
    public interface IDivisionState
    {
    }
}
