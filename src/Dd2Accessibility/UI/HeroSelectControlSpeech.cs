/*
 * Formats hero select control text for speech, sanitizing game text first. Each method returns
 * empty when there is nothing to say, and callers use that blank result to choose other text.
 */
using Dd2Accessibility.Localization;
using Dd2Accessibility.Text;

namespace Dd2Accessibility.UI
{
    public static class HeroSelectControlSpeech
    {
        /// <summary>
        /// Native label text wins. Without it the fallback key is localized, and with neither the
        /// result is empty.
        /// </summary>
        public static string FormatControl(string nativeText, string fallbackKey)
        {
            string text = TextSanitizer.ForLog(nativeText);
            if (!string.IsNullOrWhiteSpace(text))
            {
                return text;
            }

            if (string.IsNullOrWhiteSpace(fallbackKey))
            {
                return string.Empty;
            }

            return Loc.Get(fallbackKey);
        }

        /// <summary>
        /// A blank name gives empty, which lets callers detect that no loadout name was found.
        /// </summary>
        public static string FormatPartyLoadout(string nativeName)
        {
            string name = TextSanitizer.ForLog(nativeName);
            if (string.IsNullOrWhiteSpace(name))
            {
                return string.Empty;
            }

            return Loc.Get("party_loadout_label", name);
        }

        /// <summary>
        /// All three parts must be non-blank. The separator is inserted as given, without
        /// sanitizing, so the result reads action, separator, name.
        /// </summary>
        public static string FormatPartyLoadoutAction(string nativeAction, string nativeName, string nativeSeparator)
        {
            string action = TextSanitizer.ForLog(nativeAction);
            string name = TextSanitizer.ForLog(nativeName);
            if (string.IsNullOrWhiteSpace(action)
                || string.IsNullOrWhiteSpace(name)
                || string.IsNullOrWhiteSpace(nativeSeparator))
            {
                return string.Empty;
            }

            return action + nativeSeparator + name;
        }
    }
}
