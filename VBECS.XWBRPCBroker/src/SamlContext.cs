/*
 * Holds one process-wide SamlTokenProvider, created lazily on the first Instance call with
 * double-checked locking. Later calls return the same context, so the provider's SAML server
 * setting is read only once.
 */
using VBECS.Shared.AppServices;

namespace renrelio.VBECS.XWBRPCBroker
{
    /// <summary>
    /// Singleton access to the <see cref="SamlTokenProvider"/>.
    /// </summary>
    public class SamlContext
    {
        private static volatile SamlContext _internalInstance;

        private static readonly object LocatorLock = new object();

        private SamlContext()
        {
        }

        public static SamlContext Instance()
        {
            // The volatile field lets this lock-free read see a fully built context published by
            // another thread.
            if (_internalInstance != null)
            {
                return _internalInstance;
            }

            lock (LocatorLock)
            {
                if (_internalInstance == null)
                {
                    var context = new SamlContext
                    {
                        SamlTokenProvider = new SamlTokenProvider()
                    };

                    _internalInstance = context;
                }
            }

            return _internalInstance;
        }

        public SamlTokenProvider SamlTokenProvider { get; private set; }
    }
}
