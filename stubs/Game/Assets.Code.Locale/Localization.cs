// Stand-in for the game's localization table, written from the add-on's callers.
using System.Collections.Generic;
using Assets.Code.Utils;

namespace Assets.Code.Locale
{
    /// <summary>
    /// Texts per key (each key may carry several variants); a key with no text comes back as the key.
    /// </summary>
    public class Localization : Singleton<Localization>
    {
        public readonly Dictionary<string, List<string>> m_localizedStrings = new Dictionary<string, List<string>>();

        public string GetString(string key, bool isGendered = false)
        {
            return TryGetString(key, isGendered);
        }

        public string TryGetString(string key, bool isGendered = false, bool showMissingKeyWarning = true)
        {
            if (key != null && m_localizedStrings.TryGetValue(key, out List<string> texts) && texts.Count > 0)
            {
                return texts[0];
            }

            return key;
        }

        public List<string> GetLocalizedStrings(string key)
        {
            if (key != null && m_localizedStrings.TryGetValue(key, out List<string> texts))
            {
                return texts;
            }

            return new List<string>();
        }
    }
}
