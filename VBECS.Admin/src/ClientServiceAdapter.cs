/*
 * Wraps a ServiceAdapter built from the dispatcher and user context. Every Execute and
 * ExecuteAsync overload forwards to that adapter and passes the resulting envelope through handle
 * before returning it. handle first hands on any refreshed VistA token, then raises an error
 * toast. The envelope comes back unchanged either way, so callers still check HasException
 * themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Events;
using Unity;
using VBECS.Common2.ClientContext;
using VBECS.Common2.Message;
using VBECS.Common2.ServiceContract;
using VBECS.Contract.Events;
using VBECS.Contract.Interfaces;
using VBECS.Contract.Models.ToastMessage;

namespace VBECS.Admin
{
    /// <summary>
    /// The client's way to the domain services: the service adapter over this process's dispatcher that also shows a
    /// failed call's error as a toast (unless the call is silent) and hands a token VistA renewed to the VistA identity
    /// </summary>
    public class ClientServiceAdapter<TService> : IServiceAdapter<TService> where TService : class, IContract
    {
        private readonly ServiceAdapter<TService> _adapter;
        private readonly IEventAggregator _eventAggregator;
        private readonly IUnityContainer _container;

        public ClientServiceAdapter(ICommandDispatcher commandDispatcher, IUserContext userContext, IEventAggregator eventAggregator, IUnityContainer container)
        {
            // The inner adapter gets the same silent flag on every call; this class only adds
            // token and toast handling on top of its result.
            _adapter = new ServiceAdapter<TService>(commandDispatcher, userContext);
            _eventAggregator = eventAggregator;
            _container = container;
        }

        public async Task<IDictionary<Guid, IDtoResponseEnvelop<TResult>>> ExecuteAsync<TResult>(IDictionary<Guid, Func<TService, TResult>> commands, bool silent = false) where TResult : DtoBase
        {
            // Each envelope of the batch is handled in turn, so a batch with three failed commands
            // raises three toasts; the dictionary is returned as the inner adapter built it.
            var responses = await _adapter.ExecuteAsync(commands, silent);
            foreach (var response in responses.Values)
            {
                handle(response, silent);
            }
            return responses;
        }

        public async Task<IDtoResponseEnvelop<TResult>> ExecuteAsync<TResult>(Func<TService, TResult> command, bool silent = false) where TResult : DtoBase
        {
            return handle(await _adapter.ExecuteAsync(command, silent), silent);
        }

        public async Task<IDtoResponseEnvelop<IEnumerable<TResult>>> ExecuteAsync<TResult>(Func<TService, IEnumerable<TResult>> command, bool silent = false) where TResult : DtoBase
        {
            return handle(await _adapter.ExecuteAsync(command, silent), silent);
        }

        public IDtoResponseEnvelop<TResult> Execute<TResult>(Func<TService, TResult> command, bool silent = false) where TResult : DtoBase
        {
            return handle(_adapter.Execute(command, silent), silent);
        }

        public IDtoResponseEnvelop<IEnumerable<TResult>> Execute<TResult>(Func<TService, IEnumerable<TResult>> command, bool silent = false) where TResult : DtoBase
        {
            return handle(_adapter.Execute(command, silent), silent);
        }

        private IDtoResponseEnvelop<T> handle<T>(IDtoResponseEnvelop<T> response, bool silent)
        {
            // When several notices carry a refreshed token, only the last one is used; with none,
            // token is null and the identity is left as it was.
            var token = response.Response.ClientNotices.LastOrDefault(notice => notice.Type == ClientNoticeEnum.TokenRefreshed)?.Value;
            if (token != null)
            {
                // The identity manager is resolved only when a token arrives, and this runs for
                // silent calls too, since silent only suppresses the toast.
                _container.Resolve<IVistAUserIdentityManager>().UpdateCurrentToken(token);
            }
            if (response.Response.HasException && !silent)
            {
                // The toast's title is the service type's name, so a failure on
                // IVbecsAuthenticationService shows that name.
                _eventAggregator.GetEvent<AddToastMessageEvent>().Publish(new AddToastMessageEventPayload(
                    new ErrorToastMessage(Guid.NewGuid(), typeof(TService).Name, response.Response.BusinessException.Message), false));
            }
            return response;
        }
    }
}
