using renrelio.vbecs.Common;
using VBECS.Shared.AppServices;

namespace VBECS.Services.Common.AppServices {
    public interface IGlobalContext : Shared.AppServices.IGlobalContext {
        ServiceProperties ServiceProperties { get; }
        renrelio.vbecs.Common.IServer Server { get; }
    }
}
