/*
 * Declares the command dispatcher contract. Callers pass a function over a service contract plus
 * the user context, and they get back an envelope that pairs the typed result with a Response.
 */
using System;
using System.Collections.Generic;
using VBECS.Common2.ClientContext;
using VBECS.Common2.Dto.VistALink;
using VBECS.Common2.ServiceContract;
using VBECS.Shared.Contracts.VistALink;

namespace VBECS.Common2.Message
{
    /// <summary>
    /// The service layer command dispatcher.  Handles common client request work.
    /// </summary>
    public interface ICommandDispatcher
    {
        IDtoResponseEnvelop<TResult> ExecuteCommand<TService, TResult>(Func<TService, TResult> command, IUserContext userContext)
            where TService : class, IContract
            where TResult : DtoBase;

        /// <summary>
        /// Overload for commands that return a sequence of DTOs; the envelope's Result is then that
        /// sequence.
        /// </summary>
        IDtoResponseEnvelop<IEnumerable<TResult>> ExecuteCommand<TService, TResult>(Func<TService, IEnumerable<TResult>> command, IUserContext userContext)
            where TService : class, IContract
            where TResult : DtoBase;
    }

    /// <summary>
    /// The out modifier makes the envelope covariant, so an envelope of a derived DTO type fits
    /// where one of its base type is expected.
    /// </summary>
    public interface IDtoResponseEnvelop<out T>
    {
        Response Response { get; }
        T Result { get; }
    }
}
