/*
 * Formats speech for an input-group option. The group name must equal a string-table constant
 * (ordinal), and the sanitized label must be non-blank. The type name then selects a slider format
 * with a percentage or a toggle format with a localized on/off word. Every other type returns
 * false with an empty speech string.
 */
using App.Text;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Text;
using System;

namespace Dd2Accessibility.UI;

public static class OptionsControlsOptionSpeech
{
    public static bool TryFormat(
        string optionGroupName,
        string optionTypeName,
        string label,
        float sliderValue,
        bool toggleValue,
        out string speech)
    {
        speech = string.Empty;
        if (!string.Equals(optionGroupName, StringTable.adJ(), StringComparison.Ordinal))
        {
            return false;
        }

        // The label goes through TextSanitizer.ForLog; a blank result rejects the option.
        string safeLabel = TextSanitizer.ForLog(label);
        if (string.IsNullOrWhiteSpace(safeLabel))
        {
            return false;
        }

        if (string.Equals(optionTypeName, StringTable.aDz(), StringComparison.Ordinal))
        {
            // The value is clamped to 0–1, scaled to percent, and rounded half away from zero. For
            // example, 0.125 gives 12.5 and then 13; 1.3 gives 100; -0.2 gives 0.
            int percent = (int)Math.Round(Clamp01(sliderValue) * 100f, MidpointRounding.AwayFromZero);
            speech = Loc.Get(StringTable.adA(), safeLabel, percent);
            return true;
        }

        if (string.Equals(optionTypeName, StringTable.ada(), StringComparison.Ordinal))
        {
            string valueText = Loc.Get(toggleValue ? StringTable.RW() : StringTable.Rv());
            speech = Loc.Get(StringTable.adB(), safeLabel, valueText);
            return true;
        }

        return false;
    }

    private static float Clamp01(float value)
    {
        if (value < 0f)
        {
            return 0f;
        }

        if (value > 1f)
        {
            return 1f;
        }

        return value;
    }
}
