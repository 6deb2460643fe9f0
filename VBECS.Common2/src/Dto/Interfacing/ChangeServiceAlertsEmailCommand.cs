/*
 * Command carrying the alerts email address a service should use; the address is stored as given
 * and is not checked for format.
 */
using System;
using System.Runtime.Serialization;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.Interfacing
{
    [DataContract]
    public class ChangeServiceAlertsEmailCommand : Command
    {
        public ChangeServiceAlertsEmailCommand(Guid id, byte[] expectedVersion, string newAlertsEmail) : base(id, expectedVersion)
        {
            NewAlertsEmail = newAlertsEmail;
        }

        [DataMember]
        public string NewAlertsEmail { get; }
    }
}
