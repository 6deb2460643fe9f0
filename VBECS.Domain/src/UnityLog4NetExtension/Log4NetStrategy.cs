using Unity.Builder;
using Unity.Strategies;

namespace VBECS.Domain.UnityLog4NetExtension
{
    public class Log4NetStrategy : BuilderStrategy
    {
        /// <summary>
        /// Replaces the build result of a log4net.ILog with a logger named
        /// after the type that is being built with it.
        ///
        /// The top of the type stack exposed by ICreationStackTrackerPolicy
        /// is the type currently being built. If it's an ILog, the item
        /// below it is the type the logger is injected into.
        /// </summary>
        /// <param name="context"></param>
        public override void PreBuildUp(ref BuilderContext context)
        {
            // The policy is expected to be registered. The cast and the TypeStack access fail if
            // the container does not provide one.
            ICreationStackTrackerPolicy creationStackTrackerPolicy = (ICreationStackTrackerPolicy)context.Get(null, typeof(ICreationStackTrackerPolicy));

            // the top item must be the log4net.ILog, the one below it is the desired logger's type
            if (creationStackTrackerPolicy.TypeStack.Count >= 2 &&
                creationStackTrackerPolicy.TypeStack.Peek(0) == typeof(log4net.ILog))
            {
                var loggerType = creationStackTrackerPolicy.TypeStack.Peek(1);
                // Setting Existing and BuildComplete ends the build here, so later strategies
                // never construct the ILog themselves.
                context.Existing = log4net.LogManager.GetLogger(loggerType);
                context.BuildComplete = true;
            }

            base.PreBuildUp(ref context);
        }
    }
}
