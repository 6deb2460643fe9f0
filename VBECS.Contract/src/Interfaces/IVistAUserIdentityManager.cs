/*
 * Accepts a token string either to renew it or to replace the current one.
 */
namespace VBECS.Contract.Interfaces
{
    public interface IVistAUserIdentityManager
    {
        void RenewToken(string token);
        void UpdateCurrentToken(string token);
    }
}
