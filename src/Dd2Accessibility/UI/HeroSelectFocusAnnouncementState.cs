/*
 * Holds the single duplicate-announcement tracker shared by the hero portrait and control focus
 * announcers, so both consult and reset the same state.
 */
namespace Dd2Accessibility.UI
{
    public static class HeroSelectFocusAnnouncementState
    {
        private static readonly global::Accessibility.AnnouncementQueue Tracker = new global::Accessibility.AnnouncementQueue();

        public static bool ShouldAnnounce(int focusId, string text)
        {
            return Tracker.ShouldAnnounce(focusId, text);
        }

        public static void Reset()
        {
            Tracker.Reset();
        }
    }
}
