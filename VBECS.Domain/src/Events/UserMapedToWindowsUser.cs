/*
 * Links a user Id to a Windows logon. The event carries the logon, the user name, an optional
 * email and a TimeStamp, all of which the caller supplies.
 */
using System;
using VBECS.CQRS.Events;

namespace VBECS.Domain.Events
{
    public class UserMapedToWindowsUser : IEvent
    {
        public UserMapedToWindowsUser(Guid id, string logonId, string vbecsUserName, string userEmail, DateTimeOffset timeStamp, byte[] version)
        {
            // A null or empty logonId or vbecsUserName throws ArgumentNullException before any
            // property is set. userEmail is not checked and may be null or empty.
            if (string.IsNullOrEmpty(logonId))
            {
                throw new ArgumentNullException("logonId");
            }

            if (string.IsNullOrEmpty(vbecsUserName))
            {
                throw new ArgumentNullException("vbecsUserName");
            }

            Id = id;
            Version = version;
            TimeStamp = timeStamp;

            LogonId = logonId;
            VbecsUserName = vbecsUserName;
            UserEmail = userEmail;
        }

        public string LogonId { get; set; }
        /// <summary>
        /// Private setters fix the name and email after construction, while LogonId keeps a public
        /// setter.
        /// </summary>
        public string VbecsUserName { get; private set; }
        public string UserEmail { get; private set; }

        #region IEvent Members

        public Guid Id { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
        public byte[] Version { get; set; }

        #endregion
    }
}
