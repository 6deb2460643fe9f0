/*
 * Holds one process-wide broker manager that owns the current VistA token and runs every sign-on
 * and RPC under a single lock. Each sign-on opens a specialised broker, lets it connect, runs XUS
 * GET TOKEN and stores the result as Token. Each later RPC connects with that token and replaces
 * it with a fresh one afterwards. Because Token is shared, all callers in the process act under
 * the most recent sign-on.
 */
using System;
using VBECS.Shared.Contracts;
using VBECS.Shared.Contracts.VistALink;
using VBECS.Domain.Entities;
using VBECS.Common2.Message;
using VBECS.VistALinkRepository.Exceptions;


namespace VBECS.VistALinkRepository.Services {
    public class BrokerManager {
        /// <summary>
        /// Serialises creation, sign-ons and RPCs. Repositories also take it so they can read Token
        /// right after authenticating.
        /// </summary>
        internal static readonly object ManagerLock = new object();
        private static BrokerManager _internalInstance;
        private const string GetTokenRpcName = "XUS GET TOKEN";

        /// <summary>
        /// Double-checked creation: the outer test skips the lock once the instance exists, and the
        /// inner one stops two racing threads from both creating it.
        /// </summary>
        public static BrokerManager Instance() {
            if (_internalInstance == null) {
                lock (ManagerLock) {
                    if (_internalInstance == null) {
                        _internalInstance = new BrokerManager();
                    }
                }
            }

            return _internalInstance;
        }

        /// <summary>
        /// Set only by the Authenticate overloads and ExecuteRpc, and null until one of them
        /// succeeds.
        /// </summary>
        public String Token { get; private set; }

        public VistAUserInfo Authenticate(string access, string verify, string newVerify, VbecsEndPoint vistAEndPoint) {

            lock (ManagerLock) {
                var rpcBrokerChangeAccessVerify = new RpcBrokerChangeAccessVerify(access, verify, newVerify);

                using (rpcBrokerChangeAccessVerify) {

                    try {
                        // The connection callback rethrows, so connection errors reach the catches
                        // below.
                        rpcBrokerChangeAccessVerify.Connect(vistAEndPoint,
                            exception => { throw exception; }, false);

                        // Having a token is actually first real RPC being called.
                        Token = rpcBrokerChangeAccessVerify.ExecuteRpc(GetTokenRpcName);

                        return rpcBrokerChangeAccessVerify.UserInfo;
                    } catch(InvalidAccessVerifyException) {
                        throw;
                    } catch(Exception ex) {
                        throw new BusinessException(BusinessExceptionEnum.SystemError,
                            "Failed to authenticate user in VistA: " + ex.Message, ex);
                    }
                }
            }
        }

        public VistAUserInfo Authenticate(string access, string verify, bool requestVerifyChange, VbecsEndPoint vistAEndPoint) {

            lock (ManagerLock) {

                var rpcBrokerCvAccessVerify = new RpcBrokerAccessVerify(access, verify, requestVerifyChange);

                using (rpcBrokerCvAccessVerify) {

                    try {
                        rpcBrokerCvAccessVerify.Connect(vistAEndPoint, exception => { throw exception; }, false);

                        // Having a token is actually first real RPC being called.
                        Token = rpcBrokerCvAccessVerify.ExecuteRpc(GetTokenRpcName);

                        return rpcBrokerCvAccessVerify.UserInfo;
                    } catch(InvalidAccessVerifyException) {
                        throw;
                    } catch(ChangeAccessVerifyException) {
                        throw;
                    } catch(Exception ex) {
                        throw new BusinessException(BusinessExceptionEnum.SystemError, "Failed to authenticate user in VistA: " + ex.Message, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the code-based overloads, every failure here, whatever its type, is wrapped in a
        /// BusinessException whose text leaves out the inner message.
        /// </summary>
        public VistAUserInfo Authenticate(String token, VbecsEndPoint vistAEndPoint) {
            lock (ManagerLock) {
                var rpcBrokerToken = new RpcBrokerToken(token);

                using (rpcBrokerToken) {
                    try {
                        rpcBrokerToken.Connect(vistAEndPoint, exception => { throw exception; }, false);

                        // Having a token is actually first real RPC being called.
                        Token = rpcBrokerToken.ExecuteRpc(GetTokenRpcName);

                        return rpcBrokerToken.UserInfo;
                    } catch(Exception ex) {
                        throw new BusinessException(BusinessExceptionEnum.SystemError, "Failed to authenticate user in VistA", ex);
                    }
                }
            }
        }


        // This is used by repositoryBase as the generic framework for making any remote procedure call.
        // The result is returned as a string
        public string ExecuteRpc(Action<string> SetToken,
                                    IVbecsEndPoint endPoint,
                                    String rpcRequestName,
                                    Action<IRpcRequestParameters> addParametersCallback = null,
                                    Int32? timeout = null)
        {
            lock (ManagerLock) {
                try {
                    // Connects as the current token holder. A connection failure becomes a
                    // BusinessException reading VistA is not available.
                    using (var broker = new RpcBrokerToken(Token)) {
                        broker.Connect(endPoint,
                            exception => {
                                throw new BusinessException(BusinessExceptionEnum.SystemError, "VistA is not available", exception);
                            }, false);

                        // The comparison is case-sensitive. Any other name runs two RPCs on one
                        // connection: the request, then XUS GET TOKEN. For example, VBECS DIVISION
                        // LOOKUP returns the lookup XML while Token and the callback receive the
                        // new token. The token RPC itself runs once and returns the token.
                        if (rpcRequestName != GetTokenRpcName) {
                            var result = broker.ExecuteRpc(rpcRequestName, addParametersCallback, timeout);
                            Token = broker.ExecuteRpc(GetTokenRpcName);
                            
                            SetToken(Token);
                            return result;
                        }

                        Token = broker.ExecuteRpc(GetTokenRpcName);
                        SetToken(Token);
                        return Token;
                    }
                } catch(Exception) {
                    throw;
                }
            }
        }
    }
}
