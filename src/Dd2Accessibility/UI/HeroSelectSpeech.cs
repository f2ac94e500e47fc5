/*
 * Builds spoken text for hero select entries from localized strings: a sanitized hero name,
 * wrapped in the roster format for roster slots, plus fixed phrases for an empty roster slot and
 * an unavailable option.
 */
using Dd2Accessibility.Localization;
using Dd2Accessibility.Text;

namespace Dd2Accessibility.UI
{
    public static class HeroSelectSpeech
    {
        public static string FormatHero(string nativeHeroName, bool isRosterSlot)
        {
            string heroName = TextSanitizer.ForLog(nativeHeroName);
            // A blank name after sanitizing yields empty text rather than a roster phrase around
            // nothing.
            if (string.IsNullOrWhiteSpace(heroName))
            {
                return string.Empty;
            }

            return isRosterSlot
                ? Loc.Get("Hero.RosterFormat", heroName)
                : heroName;
        }

        public static string FormatEmptyRosterSlot()
        {
            return Loc.Get("Hero.EmptyRosterSlot");
        }

        public static string FormatUnavailableHeroOption()
        {
            return Loc.Get("Hero.UnavailableOption");
        }
    }
}
