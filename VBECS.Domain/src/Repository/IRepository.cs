namespace VBECS.Domain.Repository
{
    /// <summary>
    /// Marks the repositories of the domain
    /// </summary>
    public interface IRepository
    {
    }
}
