/*
 * Lets clients call a service contract without holding the service. Each Execute overload passes
 * the caller's delegate and the stored user context to ICommandDispatcher.ExecuteCommand and
 * returns the envelope it produces. Each ExecuteAsync wraps the matching Execute in Task.Run, so
 * the dispatch runs on a thread-pool thread. The batch overload runs a whole dictionary of
 * delegates inside a single task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VBECS.Common2.ClientContext;
using VBECS.Common2.Message;

namespace VBECS.Common2.ServiceContract
{
    /// <summary>
    /// Calls a service through the command dispatcher as the user of the context. The answers carry the
    /// service's business exceptions and warnings; showing them (unless silent) is the client's part.
    /// </summary>
    public class ServiceAdapter<TService> : IServiceAdapter<TService> where TService : class, IContract
    {
        private readonly ICommandDispatcher _commandDispatcher;
        /// <summary>
        /// Captured once, so every call made through this adapter runs as this same user context.
        /// </summary>
        private readonly IUserContext _userContext;

        /// <summary>
        /// No null checks: a null dispatcher only fails with NullReferenceException at the first
        /// Execute.
        /// </summary>
        public ServiceAdapter(ICommandDispatcher commandDispatcher, IUserContext userContext)
        {
            _commandDispatcher = commandDispatcher;
            _userContext = userContext;
        }

        public IDtoResponseEnvelop<TResult> Execute<TResult>(Func<TService, TResult> command, Boolean silent = false) where TResult : DtoBase
        {
            return _commandDispatcher.ExecuteCommand(command, _userContext);
        }

        /// <summary>
        /// Chosen for delegates that return a sequence. The dispatcher produces an envelope whose
        /// result is the whole IEnumerable of TResult.
        /// </summary>
        public IDtoResponseEnvelop<IEnumerable<TResult>> Execute<TResult>(Func<TService, IEnumerable<TResult>> command, Boolean silent = false) where TResult : DtoBase
        {
            return _commandDispatcher.ExecuteCommand(command, _userContext);
        }

        /// <summary>
        /// Task.Run frees the calling thread, but the dispatch still blocks a pool thread. An
        /// exception thrown by the dispatcher faults the returned task instead of being thrown
        /// here.
        /// </summary>
        public Task<IDtoResponseEnvelop<TResult>> ExecuteAsync<TResult>(Func<TService, TResult> command, Boolean silent = false) where TResult : DtoBase
        {
            return Task.Run(() => Execute(command, silent));
        }

        public Task<IDtoResponseEnvelop<IEnumerable<TResult>>> ExecuteAsync<TResult>(Func<TService, IEnumerable<TResult>> command, Boolean silent = false) where TResult : DtoBase
        {
            return Task.Run(() => Execute(command, silent));
        }

        /// <summary>
        /// Runs the delegates one after another, in the dictionary's enumeration order, inside one
        /// task and not in parallel. For { g1: f1, g2: f2 } the result is { g1: envelope of f1, g2:
        /// envelope of f2 }. If any dispatch throws, or commands is null, the whole task faults and
        /// no partial results are returned.
        /// </summary>
        public Task<IDictionary<Guid, IDtoResponseEnvelop<TResult>>> ExecuteAsync<TResult>(IDictionary<Guid, Func<TService, TResult>> commands, Boolean silent = false) where TResult : DtoBase
        {
            return Task.Run(() => (IDictionary<Guid, IDtoResponseEnvelop<TResult>>)commands.ToDictionary(c => c.Key, c => Execute(c.Value, silent)));
        }
    }
}
