/*
 * Formats one graphics option into localized speech. TryFormat rejects any other group name and
 * any label that is blank after TextSanitizer.ForLog. It then branches on the value kind: toggle
 * state, clamped percentage, fixed-format number, or free text. Unknown kinds and blank text
 * values return false with speech left empty.
 */
using App.Text;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Text;
using System;
using System.Globalization;

namespace Dd2Accessibility.UI {
    public static class OptionsGraphicsOptionSpeech {
        public static bool TryFormat(
            string optionGroupName,
            string valueKind,
            string label,
            string valueText,
            float numericValue,
            bool toggleValue,
            out string speech) {
            speech = string.Empty;
            // The comparison is ordinal, so the group name must match the key exactly, case
            // included.
            if (!string.Equals(optionGroupName, StringTable.CachedText3149(), StringComparison.Ordinal)) {
                return false;
            }

            string safeLabel = TextSanitizer.ForLog(label);
            if (string.IsNullOrWhiteSpace(safeLabel)) {
                return false;
            }

            if (string.Equals(valueKind, StringTable.CachedText3069(), StringComparison.Ordinal)) {
                string state = Loc.Get(toggleValue ? StringTable.CachedText1812() : StringTable.CachedText1811());
                speech = Loc.Get(StringTable.CachedText3070(), safeLabel, state);
                return true;
            }

            if (string.Equals(valueKind, StringTable.CachedText3150(), StringComparison.Ordinal)) {
                // Example: 0.125 becomes 12.5 and rounds away from zero to 13; 1.4 clamps to 100
                // and -0.2 clamps to 0.
                int percent = (int)Math.Round(NormalizeNullableSlider(numericValue) * 100.0f, MidpointRounding.AwayFromZero);
                speech = Loc.Get(StringTable.CachedText3068(), safeLabel, percent);
                return true;
            }

            if (string.Equals(valueKind, StringTable.CachedText3151(), StringComparison.Ordinal)) {
                // Invariant culture keeps the decimal separator fixed whatever the system locale.
                speech = Loc.Get(StringTable.CachedText3131(), safeLabel, numericValue.ToString(StringTable.CachedText908(), CultureInfo.InvariantCulture));
                return true;
            }

            if (string.Equals(valueKind, StringTable.CachedText3130(), StringComparison.Ordinal)
                || string.Equals(valueKind, StringTable.CachedText3152(), StringComparison.Ordinal)) {
                string safeValue = TextSanitizer.ForLog(valueText);
                if (string.IsNullOrWhiteSpace(safeValue)) {
                    return false;
                }

                speech = Loc.Get(StringTable.CachedText3131(), safeLabel, safeValue);
                return true;
            }

            // Any other value kind is rejected.
            return false;
        }

        /// <summary>
        /// Clamps to the range 0 to 1 inclusive.
        /// </summary>
        private static float NormalizeNullableSlider(float value) {
            if (value < 0.0f) {
                return 0.0f;
            }

            if (value > 1.0f) {
                return 1.0f;
            }

            return value;
        }
    }
}
