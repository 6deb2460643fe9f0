/*
 * Declares a WCF contract that returns users, divisions and accession areas as DTO sequences, and
 * renews an authentication token given as a string.
 */
using System.Collections.Generic;
using System.ServiceModel;
using VBECS.Common2.Dto.ClientContext;
using VBECS.Common2.Dto.VistALink;

namespace VBECS.Common2.ServiceContract
{
    [ServiceContract]
    public interface IVistALinkService : IContract
    {
        [OperationContract]
        IEnumerable<VistaUserDto> GetUsers();
        [OperationContract]
        IEnumerable<VistaDivisionDto> GetDivisions();
        [OperationContract]
        IEnumerable<AccessionAreaDto> GetAccessionAreas();
        /// <summary>
        /// ReNewToken returns an AuthenticationTokenDto rather than a plain string.
        /// </summary>
        [OperationContract]
        AuthenticationTokenDto ReNewToken(string token);
    }
}
