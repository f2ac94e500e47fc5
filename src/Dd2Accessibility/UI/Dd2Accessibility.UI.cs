/*
 * Turns one option's group name, type name, label and value into speech. Only a matching group
 * name and a non-blank sanitized label can produce speech: a slider type gives the label with a
 * percentage, and a toggle type gives the label with a localized state chosen by the toggle value.
 */
using System;
using App.Text;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Text;

namespace Dd2Accessibility.UI
{
    public static class OptionsAudioOptionSpeech
    {
        /// <summary>
        /// Name checks are ordinal and so case-sensitive; on any mismatch speech stays empty and
        /// the result is false.
        /// </summary>
        public static bool TryFormat(string optionGroupName, string optionTypeName, string label,
            float sliderValue, bool toggleValue, out string speech)
        {
            speech = string.Empty;
            if (!string.Equals(optionGroupName, StringTable.aDZ(), StringComparison.Ordinal))
            {
                return false;
            }

            string safeLabel = TextSanitizer.ForLog(label);
            if (string.IsNullOrWhiteSpace(safeLabel))
            {
                return false;
            }

            if (string.Equals(optionTypeName, StringTable.aDz(), StringComparison.Ordinal))
            {
                // For example, 0.625 becomes 62.5 and rounds away from zero to 63, while 1.3
                // clamps to 100 and -0.2 clamps to 0.
                int percent = (int)Math.Round((double)(Clamp01(sliderValue) * 100f), MidpointRounding.AwayFromZero);
                speech = Loc.Get(StringTable.adA(), new object[] { safeLabel, percent });
                return true;
            }

            if (string.Equals(optionTypeName, StringTable.ada(), StringComparison.Ordinal))
            {
                string stateKey = toggleValue ? StringTable.RW() : StringTable.Rv();
                string state = Loc.Get(stateKey);
                speech = Loc.Get(StringTable.adB(), new object[] { safeLabel, state });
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
}
