/*
 * Latch sets a flag and logs a debug notice only when the flag was unset; Unlatch clears it, so
 * the next Latch logs again.
 */
using App.Text;

namespace Diagnostics
{
    internal static class SessionGuard
    {
        private static bool _latched;

        public static void Latch()
        {
            if (_latched)
                return;

            _latched = true;
            ModLog.LogNotice(StringTable.SessionGuardLatched());
        }

        public static void Unlatch()
        {
            _latched = false;
        }
    }
}
