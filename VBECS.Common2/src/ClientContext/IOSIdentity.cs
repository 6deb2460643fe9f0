/*
 * Exposes the operating-system logon name of the user running the client.
 */
using System;

namespace VBECS.Common2.ClientContext
{
    public interface IOSIdentity
    {
        String LogonUserName { get; }
    }
}
