/*
 * Failure data of an authentication: an error kind from AuthenticationErrorEnum and a message
 * text.
 */
namespace VBECS.Common2.Dto.VistALink
{
    public class AuthenticationError
    {
        public AuthenticationError(AuthenticationErrorEnum type, string message)
        {
            Type = type;
            Message = message;
        }

        public AuthenticationErrorEnum Type { get; }
        public string Message { get; }
    }
}
