using Diagnostics;

namespace Dd2Accessibility
{
    /// <summary>
    /// Marks the span in which focus changes are spoken. The speaking itself is done by
    /// FocusSpeaker, called from the selection patches that CorePlugin applies after Initialize and
    /// removes after Shutdown, so this class only records the start and the end in the log.
    /// </summary>
    public static class FocusAnnouncer
    {
        public static void Initialize()
        {
            ModLog.LogNotice("Focus announcer started.");
        }

        public static void Shutdown()
        {
            ModLog.LogNotice("Focus announcer stopped.");
        }
    }
}
