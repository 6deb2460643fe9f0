using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.VistALink
{
    public class AuthenticationResponceDto : DtoBase
    {
        /// <summary>
        /// Both are stored as given; neither is checked against the other.
        /// </summary>
        public AuthenticationResponceDto(AuthenticationData result, AuthenticationError error)
        {
            Result = result;
            Error = error;
        }

        // Set when the authentication succeeded
        public AuthenticationData Result { get; }
        // Set when it failed
        public AuthenticationError Error { get; }
    }
}
