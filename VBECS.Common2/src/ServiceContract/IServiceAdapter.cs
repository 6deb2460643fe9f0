/*
 * Defines a generic adapter that runs delegates against a service of type TService and wraps each
 * result in an IDtoResponseEnvelop. Each call comes in asynchronous and synchronous forms, and
 * results must derive from DtoBase.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VBECS.Common2.Message;

namespace VBECS.Common2.ServiceContract
{
    public interface IServiceAdapter<TService>
    {
        /// <summary>
        /// The batch form takes commands keyed by Guid and returns a dictionary of envelopes, also
        /// keyed by Guid.
        /// </summary>
        Task<IDictionary<Guid, IDtoResponseEnvelop<TResult>>> ExecuteAsync<TResult>(IDictionary<Guid, Func<TService, TResult>> commands, Boolean silent = false) where TResult : DtoBase;
        Task<IDtoResponseEnvelop<TResult>> ExecuteAsync<TResult>(Func<TService, TResult> command, Boolean silent = false) where TResult : DtoBase;
        /// <summary>
        /// The IEnumerable overloads exist because a sequence type does not itself satisfy the
        /// DtoBase constraint. Here the constraint falls on the element type instead.
        /// </summary>
        Task<IDtoResponseEnvelop<IEnumerable<TResult>>> ExecuteAsync<TResult>(Func<TService, IEnumerable<TResult>> command, Boolean silent = false) where TResult : DtoBase;

        IDtoResponseEnvelop<TResult> Execute<TResult>(Func<TService, TResult> command, Boolean silent = false) where TResult : DtoBase;
        IDtoResponseEnvelop<IEnumerable<TResult>> Execute<TResult>(Func<TService, IEnumerable<TResult>> command, Boolean silent = false) where TResult : DtoBase;
    }
}
