/*
 * Turns toast text into speech text by passing it through TextSanitizer.ForLog.
 */
using Dd2Accessibility.Text;

namespace Dd2Accessibility.UI
{
    public static class ToastSpeechContent
    {
        public static string Build(string text)
        {
            return TextSanitizer.ForLog(text);
        }
    }
}
