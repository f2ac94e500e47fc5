using AccessibilityAnnouncements;

namespace Accessibility
{
    /// <summary>
    /// The repeat filter under the names its callers use: ShouldAnnounce and TryMarkAnnounced are
    /// both RepeatedTextFilter.TryAccept.
    /// </summary>
    internal sealed class AnnouncementQueue : RepeatedTextFilter
    {
        public bool ShouldAnnounce(int instanceId, string text)
        {
            return TryAccept(instanceId, text);
        }

        public bool TryMarkAnnounced(int instanceId, string text)
        {
            return TryAccept(instanceId, text);
        }
    }
}
