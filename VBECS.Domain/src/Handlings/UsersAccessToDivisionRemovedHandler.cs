using System;
using System.Linq;
using VBECS.Domain.Events;
using VBECS.CQRS.Events;
using VBECS.CQRS.Messages;
using VBECS.Domain.RepositoryContracts;
using VBECS.Domain.Helpers.Domain;
using VBECS.Common2.Dto.User;
using VBECS.Common2.Message;

namespace VBECS.Domain.Handlings
{
    /// <summary>
    /// We must have at least one Administrator on a division.  If that is their only role, we cannot allow them to be removed.
    /// </summary>
    public class UsersAccessToDivisionRemovedHandler : IHandles
    {
        private readonly IDivisionRepository _divisionRepository;

        public UsersAccessToDivisionRemovedHandler(IDivisionRepository divisionRepository)
        {
            _divisionRepository = divisionRepository;
        }

        /// <summary>
        /// Indicates whether the implementing handler can handle the message.
        /// </summary>
        /// <typeparam name="T">Type of the message being tested.</typeparam>
        /// <param name="message">Instance of a message.</param>
        public bool CanHandle<T>(T message) where T : IMessage
        {
            // Tests the compile-time type T, not the runtime type of message, so a matching event
            // passed as a base type such as IEvent is not handled.
            Type messageType = typeof(T);
            return typeof(UsersAccessToDivisionRemovedEvent).IsAssignableFrom(messageType)
                || typeof(UsersDivisionRoleChangedEvent).IsAssignableFrom(messageType);  // a downgrade in permissions
        }

        /// <summary>
        /// Handles an instance of a message.
        /// </summary>
        /// <param name="message">Instance of a message.</param>
        /// <exception cref="BusinessException"> thrown if the user's role changed, but there is only one Level 6 user</exception>
        public void Handle<T>(T message) where T : IMessage
        {
            // Handle can be called without going through the bus, so the message type is checked
            // again here.
            if (!CanHandle<T>(message))
            {
                throw new BusinessException(BusinessExceptionEnum.Exception, "Invalid Operation", new ArgumentException("Not supported message type", "message"));
            }

            IEvent @event = message as IEvent;

            // Only removal events carry Force; a role change can never bypass the rule.
            if (  // give the user an option to bypass this rule
                message is UsersAccessToDivisionRemovedEvent
                && ((UsersAccessToDivisionRemovedEvent)@event).Force)
            {
                return;
            }

            Guid divisionId = Guid.Empty;
            UserRoleTypeEnum userRole = UserRoleTypeEnum.Administrator;
            if (@event is UsersAccessToDivisionRemovedEvent)
            {
                divisionId = ((UsersAccessToDivisionRemovedEvent)@event).DivisionId;
                userRole = ((UsersAccessToDivisionRemovedEvent)@event).OldRole;  // used when removing access
            }
            if (@event is UsersDivisionRoleChangedEvent)
            {
                divisionId = ((UsersDivisionRoleChangedEvent)@event).DivisionId;
                userRole = ((UsersDivisionRoleChangedEvent)@event).OldRole;  // used when changing permissions
            }

            // A user who was not an Administrator cannot lower the Administrator count, so there
            // is nothing to check.
            if (userRole != UserRoleTypeEnum.Administrator) return;  // we only care if this user is an Administrator

            var division = _divisionRepository.GetDivisionForAdministration(divisionId);

            // Throws when no loaded division user holds the Administrator role, including when the
            // user list is empty.
            if (division.DivisionAtributes.VbecsDivisionFields.DivisionUsers.All(u => u.RoleType != UserRoleTypeEnum.Administrator))
            {
                throw new BusinessException(BusinessExceptionEnum.Exception, $"You cannot remove the only Level 6 (Administrator/Supervisor) user from {division.DivisionAtributes.VbecsDivisionFields.VistADivisionNameOffline}");
            }
        }
    }
}
