/*
 * Immutable holder for installation details, all passed in through one constructor. Unlike the
 * sibling DTOs, it does not derive from DtoBase.
 */
using VBECS.Common2.ClientContext;

namespace VBECS.Common2.Dto.ClientContext
{
    public class VbecsEnvironment : IVbecsEnvironment
    {
        /// <summary>
        /// Arguments are positional and mostly strings, so their order matters.
        /// repositoryVbecsVersion comes before repositoryRevision here, which is the reverse of the
        /// property order. The AD group name arrives twice, as usersAdGroupName and as
        /// usersActiveDirectoryGroupName, and each is stored separately.
        /// </summary>
        public VbecsEnvironment(string usersAdGroupName, bool isProduction, string compileDate, string osVersion,
            string clrVersion, string repositoryEnvironment, string repositoryVbecsVersion, string repositoryRevision,
            string fdaUdi, string buildNumber, string iamUrl, string usersActiveDirectoryGroupName, string adminUserGuideUrl)
        {
            UsersAdGroupName = usersAdGroupName;
            IsProduction = isProduction;
            CompileDate = compileDate;
            OsVersion = osVersion;
            ClrVersion = clrVersion;
            RepositoryEnvironment = repositoryEnvironment;
            RepositoryVbecsVersion = repositoryVbecsVersion;
            RepositoryRevision = repositoryRevision;
            FdaUdi = fdaUdi;
            BuildNumber = buildNumber;
            IamUrl = iamUrl;
            UsersActiveDirectoryGroupName = usersActiveDirectoryGroupName;
            AdminUserGuideUrl = adminUserGuideUrl;
        }

        public string AdminUserGuideUrl { get; }
        public string UsersAdGroupName { get; }
        /// <summary>
        /// IsProduction is the only member that is not a string.
        /// </summary>
        public bool IsProduction { get; }
        public string CompileDate { get; }
        public string OsVersion { get; }
        public string ClrVersion { get; }
        public string RepositoryEnvironment { get; }
        public string RepositoryRevision { get; }
        public string RepositoryVbecsVersion { get; }
        public string FdaUdi { get; }
        public string BuildNumber { get; }
        public string IamUrl { get; }
        public string UsersActiveDirectoryGroupName { get; }
    }
}
