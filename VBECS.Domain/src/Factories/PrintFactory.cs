/*
 * Lists the names of the printers installed on the machine and caches them in one static array.
 * The first call fills the array under a lock, and later calls return that same shared array.
 */
using System.Drawing.Printing;
using VBECS.Domain.Helpers.Domain;

namespace VBECS.Domain.Factories
{
    public static class PrintersFactory
    {
        
        private static string[] _reportPrinters;

        public static string[] CreateInstalledPrinters()
        {
            // Double-checked locking: the unlocked check skips the lock once the array exists, and
            // the second check inside stops two threads that raced past the first check from both
            // filling it. With no printers installed the array is empty but not null, so the
            // system is not queried again.
            if (_reportPrinters == null)
            {
                lock (Lock)
                {
                    if (_reportPrinters == null)
                    {
                        int count = PrinterSettings.InstalledPrinters.Count;
                        _reportPrinters = new string[count];
                        for (int i = 0; i < count; i++)
                        {
                            _reportPrinters[i] = PrinterSettings.InstalledPrinters[i];
                        }
                    }
                }
            }
            return _reportPrinters;
        }
        
        /// <summary>
        /// The cached list is never refreshed, so printers added after the first call do not
        /// appear.
        /// </summary>
        private static readonly object Lock = new object();
    }
}
