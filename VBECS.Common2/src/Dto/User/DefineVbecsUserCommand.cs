/*
 * Command that defines a VBECS user from a VistA user and a Windows principal. It also carries two
 * strings, OverrideInitials and OverrideEmail. The constructor stores all four values as given and
 * does no null checks, so a handler must allow for any of them being null.
 */
using System;
using System.Runtime.Serialization;
using VBECS.Common2.Dto.ClientContext;
using VBECS.Common2.Dto.VistALink;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.User
{
    [DataContract]
    public class DefineVbecsUserCommand : Command
    {
        public DefineVbecsUserCommand(Guid id, byte[] expectedVersion, VistaUserDto vistaUser, PrincipalDto windowsUser, String overrideInitials, String overrideEmail) : base(id, expectedVersion)
        {
            VistaUser = vistaUser;
            WindowsUser = windowsUser;
            OverrideInitials = overrideInitials;
            OverrideEmail = overrideEmail;
        }

        [DataMember]
        public VistaUserDto VistaUser { get; }

        [DataMember]
        public PrincipalDto WindowsUser { get; }

        [DataMember]
        public String OverrideInitials { get; }

        [DataMember]
        public String OverrideEmail { get; }
    }
}
