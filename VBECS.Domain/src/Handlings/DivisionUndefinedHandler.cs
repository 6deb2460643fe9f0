/*
 * Reacts to a division being undefined by removing that division from every user the repository
 * lists for it. All the changed users are loaded through one resolved domain session and committed
 * together, so either every removal is saved or, on an exception, none is committed.
 */
using System;
using VBECS.Domain.AppServices;
using VBECS.Domain.Events;
using VBECS.Domain.Helpers.Domain;
using VBECS.Domain.DomainModels.User;
using VBECS.CQRS.Messages;
using VBECS.CQRS.Domain;
using VBECS.Common2.Message;
using VBECS.Domain.RepositoryContracts;
using Unity;
using Microsoft.Practices.ObjectBuilder2;

namespace VBECS.Domain.Handlings
{
    public class DivisionUndefinedHandler : IHandles
    {
        private readonly IVbecsUserRepository _vbecsUserRepository;
        private readonly IUnityContainer _unityContainer;

        public DivisionUndefinedHandler(IVbecsUserRepository vbecsUserRepository, IUnityContainer unityContainer)
        {
            _vbecsUserRepository = vbecsUserRepository;
            _unityContainer = unityContainer;
        }

        public bool CanHandle<T>(T message) where T : IMessage
        {
            // The check uses the generic argument T, not the runtime type of message. A
            // DivisionUndefinedEvent passed as a variable typed IMessage therefore returns false
            // and makes Handle throw.
            Type messageType = typeof(T);
            return typeof(DivisionUndefinedEvent).IsAssignableFrom(messageType);
        }

        public void Handle<T>(T message) where T : IMessage
        {
            if (!CanHandle(message))
            {
                throw new BusinessException(BusinessExceptionEnum.DataMessage, "Invalid Operation", new ArgumentException("Not supported message type", "message"));
            }
            var @event = (CQRS.Events.IEvent)message;

            ISession domainSession = null;

            try
            {
                var affectedUsersIds = _vbecsUserRepository.GetDivisionUsersIds(@event.Id);
                // A null or empty id list skips the session entirely, so nothing is resolved or
                // committed.
                if (affectedUsersIds != null && affectedUsersIds.Count > 0)
                {
                    domainSession = _unityContainer.Resolve<ISession>();
                    affectedUsersIds.ForEach(id =>
                    {
                        var user = domainSession.Get<User>(id);
                        // Each user is passed its own current Version when it is changed.
                        user.RemoveAccessFromUndefinedDivision(@event.Id, user.Version);
                    });
                }
            }
            catch
            {
                // Clearing the session and rethrowing means the Commit below never runs after a
                // failed Get or removal.
                domainSession = null;
                throw;
            }
            // A single commit after the loop covers every user changed above. It is skipped when
            // no session was resolved.
            domainSession?.Commit();
        }
    }
}
