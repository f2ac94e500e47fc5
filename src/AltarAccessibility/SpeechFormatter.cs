/*
 * Builds the spoken strings for skill tooltip content by filling localized templates. Each input
 * first passes through TextSanitizer.ForLog, and a blank result is replaced by a localized
 * fallback, so headings and names are never blank when templated. FormatWithDetails joins detail
 * parts with a localized separator but drops any part that ends a sentence. The numeric formatters
 * switch to a longer template when a slot change is present.
 */
using Dd2Accessibility.Localization;
using Dd2Accessibility.Text;
using System;

namespace AltarAccessibility
{
    internal static class SpeechFormatter
    {
        public static string FormatValue(string heading)
        {
            var sanitizedHeading = TextSanitizer.ForLog(heading);
            if (string.IsNullOrWhiteSpace(sanitizedHeading))
            {
                sanitizedHeading = Loc.Get(Loc.Keys.SKILL_TOOLTIP_FALLBACK);
            }

            return Loc.Get(Loc.Keys.SKILL_TOOLTIP_SPEECH, sanitizedHeading);
        }

        public static string FormatLabel(string heading)
        {
            var sanitizedHeading = SanitizeIdentity(heading, Loc.Keys.SKILL_TOOLTIP_FALLBACK);
            return Loc.Get(Loc.Keys.SKILL_TOOLTIP_PROP_SPEECH, sanitizedHeading);
        }

        public static string FormatCaption(string heading)
        {
            var sanitizedHeading = SanitizeIdentity(heading, Loc.Keys.SKILL_TOOLTIP_DETAIL_FALLBACK);
            return Loc.Get(Loc.Keys.SKILL_TOOLTIP_SKILL_SPEECH, sanitizedHeading);
        }

        public static string FormatTriple(string heading, string propertyName, string detail)
        {
            var sanitizedHeading = SanitizeIdentity(heading, Loc.Keys.SKILL_TOOLTIP_FALLBACK);
            var sanitizedName = SanitizeIdentity(propertyName, Loc.Keys.SKILL_TOOLTIP_PROPERTY_FALLBACK);
            var sanitizedDetail = SanitizeIdentity(detail, Loc.Keys.SKILL_TOOLTIP_DETAIL_FALLBACK);
            return Loc.Get(Loc.Keys.SKILL_TOOLTIP_TRIPLE_SPEECH, sanitizedHeading, sanitizedName, sanitizedDetail);
        }

        public static string FormatHint(string heading)
        {
            var sanitizedHeading = SanitizeIdentity(heading, Loc.Keys.SKILL_TOOLTIP_PROPERTY_FALLBACK);
            return Loc.Get(Loc.Keys.SKILL_TOOLTIP_BENEFITS_SPEECH, sanitizedHeading);
        }

        /// <summary>
        /// A blank name skips the name template; the unavailable text is returned on its own.
        /// </summary>
        public static string FormatSanitized(string name)
        {
            var sanitized = TextSanitizer.ForLog(name);
            if (string.IsNullOrWhiteSpace(sanitized))
            {
                return Loc.Get(Loc.Keys.SKILL_TOOLTIP_NAME_UNAVAILABLE);
            }

            return Loc.Get(Loc.Keys.SKILL_TOOLTIP_NAME_SPEECH, sanitized);
        }

        /// <summary>
        /// Example: parts "A", "B." and "" keep only "A", because "B." ends in a full stop and ""
        /// is blank, so the details template gets the heading and "A". With no surviving parts, the
        /// heading alone is returned without any template.
        /// </summary>
        public static string FormatWithDetails(string heading, params string[] detailParts)
        {
            var sanitizedHeading = SanitizeIdentity(heading, Loc.Keys.SKILL_TOOLTIP_DETAIL_FALLBACK);
            var details = Combine(detailParts);
            if (string.IsNullOrWhiteSpace(details))
            {
                return sanitizedHeading;
            }

            return Loc.Get(Loc.Keys.SKILL_TOOLTIP_DETAILS_SPEECH, sanitizedHeading, details);
        }

        /// <summary>
        /// hasSlotDelta selects the template that also takes both slot values; without it,
        /// slotCurrent and slotNew are ignored. A blank raw value becomes the generic unavailable
        /// text.
        /// </summary>
        public static string FormatCounted(
            string propertyName,
            string rawValue,
            int currentValue,
            int newValue,
            bool hasSlotDelta,
            int slotCurrent,
            int slotNew)
        {
            var sanitizedName = SanitizeIdentity(propertyName, Loc.Keys.SKILL_TOOLTIP_PROPERTY_FALLBACK);
            var sanitizedValue = SanitizeIdentity(rawValue, Loc.Keys.SPEECH_UNAVAILABLE);
            if (!hasSlotDelta)
            {
                return Loc.Get(Loc.Keys.SKILL_TOOLTIP_PROP_VALUE_SPEECH, sanitizedName, sanitizedValue, currentValue, newValue);
            }

            return Loc.Get(
                Loc.Keys.SKILL_TOOLTIP_PROP_VALUE_SLOT_SPEECH,
                sanitizedName,
                sanitizedValue,
                currentValue,
                newValue,
                slotCurrent,
                slotNew);
        }

        public static string FormatPair(string heading, string focusName)
        {
            var sanitizedHeading = SanitizeIdentity(heading, Loc.Keys.SKILL_TOOLTIP_FALLBACK);
            var sanitizedName = SanitizeIdentity(focusName, Loc.Keys.SKILL_TOOLTIP_DETAIL_FALLBACK);
            return Loc.Get(Loc.Keys.SKILL_TOOLTIP_FOCUS_SPEECH, sanitizedHeading, sanitizedName);
        }

        /// <summary>
        /// Same slot rule as FormatCounted, without the raw value.
        /// </summary>
        public static string FormatRange(
            string focusName,
            int currentValue,
            int newValue,
            bool hasSlotDelta,
            int slotCurrent,
            int slotNew)
        {
            var sanitizedName = SanitizeIdentity(focusName, Loc.Keys.SKILL_TOOLTIP_FALLBACK);
            if (!hasSlotDelta)
            {
                return Loc.Get(Loc.Keys.SKILL_TOOLTIP_FOCUS_VALUE_SPEECH, sanitizedName, currentValue, newValue);
            }

            return Loc.Get(
                Loc.Keys.SKILL_TOOLTIP_FOCUS_VALUE_SLOT_SPEECH,
                sanitizedName,
                currentValue,
                newValue,
                slotCurrent,
                slotNew);
        }

        /// <summary>
        /// Shared sanitize-or-fallback step; the fallback is looked up only when the sanitized text
        /// is blank.
        /// </summary>
        private static string SanitizeIdentity(string value, string fallbackKey)
        {
            var sanitized = TextSanitizer.ForLog(value);
            return string.IsNullOrWhiteSpace(sanitized) ? Loc.Get(fallbackKey) : sanitized;
        }

        /// <summary>
        /// Builds the result left to right so the separator only goes between kept parts. It
        /// returns empty when nothing survives, which FormatWithDetails treats as no details.
        /// </summary>
        private static string Combine(params string[] parts)
        {
            if (parts == null || parts.Length == 0)
            {
                return string.Empty;
            }

            var result = string.Empty;
            var separator = Loc.Get(Loc.Keys.SKILL_TOOLTIP_DETAIL_SEPARATOR);
            for (var i = 0; i < parts.Length; i++)
            {
                var sanitized = TextSanitizer.ForLog(parts[i]);
                // Parts that end in a Latin or ideographic full stop after trimming are skipped
                // entirely instead of joined.
                if (string.IsNullOrWhiteSpace(sanitized) || EndsWithSentenceBoundary(sanitized))
                {
                    continue;
                }

                result = string.IsNullOrEmpty(result)
                    ? sanitized
                    : result + separator + sanitized;
            }

            return result;
        }

        private static bool EndsWithSentenceBoundary(string text)
        {
            var candidate = text == null ? string.Empty : text.Trim();
            return candidate.EndsWith(".", StringComparison.Ordinal) ||
                   candidate.EndsWith("。", StringComparison.Ordinal);
        }
    }
}
