using AccessibilityAnnouncements;

namespace AltarAccessibility
{
    /// <summary>
    /// The character sheet's name for the repeat filter: ShouldAnnounce is true unless the same
    /// object brings the same text again; Clear forgets the last one.
    /// </summary>
    internal sealed class SelectionTracker : RepeatedTextFilter
    {
        public bool ShouldAnnounce(int instanceId, string text)
        {
            return TryAccept(instanceId, text);
        }

        public void Clear()
        {
            Reset();
        }
    }
}
