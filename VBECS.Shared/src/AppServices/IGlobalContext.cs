/*
 * Gives access to the settings reader of the running application.
 */
namespace VBECS.Shared.AppServices {
    public interface IGlobalContext {
        AppSettingsReader AppSettingsReader { get; }
    }
}
