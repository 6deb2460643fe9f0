/*
 * Declares the contract for processing an event from string arguments into a string result.
 */
namespace VBECS.Services.Common.AppServices {
    public interface IEventProcessor {
        string Process(string[] args);
    }
}
