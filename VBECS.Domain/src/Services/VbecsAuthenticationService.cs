/*
 * Reports environment information and logs users in by name. The environment data is put together
 * from the application's global configuration entries, the entry assembly's file, the runtime and
 * OS versions, and the trans factory's database info string. Authenticate looks up the principal
 * for the logon name and bundles it with a fresh copy of that environment data. CheckAccessCore is
 * overridden to return true without calling the base check.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Authentication;
using VBECS.Common2.Dto.ClientContext;
using VBECS.Common2.Dto.User;
using VBECS.Common2.Message;
using VBECS.Common2.ServiceContract;
using VBECS.Domain.AppServices;
using VBECS.Domain.Entities;
using VBECS.Domain.RepositoryContracts;
using VBECS.Domain.TransManager;
using VBECS.Shared.Contracts;
using VBECS.Common2.ClientContext;
using VBECS.Common2.Dto;
using Unity;

namespace VBECS.Domain.Services
{
    public class VbecsAuthenticationService : ServiceBase, IVbecsAuthenticationService
    {
        private readonly IGlobalConfigurationRepository _configurationRepository;
        private readonly IVbecsUserRepository _userRepository;
        private const string CONFIG_KEY_USER_DOMAIN_GROUP_NAME = "VbecsUsersDomainGroupName";
        private readonly ITransFactory _transFactory;

        public VbecsAuthenticationService(IRequestContext requestContext, IUnityContainer container,
            IGlobalConfigurationRepository configurationRepository, IVbecsUserRepository userRepository,
            ITransFactory transFactory) : base(requestContext, container)
        {
            _configurationRepository = configurationRepository;
            _userRepository = userRepository;
            _transFactory = transFactory;
        }


        public DtoGeneric<IVbecsEnvironment> VbecsEnvironmentInfo()
        {
            // The info is available in the global configuration not requireing authentication
            var configurations = _configurationRepository.GetByApplicationName(ApplicationNames.Vbecs);
            // Single throws if the key is missing or appears more than once, so the environment
            // type and user group entries must exist exactly once. The optional keys below use
            // SingleOrDefault with ?. and give null when absent.
            var envType = configurations.Single(x => x.Id.Key == "VbecsEnvironmentType").Value;
            var userGroupName = configurations.Single(x => x.Id.Key == CONFIG_KEY_USER_DOMAIN_GROUP_NAME).Value;
            var fdaUdiGtin = configurations.SingleOrDefault(x => x.Id.Key == "FDA_UDI")?.Value;
            var samlUrl = configurations.SingleOrDefault(x => x.Id.Key == "SAML_URL")?.Value;
            var helpUrl = configurations.SingleOrDefault(x => x.Id.Key == "VbecsAdminHelpFileUrl")?.Value;

            // The entry assembly's CodeBase URI is turned into a local file path. That file's
            // write time becomes the build stamp, and its file version is read below.
            var fileInfo = new FileInfo(new Uri(Assembly.GetEntryAssembly().CodeBase).LocalPath);

            // The database info must contain three '|'-separated parts, which are read by index
            // below. The assert only runs in debug builds.
            var dbInfo = _transFactory.GetEnvironmentInfo().Split('|');
            Debug.Assert(dbInfo.Length == 3, "incorrect response for database information");

            return new DtoGeneric<IVbecsEnvironment>(
                new VbecsEnvironment(userGroupName, envType == "P",
                    fileInfo.LastWriteTime.ToString("yyyy-MM-dd HH:mm"),
                    Environment.OSVersion.ToString(),
                    Environment.Version.ToString(), dbInfo[0], dbInfo[1],
                    dbInfo[2], fdaUdiGtin, FileVersionInfo.GetVersionInfo(fileInfo.FullName).FileVersion,
                    samlUrl, userGroupName, helpUrl));
        }


        public UserAuthenticationResponceDto Authenticate(UserAuthenticationRequestDto request)
        {
            // The principal is fetched with the AppUser role, and the environment info is rebuilt
            // on each call.
            return new UserAuthenticationResponceDto(
                _userRepository.GetUserPrincipal(request.LogonName, UserRoles.AppUser), VbecsEnvironmentInfo().Value);
        }


        public override bool CheckAccessCore()
        {
            return true;
        }
    }
}
