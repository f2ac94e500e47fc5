using System;

namespace AccessibilityAnnouncements
{
    /// <summary>
    /// Drops a repeat: the same object with the same text as the last accepted pair is refused,
    /// while another object or a changed text is accepted and remembered. Reset forgets the pair,
    /// so the next text is accepted again.
    /// </summary>
    internal class RepeatedTextFilter
    {
        private int lastInstanceId;
        private string lastText;

        public bool TryAccept(int instanceId, string text)
        {
            if (lastText != null && instanceId == lastInstanceId && string.Equals(text, lastText, StringComparison.Ordinal))
            {
                return false;
            }

            lastInstanceId = instanceId;
            lastText = text;
            return true;
        }

        public void Reset()
        {
            lastInstanceId = 0;
            lastText = null;
        }
    }

    /// <summary>
    /// The story screens' name for the repeat filter: TryChange is true when the object's text
    /// changed since the last accepted one.
    /// </summary>
    internal sealed class AnnouncementDeduplicator : RepeatedTextFilter
    {
        public bool TryChange(int instanceId, string text)
        {
            return TryAccept(instanceId, text);
        }
    }
}
