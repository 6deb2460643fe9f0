using VBECS.Common2.ClientContext;

namespace VBECS.Domain.AppServices
{
    /// <summary>
    /// What one service call knows of its caller, and where it leaves its warnings and client notices
    /// </summary>
    public interface IRequestContext
    {
        IUserContext UserContext { get; }

        IBusinessNotifier Notifier { get; }
    }

    /// <summary>
    /// Both values are stored as given, without null checks, and cannot be replaced after
    /// construction.
    /// </summary>
    public class RequestContext : IRequestContext
    {
        public RequestContext(IUserContext userContext, IBusinessNotifier notifier)
        {
            UserContext = userContext;
            Notifier = notifier;
        }

        public IUserContext UserContext { get; }

        public IBusinessNotifier Notifier { get; }
    }
}
