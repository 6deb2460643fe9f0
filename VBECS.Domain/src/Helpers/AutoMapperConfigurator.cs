/*
 * Sets up AutoMapper's static Mapper with the maps that turn domain entities and interfacing read
 * models into their DTOs, then validates them. Maps are declared inside one Initialize call, and
 * AssertConfigurationIsValid must run after it, checking every map defined there.
 */
using AutoMapper;
using VBECS.Domain.Entities;
using VBECS.Common2.Dto.GlobalConfiguration;
using VBECS.Common2.Dto.Interfacing;
using VBECS.Domain.ReadModels.Interfacing;
using VBECS.Common2.Dto.VbecsEndPoint;

namespace VBECS.Domain.Helpers
{
    public class AutoMapperConfigurator
    {
        public static void Install()
        {
            Mapper.Initialize(cfg =>
            {
                // ApplicationName and Key live on the composite Id, so they need explicit source
                // paths.
                cfg.CreateMap<GlobalConfiguration, GlobalConfigurationDto>()
                    .ForMember(d => d.ApplicationName, opt => opt.MapFrom(src => src.Id.ApplicationName))
                    .ForMember(d => d.Key, opt => opt.MapFrom(src => src.Id.Key));

                cfg.CreateMap<VbecsEndPoint, VbecsEndPointDto>();

                // This map lets the Hl7Service map below build DataTransmissionControls by casting
                // the service itself to IDataTransmissionControl.
                cfg.CreateMap<IDataTransmissionControl, DataTransmissionControls>();  
                // Type is a fixed value per source class. The VistALink map ignores
                // DataTransmissionControls and AlertsEmail, so validation does not fail on them.
                cfg.CreateMap<VistALinkService, ServiceAdminDto>()
                    .ForMember(dest => dest.Type, opt => opt.MapFrom(src => InterfacingTypeEnum.VistALinkService))
                    .ForMember(dest => dest.PortNumber, opt => opt.MapFrom(src => src.EndPoint.PortNumber))
                    .ForMember(dest => dest.DataTransmissionControls, opt => opt.Ignore())
                    .ForMember(dest => dest.AlertsEmail, opt => opt.Ignore());

                cfg.CreateMap<Hl7Service, ServiceAdminDto>()
                    .ForMember(dest => dest.PortNumber, opt => opt.MapFrom(src => src.EndPoint.PortNumber))
                    .ForMember(dest => dest.DataTransmissionControls, opt => opt.MapFrom(src => (IDataTransmissionControl)src))
                    .ForMember(dest => dest.Type, opt => opt.MapFrom(src => InterfacingTypeEnum.Hl7Service));

                cfg.CreateMap<ReadModels.Interfacing.ExternalHl7Attributes, VBECS.Common2.Dto.Interfacing.ExternalHl7Attributes>();
                cfg.CreateMap<ReadModels.Interfacing.ExternalVistALinkAttributes, VBECS.Common2.Dto.Interfacing.ExternalVistALinkAttributes>();
                // Only one of the two `as` casts can match the ExternalAttributes instance. The
                // other yields null, so only the matching DTO property is filled.
                cfg.CreateMap<InterfaceAdmin, InterfaceAdminDto>()
                    .ForMember(dest => dest.ExternalVistALinkAttributes, opt => opt.MapFrom(src => src.ExternalAttributes as ReadModels.Interfacing.ExternalVistALinkAttributes))
                    .ForMember(dest => dest.ExternalHl7Attributes, opt => opt.MapFrom(src => src.ExternalAttributes as ReadModels.Interfacing.ExternalHl7Attributes));
            });

            // Throws at startup if any destination member in these maps has neither a matching
            // source nor an explicit rule.
            Mapper.AssertConfigurationIsValid();
        }
    }
}
