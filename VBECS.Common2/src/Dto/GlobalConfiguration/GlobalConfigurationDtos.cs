/*
 * Wraps a list of GlobalConfigurationDto entries as one DtoBase message; the list starts null.
 */
using System.Collections.Generic;
using VBECS.Common2.Message;

namespace VBECS.Common2.Dto.GlobalConfiguration
{
    public class GlobalConfigurationDtos : DtoBase
    {
        public List<GlobalConfigurationDto> GlobalConfigurations { get; set; }
    }
}
