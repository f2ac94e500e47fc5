/*
 * Formats speech for another option group, selected by its own string-table constant. It reuses
 * the toggle format of the controls group. A second value kind speaks a label with a supplied text
 * value, which is sanitized and must be non-blank. Any other kind, or a failed check, returns
 * false with an empty speech string.
 */
using App.Text;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Text;
using System;

namespace Dd2Accessibility.UI;

public static class OptionsGameOptionSpeech
{
    public static bool TryFormat(
        string optionGroupName,
        string valueKind,
        string label,
        string valueText,
        bool toggleValue,
        out string speech)
    {
        speech = string.Empty;
        if (!string.Equals(optionGroupName, StringTable.aEe(), StringComparison.Ordinal))
        {
            return false;
        }

        string safeLabel = TextSanitizer.ForLog(label);
        if (string.IsNullOrWhiteSpace(safeLabel))
        {
            return false;
        }

        if (string.Equals(valueKind, StringTable.ada(), StringComparison.Ordinal))
        {
            string valueTextEn = Loc.Get(toggleValue ? StringTable.RW() : StringTable.Rv());
            speech = Loc.Get(StringTable.adB(), safeLabel, valueTextEn);
            return true;
        }

        if (string.Equals(valueKind, StringTable.aEF(), StringComparison.Ordinal))
        {
            // A value that sanitizes to blank fails the whole format rather than speaking the
            // label alone.
            string safeValue = TextSanitizer.ForLog(valueText);
            if (string.IsNullOrWhiteSpace(safeValue))
            {
                return false;
            }

            speech = Loc.Get(StringTable.aEf(), safeLabel, safeValue);
            return true;
        }

        return false;
    }
}
