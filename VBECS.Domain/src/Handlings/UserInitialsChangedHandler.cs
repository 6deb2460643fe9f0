/*
 * Enforces unique user initials, ignoring case, when a user's initials change or a user is
 * created. It takes the initials from whichever event arrived, compares them with the initials of
 * every other user, and throws a BusinessException naming the user who already holds them.
 */
using System;
using VBECS.Domain.AppServices;
using VBECS.Domain.Events;
using VBECS.Domain.Helpers.Domain;
using VBECS.Domain.Resources;
using System.Linq;
using VBECS.Domain.DomainModels.User;
using VBECS.CQRS.Messages;
using VBECS.Common2.Dto;
using VBECS.Common2.Message;
using VBECS.Domain.RepositoryContracts;
using VBECS.Common2.Dto.Interfacing;
using VBECS.Common2.Dto.User;

namespace VBECS.Domain.Handlings
{
    public class UserInitialsChangedHandler : IHandles
    {
        private readonly IVbecsUserRepository _vbecsUserRepository;

        public UserInitialsChangedHandler(IVbecsUserRepository vbecsUserRepository)
        {
            _vbecsUserRepository = vbecsUserRepository;
        }
        public bool CanHandle<T>(T message) where T : IMessage
        {
            Type messageType = typeof(T);
            // The check uses the generic argument T, so the caller must pass the concrete event
            // type.
            return typeof(UsersInitialsChangedEvent).IsAssignableFrom(messageType) || typeof(UserCreatedEvent).IsAssignableFrom(messageType);
        }

        public void Handle<T>(T message) where T : IMessage
        {
            if (!CanHandle(message))
            {
                throw new BusinessException(BusinessExceptionEnum.DataMessage, "Invalid Operation", new ArgumentException("Not supported message type", "message"));
            }

            var @event = (CQRS.Events.IEvent)message;
            // Stays null if the event carries no initials, which makes the search below match
            // nothing and lets the event pass.
            string newInitials = null;

            if (@event is UsersInitialsChangedEvent)
            {
                newInitials = ((UsersInitialsChangedEvent)@event).NewUserInitials;
            }

            if (@event is UserCreatedEvent)
            {
                newInitials = ((UserCreatedEvent)@event).Initials;
            }

            // Every user is loaded into memory. A user without UserAttributes is never a match,
            // because its null Initials never equal non-null initials. For example, the new
            // initials "ab" clash with another user's "AB". SingleOrDefault throws
            // InvalidOperationException if two other users already share the initials.
            var existingUser = _vbecsUserRepository.GetUsersForAdministration().ToList().SingleOrDefault(x=>newInitials != null && x.UserAttributes?.Id != @event.Id &&
           string.Equals(x.UserAttributes?.Initials, newInitials, StringComparison.InvariantCultureIgnoreCase));
            if (existingUser != null)
            {
                throw new BusinessException(BusinessExceptionEnum.DataMessage, 
                    string.Format("These initials are already taken by another user: {0}", existingUser.UserAttributes.Name));
            }
        }
    }
}
