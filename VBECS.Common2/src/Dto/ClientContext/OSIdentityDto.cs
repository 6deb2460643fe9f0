/*
 * Serializable snapshot of an OS identity that copies only the logon user name.
 */
using System;
using VBECS.Common2.ClientContext;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.ClientContext
{
    public class OSIdentityDto : DtoBase, IOSIdentity
    {
        public OSIdentityDto(IOSIdentity osIdentity)
        {
            LogonUserName = osIdentity.LogonUserName;
        }

        public String LogonUserName { get; }
    }
}
