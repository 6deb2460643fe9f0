/*
 * Declares a WCF contract with one operation, which returns the global configuration DTOs for a
 * given application name.
 */
using System;
using System.ServiceModel;
using VBECS.Common2.Dto.GlobalConfiguration;

namespace VBECS.Common2.ServiceContract
{
    [ServiceContract]
    public interface IGlobalConfigurationService : IContract
    {
        [OperationContract]
        GlobalConfigurationDtos GetByApplicationName(String applicationName);
    }
}
