/*
 * Carries a user's new VistA user name as a get-only string. The constructor does not check the
 * value, and TimeStamp stays at its default until assigned.
 */
using System;
using VBECS.CQRS.Events;

namespace VBECS.Domain.Events
{
    public class VistAUserNameChanged : IEvent
    {
        public VistAUserNameChanged(Guid id, string newVistAUserName, byte[] version)
        {
            Id = id;
            NewVistAUserName = newVistAUserName;
            Version = version;
        }

        #region IEvent Members

        public Guid Id { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
        public byte[] Version { get; set; }

        #endregion

        public string NewVistAUserName { get; }
    }
}
