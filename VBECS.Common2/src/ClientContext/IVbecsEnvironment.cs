/*
 * Read-only description of the running installation: build and repository details, runtime and OS
 * versions, a production flag, related URLs and the Active Directory group names used for users.
 */
using System;

namespace VBECS.Common2.ClientContext
{
    public interface IVbecsEnvironment
    {
        string AdminUserGuideUrl { get; }
        string UsersAdGroupName { get; }
        Boolean IsProduction { get; }
        String CompileDate { get; }
        String OsVersion { get; }
        String ClrVersion { get; }
        String RepositoryEnvironment { get; }
        String RepositoryRevision { get; }
        String RepositoryVbecsVersion { get; }
        String FdaUdi { get; }
        String BuildNumber { get; }
        string IamUrl { get; }
        string UsersActiveDirectoryGroupName { get; }
    }
}
