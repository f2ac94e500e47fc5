using AccessibilityAnnouncements;
using Dd2Accessibility.Text;

namespace Dd2Accessibility.UI
{
    /// <summary>
    /// Decides whether a shown subtitle is spoken: its sanitized text is, unless it is blank or
    /// the same as the subtitle spoken last. Reset, on hide, lets the same line speak again.
    /// </summary>
    internal sealed class SubtitleSpeechDecision : RepeatedTextFilter
    {
        public bool ShouldSpeak(string text, out string speech)
        {
            speech = TextSanitizer.ForLog(text);
            return !string.IsNullOrWhiteSpace(speech) && TryAccept(0, speech);
        }
    }
}
