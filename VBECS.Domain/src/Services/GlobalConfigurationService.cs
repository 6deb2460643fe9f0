/*
 * Reads every configuration entry stored for one application name and returns them as DTOs.
 * AutoMapper's static Mapper does the conversion, using the configuration that
 * InProcCommandDispatcher installs in its static constructor.
 */
using AutoMapper;
using System.Collections.Generic;
using VBECS.Common2.Dto.GlobalConfiguration;
using VBECS.Common2.ServiceContract;
using VBECS.Domain.AppServices;
using VBECS.Domain.Entities;
using VBECS.Domain.RepositoryContracts;
using GlobalConfiguration = VBECS.Domain.Entities.GlobalConfiguration;
using Unity;

namespace VBECS.Domain.Services
{
    public class GlobalConfigurationService : ServiceBase, IGlobalConfigurationService
    {
        private readonly IGlobalConfigurationRepository _configurationRepository;

        public GlobalConfigurationService(IRequestContext requestContext, IUnityContainer container, IGlobalConfigurationRepository configurationRepository)
            : base(requestContext, container)
        {
            _configurationRepository = configurationRepository;
        }

        public GlobalConfigurationDtos GetByApplicationName(string applicationName)
        {
            return entity_to_dtos(_configurationRepository.GetByApplicationName(applicationName));
        }

        private static GlobalConfigurationDtos entity_to_dtos(IList<GlobalConfiguration> items)
        {
            var result = new GlobalConfigurationDtos();

            result.GlobalConfigurations = new List<GlobalConfigurationDto>();

            // The list is converted in a single Map call from GlobalConfiguration to
            // GlobalConfigurationDto. An empty input gives an empty list.
            result.GlobalConfigurations = Mapper.Map<IEnumerable<GlobalConfiguration>, List<GlobalConfigurationDto>>(items);

            return result;
        }
    }
}
