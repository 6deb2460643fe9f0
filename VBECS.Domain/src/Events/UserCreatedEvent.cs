/*
 * Event that creates a user with VistA and network identity, contact details and division roles. A
 * null role list is replaced by an empty one.
 */
using System;
using System.Collections.Generic;
using VBECS.CQRS.Events;
using VBECS.Domain.DomainModels.User;

namespace VBECS.Domain.Events
{
    public class UserCreatedEvent : IEvent
    {
        public UserCreatedEvent(Guid id, DateTimeOffset timeStamp, string vistAUserName, string duz, string initials,
            string userNtLoginId, string name, string email, IList<UserDivisionRole> divisionRoles,
            byte[] rowVersion = null)
        {
            Id = id;
            TimeStamp = timeStamp;
            VistAUserName = vistAUserName;
            UserNTLoginID = userNtLoginId;
            Duz = duz;
            Initials = initials;
            UserNTLoginID = userNtLoginId;
            Name = name;
            Email = email;
            // Replacing null with an empty list lets consumers of DivisionRoles enumerate it
            // without a null check.
            DivisionRoles = divisionRoles ?? new List<UserDivisionRole>();
            // The rowVersion parameter is stored as the event's Version; it defaults to null.
            Version = rowVersion;
        }

        public Guid Id { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
        public byte[] Version { get; set; }

        public IList<UserDivisionRole> DivisionRoles { get; }
        public string Duz { get; }
        public string VistAUserName { get; }
        public string Initials { get; }
        public string UserNTLoginID { get; }
        public string Name { get; }
        public string Email { get;  }
    }
}
