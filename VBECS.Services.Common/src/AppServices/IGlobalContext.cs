/*
 * Extends the shared global context contract with this service's properties and its server.
 */
using renrelio.vbecs.Common;
using VBECS.Shared.AppServices;

namespace VBECS.Services.Common.AppServices {
    public interface IGlobalContext : Shared.AppServices.IGlobalContext {
        ServiceProperties ServiceProperties { get; }
        IServer Server { get; }
    }
}
