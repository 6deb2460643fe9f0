/*
 * Exposes HL7 service settings as static properties. Each access asks the global context's
 * settings reader again for the named key under the HL7 service application, and nothing is stored
 * in this class, so a read can fail or change whenever the reader does.
 */
using VBECS.Shared.AppServices;
using VBECS.Shared.Contracts;

namespace VBECS.Services.Common {
    public class Hl7ServerParameterNames {
        public static string VBECS_EmailAlertAddress => GlobalContext.Instance().AppSettingsReader.GetValue<string>(ApplicationNames.Hl7Service, "VBECS_EmailAlertAddress");
        public static int VBECS_AckTimeout => GlobalContext.Instance().AppSettingsReader.GetValue<int>(ApplicationNames.Hl7Service, "VBECS_AckTimeout");
        public static int VBECS_ReTransmitAttempts => GlobalContext.Instance().AppSettingsReader.GetValue<int>(ApplicationNames.Hl7Service, "VBECS_ReTransmitAttempts");
        public static int VBECS_EndPoint => GlobalContext.Instance().AppSettingsReader.GetValue<int>(ApplicationNames.Hl7Service, "VBECS_EndPoint");
    }
}
