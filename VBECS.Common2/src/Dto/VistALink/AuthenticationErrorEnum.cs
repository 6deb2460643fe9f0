/*
 * VistALink authentication error kinds; ChangeVerifyRequested is an alias of ChangeAccessVerify.
 */
namespace VBECS.Common2.Dto.VistALink
{
    public enum AuthenticationErrorEnum
    {
        InvalidAccessVerify,
        ChangeAccessVerify,
        Other,
        ServerResponseInvalid,
        VerifyChangeRequired,
        ChangeVerifyRequested = ChangeAccessVerify
    }
}
