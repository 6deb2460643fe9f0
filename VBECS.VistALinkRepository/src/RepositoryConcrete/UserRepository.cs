/*
 * Looks up VistA blood bank users and signs users on to VistA, either with an existing token or
 * with access and verify codes. Lookups run through the base class RPC path. Sign-ons go straight
 * to the broker manager under its lock and package the resulting token, DUZ and full name in a
 * response DTO. Refused access codes become an error inside the response, while other failures
 * stay exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using VBECS.Common2.ClientContext;
using VBECS.Common2.Dto.ClientContext;
using VBECS.Common2.Dto.VistALink;
using VBECS.Domain.Entities;
using VBECS.Domain.RepositoryContracts;
using VBECS.VistALinkRepository.Exceptions;
using VBECS.VistALinkRepository.Repository;
using VBECS.VistALinkRepository.Services;


namespace VBECS.VistALinkRepository.RepositoryConcrete {
    class UserRepository : RepositoryBase, IVistAUserRepository {
        private const string GetTokenRpcName = "XUS GET TOKEN";
        private const string UsersLookupRpcName = "VBECS BLOOD BANK USER LOOKUP";
        private const string UsersSectionName = "BloodBankUser";
        private readonly IVistAUserIdentity _context;

        public UserRepository(
            IUserContext context, RequestTokenContainer tokenContainer)
            : base(tokenContainer.SetNewToken) {
            _context = context.VistAUserIdentity;
        }

        /// <summary>
        /// Only the BloodBankUser table of the inferred set is read, and if the reply has no such
        /// table the sequence is empty. Nothing runs until enumeration starts.
        /// </summary>
        public IEnumerable<VistaUserDto> GetUsers() {
            var dt =
                LoadXmlStringIntoDataSet(ExecuteRpc(_context.EndPoint, UsersLookupRpcName))
                    .Tables[UsersSectionName];
            if (dt == null) {
                yield break;
            }

            foreach (DataRow dtRow in dt.Rows) {
                yield return load(dtRow);
            }
        }

        public AuthenticationTokenDto ReNewToken(String token) {
            // For the token RPC, the broker manager returns the new token itself and also pushes
            // it through the token callback.
            return new AuthenticationTokenDto(ExecuteRpc(_context.EndPoint, GetTokenRpcName));
        }

        public AuthenticationResponceDto GetUserByToken(string token, VbecsEndPoint vistAEndPoint) {
            // The broker manager is shared: its token is read under its lock, before another sign-on replaces it
            lock (BrokerManager.ManagerLock) {
                var userInfo = BrokerManager.Instance().Authenticate(token, vistAEndPoint);

                // The name is FirstName, one space, then LastName. A null error part marks
                // success.
                return new AuthenticationResponceDto(new AuthenticationData(new AuthenticationTokenDto(BrokerManager.Instance().Token), userInfo.Duz, userInfo.FirstName + " " + userInfo.LastName), null);
            }
        }

        /// <summary>
        /// Signs on and changes the verify code in one step. Refused codes come back as an
        /// InvalidAccessVerify error. An empty newVerify raises ArgumentException from the broker
        /// constructor, and any other failure arrives as a BusinessException.
        /// </summary>
        public AuthenticationResponceDto GetUserByAV(string access, string verify, string newVerify, VbecsEndPoint vistAEndPoint) {
            try {
                lock (BrokerManager.ManagerLock) {
                    var userInfo = BrokerManager.Instance().Authenticate(access, verify, newVerify, vistAEndPoint);

                    return new AuthenticationResponceDto(new AuthenticationData(new AuthenticationTokenDto(BrokerManager.Instance().Token), userInfo.Duz, userInfo.FirstName + " " + userInfo.LastName), null);
                }
            } catch(InvalidAccessVerifyException ex) {
                return new AuthenticationResponceDto(null, new AuthenticationError(AuthenticationErrorEnum.InvalidAccessVerify, ex.Message));
            }
        }

        public AuthenticationResponceDto GetUserByAV(string access, string verify, bool requestVerifyChange, VbecsEndPoint vistAEndPoint) {
            try {
                lock (BrokerManager.ManagerLock) {
                    // Authenticate takes the same lock again inside. Monitor locks are reentrant,
                    // so this thread does not block itself.
                    var userInfo = BrokerManager.Instance().Authenticate(access, verify, requestVerifyChange, vistAEndPoint);

                    return new AuthenticationResponceDto(new AuthenticationData(new AuthenticationTokenDto(BrokerManager.Instance().Token), userInfo.Duz, userInfo.FirstName + " " + userInfo.LastName), null);
                }
            } catch(InvalidAccessVerifyException ex) {
                return new AuthenticationResponceDto(null, new AuthenticationError(AuthenticationErrorEnum.InvalidAccessVerify, ex.Message));
            } catch(ChangeAccessVerifyException ex) {
                return new AuthenticationResponceDto(null, new AuthenticationError(AuthenticationErrorEnum.ChangeAccessVerify, ex.Message));
            }
        }


        private static VistaUserDto load(DataRow dtRow) {
            return new VistaUserDto(
                Convert.ToString(dtRow["UserDUZ"]),
                Convert.ToString(dtRow["UserName"]),
                Convert.ToString(dtRow["UserInitials"]),
                load_divisions(dtRow));
        }

        /// <summary>
        /// Expects the user table's first child relation to lead to a container row, whose own
        /// first child relation leads to the division rows. For example, a user row with one
        /// container holding two division rows gives a two-item list, and no container gives an
        /// empty list.
        /// </summary>
        private static IList<string> load_divisions(DataRow vistAuserDataRow) {
            var divisions = vistAuserDataRow.GetChildRows(vistAuserDataRow.Table.ChildRelations[0]);

            var result = new List<string>();
            if (divisions.Length < 1) {
                return result;
            }

            var divisionsRows = divisions[0];

            foreach (var divisionRow in divisionsRows.GetChildRows(divisionsRows.Table.ChildRelations[0])) {
                // The as cast yields null for a cell that is not a string, such as DBNull.
                result.Add(divisionRow["divisionCode"] as string);
            }

            return result;
        }

        public void AddUsers(IEnumerable<VistaUserDto> users) {
            throw new NotImplementedException();
        }
    }
}
