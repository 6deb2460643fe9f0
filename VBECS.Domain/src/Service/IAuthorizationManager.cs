namespace VBECS.Domain.Service
{
    /// <summary>
    /// A service that decides whether its caller may call it
    /// </summary>
    public interface IAuthorizationManager
    {
        /// <summary>
        /// MigrationService's override leaves ServiceBase's decision unchanged.
        /// </summary>
        bool CheckAccessCore();
    }
}
