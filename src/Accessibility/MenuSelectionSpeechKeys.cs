/*
 * Produces the spoken text for the UI control that a GameObject belongs to. TryReadSelectableText
 * finds the owning Selectable and branches on input field, dropdown, slider, toggle or any other
 * control, then combines a label with a value through LabelValueFormatter. The label comes from a
 * fallback chain: display-text children, then any text children, then sibling display texts, plain
 * sibling texts and finally tooltips. Each step accepts several candidates only when they agree
 * and otherwise yields empty, so the next step is tried. LabelValueFormatter drops a blank or
 * repeated value and formats real pairs with localized patterns.
 */
using System;
using Assets.Code.Data;
using Assets.Code.UI;
using Assets.Code.UI.DataContext;
using Assets.Code.UI.Tooltips;
using Assets.Code.UI.Widgets;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Text;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using MenuEventSystem = UnityEngine.EventSystems.EventSystem;

namespace Accessibility
{
    internal static class SelectableTextReader
    {
        /// <summary>
        /// Returns false only when the target is null or has no Selectable on itself or its
        /// ancestors; once a Selectable is found it returns true even if the text ends up empty.
        /// </summary>
        public static bool TryReadSelectableText(GameObject target, out string text)
        {
            text = string.Empty;
            if (target == null) return false;

            // The target's own Selectable is tried first, then the nearest ancestor, including
            // inactive objects.
            Selectable selectable = target.GetComponent<Selectable>() ?? target.GetComponentInParent<Selectable>(true);
            if (selectable == null) return false;

            if (selectable is TMP_InputField inputField)
            {
                // The input text and the placeholder are excluded from the label search, so the
                // typed value or the hint is not read as the field's name; an empty input is
                // handled by FormatOptionalValue.
                TMP_Text placeholder = inputField.placeholder as TMP_Text;
                string prefix = ResolveLabel(selectable, inputField.textComponent, placeholder);
                text = LabelValueFormatter.FormatOptionalValue(prefix, inputField.text);
                return true;
            }

            if (selectable is TMP_Dropdown dropdown)
            {
                // The caption, which shows the current choice, and the item template text are
                // excluded so they are not mistaken for the dropdown's label.
                string prefix = ResolveLabel(selectable, dropdown.captionText, dropdown.itemText);
                string value = ResolveValue(dropdown);
                text = LabelValueFormatter.FormatLabelValue(prefix, value);
                return true;
            }

            if (selectable is Slider slider)
            {
                string prefix = ResolveFallbackLabel(selectable);
                // A single consistent visible child text wins over the numeric value. Because this
                // uses ResolveChildText, the slider's label comes only from siblings or tooltips.
                string searchedValueText = ResolveChildText(selectable);
                string valueText = string.IsNullOrEmpty(searchedValueText) ? ResolveSliderValue(slider) : searchedValueText;
                text = LabelValueFormatter.FormatLabelValue(prefix, valueText);
                return true;
            }

            if (selectable is Toggle toggle)
            {
                string prefix = ResolveLabel(selectable);
                text = LabelValueFormatter.FormatToggleValue(prefix, toggle.isOn);
                return true;
            }

            // Buttons and any other Selectable are read by their label alone.
            text = ResolveLabel(selectable);
            return true;
        }

        private static string ResolveValue(TMP_Dropdown dropdown)
        {
            // The caption is used only while visible; otherwise the option at value is used, and a
            // negative or out-of-range index yields empty text.
            if (dropdown.captionText != null && IsVisible(dropdown.captionText))
                return Sanitize(dropdown.captionText.text);

            if (dropdown.options != null && dropdown.value >= 0 && dropdown.value < dropdown.options.Count)
                return Sanitize(dropdown.options[dropdown.value].text);

            return string.Empty;
        }

        private static string ResolveSliderValue(Slider slider)
        {
            // Uses the current culture: a whole-number slider at 3 gives "3", and a fractional
            // slider at 0.74 gives "0.7" in an English culture.
            if (slider.wholeNumbers)
                return slider.value.ToString("F0", System.Globalization.CultureInfo.CurrentCulture);

            return slider.value.ToString("F1", System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The steps run in order, each one only when the previous returned empty; the exclusions
        /// apply only to the two child searches, not to the sibling or tooltip fallbacks.
        /// </summary>
        private static string ResolveLabel(Selectable selectable, params TMP_Text[] excluded)
        {
            string text = ResolveUiDisplayText(selectable, excluded);
            if (!string.IsNullOrEmpty(text))
                return text;

            text = ResolveChildText(selectable, excluded);
            if (!string.IsNullOrEmpty(text))
                return text;

            return ResolveFallbackLabel(selectable);
        }

        private static string ResolveFallbackLabel(Selectable selectable)
        {
            string text = ResolveSiblingDisplayText(selectable);
            if (!string.IsNullOrEmpty(text))
                return text;

            text = ResolveSiblingText(selectable);
            if (!string.IsNullOrEmpty(text))
                return text;

            return ResolveTooltipText(selectable);
        }

        private static string ResolveUiDisplayText(Selectable selectable, params TMP_Text[] excluded)
        {
            // The search includes inactive children, but IsChildVisible drops hidden texts and
            // texts that belong to a nested Selectable.
            UiDisplayTextBhv[] displayTexts = selectable.GetComponentsInChildren<UiDisplayTextBhv>(true);
            string value = string.Empty;
            for (int i = 0; i < displayTexts.Length; i++)
            {
                TMP_Text text = displayTexts[i] == null ? null : displayTexts[i].GetComponent<TMP_Text>();
                if (!IsChildVisible(selectable, text, excluded)) continue;
                // A second candidate that disagrees abandons this whole source: a control whose
                // visible children read "Play" and "Options" gets no label from here and moves on
                // to the next fallback.
                if (!TryAppendCandidate(ref value, text.text))
                    return string.Empty;
            }

            return value;
        }

        private static string ResolveChildText(Selectable selectable, params TMP_Text[] excluded)
        {
            TMP_Text[] texts = selectable.GetComponentsInChildren<TMP_Text>(true);
            string value = string.Empty;
            for (int i = 0; i < texts.Length; i++)
            {
                TMP_Text text = texts[i];
                if (!IsChildVisible(selectable, text, excluded)) continue;
                if (!TryAppendCandidate(ref value, text.text))
                    return string.Empty;
            }

            return value;
        }

        private static string ResolveSiblingDisplayText(Selectable selectable)
        {
            // Only the direct parent's other children are searched; a control with no parent
            // returns empty.
            Transform parent = selectable.transform.parent;
            if (parent == null) return string.Empty;

            string value = string.Empty;
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);
                if (child == selectable.transform) continue;
                UiDisplayTextBhv displayText = child.GetComponent<UiDisplayTextBhv>();
                TMP_Text text = displayText == null ? null : displayText.GetComponent<TMP_Text>();
                // IsStandaloneVisible rejects texts that sit in or under any Selectable, so a
                // neighbouring control's caption is not used as this control's label.
                if (!IsStandaloneVisible(text)) continue;
                if (!TryAppendCandidate(ref value, text.text))
                    return string.Empty;
            }

            return value;
        }

        private static string ResolveSiblingText(Selectable selectable)
        {
            Transform parent = selectable.transform.parent;
            if (parent == null) return string.Empty;

            string value = string.Empty;
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);
                if (child == selectable.transform) continue;
                TMP_Text text = child.GetComponent<TMP_Text>();
                if (!IsStandaloneVisible(text)) continue;
                if (!TryAppendCandidate(ref value, text.text))
                    return string.Empty;
            }

            return value;
        }

        private static string ResolveTooltipText(Selectable selectable)
        {
            LocalizedTextTooltipBhv[] tooltips = selectable.GetComponentsInChildren<LocalizedTextTooltipBhv>(true);
            string value = string.Empty;
            for (int i = 0; i < tooltips.Length; i++)
            {
                LocalizedTextTooltipBhv tooltip = tooltips[i];
                if (tooltip == null || !tooltip.gameObject.activeInHierarchy || !tooltip.enabled) continue;
                Selectable owner = tooltip.GetComponentInParent<Selectable>(true);
                // Only tooltips whose nearest Selectable is this control count, so tooltips of
                // nested controls are skipped.
                if (owner != null && owner != selectable) continue;
                if (!TryAppendCandidate(ref value, tooltip.Text)) return string.Empty;
            }

            return value;
        }

        private static bool IsChildVisible(Selectable selectable, TMP_Text text, TMP_Text[] excluded)
        {
            if (!IsVisible(text) || IsExcluded(text, excluded)) return false;
            Selectable owner = text.GetComponentInParent<Selectable>(true);
            return owner == null || owner == selectable;
        }

        private static bool IsStandaloneVisible(TMP_Text text)
        {
            return IsVisible(text) && text.GetComponentInParent<Selectable>(true) == null;
        }

        /// <summary>
        /// Visible means non-null, enabled, active in the hierarchy and with non-whitespace text;
        /// alpha and on-screen position are not checked.
        /// </summary>
        private static bool IsVisible(TMP_Text text)
        {
            return text != null && text.enabled && text.gameObject.activeInHierarchy &&
                   !string.IsNullOrWhiteSpace(text.text);
        }

        private static bool IsExcluded(TMP_Text text, TMP_Text[] excluded)
        {
            if (excluded == null) return false;
            for (int i = 0; i < excluded.Length; i++)
            {
                if (text == excluded[i]) return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true to keep collecting. Blank candidates are ignored and the first non-blank
        /// one is stored. Later candidates must equal it, ignoring case, so "Volume" then "VOLUME"
        /// keeps "Volume", while "Volume" then "Music" returns false.
        /// </summary>
        private static bool TryAppendCandidate(ref string existing, string candidate)
        {
            string sanitized = Sanitize(candidate);
            if (string.IsNullOrEmpty(sanitized)) return true;
            if (string.IsNullOrEmpty(existing))
            {
                existing = sanitized;
                return true;
            }

            return string.Equals(existing, sanitized, StringComparison.OrdinalIgnoreCase);
        }

        private static string Sanitize(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? string.Empty : TextSanitizer.ForLog(value);
        }
    }

    internal static class LabelValueFormatter
    {
        /// <summary>
        /// A blank name gives just the value. A blank value, or one equal to the name ignoring
        /// case, gives just the name, so ("Music", "music") is spoken once; only two distinct parts
        /// go through the menu_selection_value pattern.
        /// </summary>
        public static string FormatLabelValue(string name, string value)
        {
            string sanitizedName = Sanitize(name);
            string sanitizedValue = Sanitize(value);
            if (string.IsNullOrEmpty(sanitizedName)) return sanitizedValue;
            if (string.IsNullOrEmpty(sanitizedValue) || string.Equals(sanitizedName, sanitizedValue, StringComparison.OrdinalIgnoreCase))
                return sanitizedName;

            return Loc.Get("menu_selection_value", sanitizedName, sanitizedValue);
        }

        public static string FormatToggleValue(string name, bool checkedValue)
        {
            // The state word comes from toggle_on or toggle_off and then follows the
            // FormatLabelValue rules, so a label that matches the state word is spoken by name
            // only.
            return FormatLabelValue(name, Loc.Get(checkedValue ? "toggle_on" : "toggle_off"));
        }

        public static string FormatOptionalValue(string name, string value)
        {
            string sanitizedName = Sanitize(name);
            string sanitizedValue = Sanitize(value);
            // With both parts blank nothing is spoken. With only the value blank, the
            // setting_state text is used as the value, so an empty input field is still announced
            // with its name.
            if (string.IsNullOrEmpty(sanitizedName) && string.IsNullOrEmpty(sanitizedValue)) return string.Empty;
            return FormatLabelValue(sanitizedName, string.IsNullOrEmpty(sanitizedValue) ? Loc.Get("setting_state") : sanitizedValue);
        }

        private static string Sanitize(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? string.Empty : TextSanitizer.ForLog(value);
        }
    }
}
