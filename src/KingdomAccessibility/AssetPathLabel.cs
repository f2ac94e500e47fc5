using System;
using App.Text;
using Assets.Code.Skill;
using Assets.Code.UI.Active.Widgets;
using Assets.Code.UI.Inventory.Widgets;
using Assets.Code.UI.Inn;
using Assets.Code.UI.RunLog;
using Assets.Code.UI.RunLog.Widgets;
using Assets.Code.UI.Widgets;
using Diagnostics;
using Dd2Accessibility.Localization;

namespace KingdomAccessibility
{
    /// <summary>
    /// Converts an internal Inn category semantic identifier into player-facing language.
    /// </summary>
    internal static class AssetPathLabel
    {
        /// <summary>Entry point for a category label/value id.</summary>
        public static string GetLocalizedLabel(string source)
        {
            // Null, empty or blank input gives an empty string.
            string trimmed = source?.Trim();

            if (string.IsNullOrWhiteSpace(trimmed))
                return string.Empty;

            // Uses the part after the last slash; a trailing slash keeps the whole string.
            // "a/b/f2" gives "f2".
            int slash = trimmed.LastIndexOf('/');
            string name = slash >= 0 && slash + 1 < trimmed.Length
                ? trimmed.Substring(slash + 1)
                : trimmed;
            string localized = Loc.Get(StringTable.XR() + name);

            // Missing localization gives back its key, leaving all natural names available as fallback.
            if (!localized.StartsWith(StringTable.XR()))
                return localized;

            // A name like "f2" is spoken in capitals as "F2"; a single letter is capitalized, and
            // other names are returned unchanged.
            if (name.Length > 1 && name[0] == 'f' && char.IsDigit(name[1]))
                return name.ToUpperInvariant();

            return name.Length == 1 ? name.ToUpperInvariant() : name;
        }
    }
}
