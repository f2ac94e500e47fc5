using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Diagnostics;
using Newtonsoft.Json;

namespace Dd2Accessibility.Localization
{
    /// <summary>
    /// Resolves localization keys to the current language's text. Each language's table ships
    /// inside the assembly as a flat JSON resource, Localization/&lt;language&gt;.json
    /// ({"key": "text"}); a language without a table uses the English one, and a key without
    /// text comes back as the key itself.
    /// </summary>
    public static partial class Loc
    {
        private const string DefaultLanguage = "en";
        private static string _language;
        private static Dictionary<string, string> _texts = new Dictionary<string, string>();

        public static void Initialize(string language)
        {
            Load(language);
        }

        /// <summary>
        /// Loads the table again only when the language differs from the current one.
        /// </summary>
        public static void SetLanguage(string language)
        {
            if (language != _language)
            {
                Load(language);
            }
        }

        /// <summary>
        /// The key's text formatted with the arguments (string.Format); with no arguments the text
        /// is returned as it stands.
        /// </summary>
        public static string Get(string key, params object[] args)
        {
            string text = Str(key);
            return args.Length == 0 ? text : string.Format(text, args);
        }

        /// <summary>
        /// The key's text, unformatted, or the key itself when the table has none.
        /// </summary>
        public static string Str(string key)
        {
            return key != null && _texts.TryGetValue(key, out string text) ? text : key;
        }

        private static void Load(string language)
        {
            _language = language;
            _texts = LoadTable(language);
            if (_texts == null)
            {
                ModLog.LogNotice("Localization: no table for '" + language + "', using " + DefaultLanguage + ".");
                _texts = LoadTable(DefaultLanguage);
            }
        }

        private static Dictionary<string, string> LoadTable(string language)
        {
            Assembly assembly = typeof(Loc).Assembly;
            string suffix = ".Localization." + language + ".json";
            foreach (string name in assembly.GetManifestResourceNames())
            {
                if (name.EndsWith(suffix, StringComparison.Ordinal))
                {
                    using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
                    {
                        return JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd());
                    }
                }
            }

            return null;
        }
    }
}
