/*
 * Turns a selected UI object into one line of speech for the gameplay options page.
 * GetElementSpeech tries three sources in a fixed order and returns the first non-blank result: a
 * gameplay OptionsItemBhv above the target, then a LanguageWidgetBhv, then an
 * InputDeviceHandlingWidgetBhv. Labels and values are read from visible TMP_Text objects through
 * CollectTexts and IsVisibleText. The final wording comes from OptionsGameOptionSpeech.TryFormat.
 */
using App.Text;
using Assets.Code.Locale;
using Assets.Code.UI.Options;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Dd2Accessibility.UI;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Accessibility.ScreenNavigation {
    internal static class ElementSpeech {
        /// <summary>
        /// Order decides ties: an object under both a gameplay option item and a widget is spoken
        /// as the option item. A null target or no match gives empty.
        /// </summary>
        public static string GetElementSpeech(GameObject target) {
            if (target == null) {
                return string.Empty;
            }

            string controlName = GetGameplayOptionSpeech(target);
            if (!string.IsNullOrWhiteSpace(controlName)) {
                return controlName;
            }

            string widgetValue = GetLanguageWidgetSpeech(target);
            if (!string.IsNullOrWhiteSpace(widgetValue)) {
                return widgetValue;
            }

            string deviceValue = GetInputDeviceWidgetSpeech(target);
            if (!string.IsNullOrWhiteSpace(deviceValue)) {
                return deviceValue;
            }

            return string.Empty;
        }

        private static string GetGameplayOptionSpeech(GameObject target) {
            // Includes inactive parents and the target itself; items of other groups are left to
            // the later sources.
            OptionsItemBhv optionItem = target.GetComponentInParent<OptionsItemBhv>(true);
            if (optionItem == null || optionItem.OptionValue == null || optionItem.OptionValue.m_optionGroup != OptionsValue.OptionGroup.Gameplay) {
                return string.Empty;
            }

            OptionsValue optionValue = optionItem.OptionValue;
            // Only Bool options produce speech; any other type returns empty, so GetElementSpeech
            // moves on to the widget checks.
            switch (optionValue.m_optionType) {
                case OptionsValue.OptionType.Bool:
                    string label = GetOptionLabel(optionItem, optionValue);
                    if (OptionsGameOptionSpeech.TryFormat(optionValue.m_optionGroup.ToString(), StringTable.CachedText3069(), label, string.Empty, GetToggleValue(optionItem), out string speech)) {
                        return speech;
                    }
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }

        private static string GetLanguageWidgetSpeech(GameObject target) {
            LanguageWidgetBhv languageWidget = target.GetComponentInParent<LanguageWidgetBhv>(true);
            return languageWidget == null ? string.Empty : GetDropdownSpeech(languageWidget.gameObject, target);
        }

        private static string GetInputDeviceWidgetSpeech(GameObject target) {
            InputDeviceHandlingWidgetBhv inputWidget = target.GetComponentInParent<InputDeviceHandlingWidgetBhv>(true);
            return inputWidget == null ? string.Empty : GetDropdownSpeech(inputWidget.gameObject, target);
        }

        private static string GetDropdownSpeech(GameObject widget, GameObject selected) {
            // Takes the first TMP_Dropdown under the widget, inactive ones included; a widget with
            // none gives empty.
            TMP_Dropdown dropdown = widget.GetComponentInChildren<TMP_Dropdown>(true);
            if (dropdown == null) {
                return string.Empty;
            }

            // The label search excludes the dropdown's subtree, so caption and option texts are
            // not taken as the label.
            string label = GetLabel(widget, dropdown.gameObject);
            string value = GetDropdownValue(dropdown, selected);
            if (!OptionsGameOptionSpeech.TryFormat(StringTable.CachedText3129(), StringTable.CachedText3130(), label, value, false, out string speech)) {
                return string.Empty;
            }

            return speech;
        }

        private static string GetOptionLabel(OptionsItemBhv optionItem, OptionsValue optionValue) {
            if (!string.IsNullOrWhiteSpace(optionValue.m_locKey)
                && Singleton<Localization>.TryGetInstance(out Localization localization)) {
                string localized = localization.TryGetString(optionValue.m_locKey, false);
                if (!string.IsNullOrWhiteSpace(localized)) {
                    return localized;
                }
            }

            // Used when there is no loc key, no Localization instance, or a blank lookup result.
            return GetLabel(optionItem.gameObject, null);
        }

        private static bool GetToggleValue(OptionsItemBhv optionItem) {
            Toggle toggle = optionItem.GetComponentInChildren<Toggle>(true);
            return toggle != null && toggle.isOn;
        }

        private static string GetDropdownValue(TMP_Dropdown dropdown, GameObject selected) {
            // Candidates go to FirstNonEmptyText2 in this order: the text of the selected list
            // toggle, the caption, then the option at dropdown.value.
            string selectedToggleLabel = GetSelectedToggleLabel(dropdown, selected);
            string captionText = dropdown.captionText == null ? string.Empty : dropdown.captionText.text;
            string selectedOptionText = string.Empty;
            // With 3 options, a value of 3 or -1 leaves the text empty instead of throwing.
            if (dropdown.value >= 0 && dropdown.value < dropdown.options.Count) {
                selectedOptionText = dropdown.options[dropdown.value].text;
            }

            return FirstNonEmptyText.FirstNonEmptyText2(selectedToggleLabel, captionText, selectedOptionText);
        }

        private static string GetSelectedToggleLabel(TMP_Dropdown dropdown, GameObject selected) {
            // Selecting the dropdown itself gives empty. Only a selection strictly inside it,
            // under a Toggle that is also inside it, supplies a label.
            if (dropdown == null || selected == null || selected == dropdown.gameObject || !selected.transform.IsChildOf(dropdown.transform)) {
                return string.Empty;
            }

            Toggle toggle = selected.GetComponentInParent<Toggle>(true);
            if (toggle == null || !toggle.transform.IsChildOf(dropdown.transform)) {
                return string.Empty;
            }

            // The first visible text under the toggle, in GetComponentsInChildren order, is used.
            string[] labels = CollectTexts(toggle.gameObject, null);
            return labels.Length == 0 ? string.Empty : labels[0];
        }

        private static string GetLabel(GameObject container, GameObject control) {
            // torgowyLabelObokKontroli is true only when the control is the container itself. In
            // that case the main search reads the parent, still excluding the control's subtree.
            bool torgowyLabelObokKontroli = control != null && control == container;
            string[] labels = CollectTexts(torgowyLabelObokKontroli && container.transform.parent != null
                ? container.transform.parent.gameObject
                : container, control);
            // The unfiltered container texts and the flag go to TextFallbackPicker, which chooses
            // between the two lists.
            string[] fallbackLabels = CollectTexts(container, null);
            return TextFallbackPicker.PickTextWithFallback(labels, fallbackLabels, torgowyLabelObokKontroli);
        }

        private static string[] CollectTexts(GameObject root, GameObject excluded) {
            if (root == null) {
                return new string[0];
            }

            List<string> result = new List<string>();
            foreach (TMP_Text text in root.GetComponentsInChildren<TMP_Text>(true)) {
                // Excluding an object drops its own text and every text beneath it; inactive texts
                // enumerated here are dropped by IsVisibleText.
                if (IsVisibleText(text) && (excluded == null || (text.transform != excluded.transform && !text.transform.IsChildOf(excluded.transform)))) {
                    result.Add(text.text);
                }
            }

            return result.ToArray();
        }

        private static bool IsVisibleText(TMP_Text text) {
            // Needs an active GameObject, an enabled component and non-blank text.
            return text != null && text.gameObject.activeInHierarchy && text.enabled && !string.IsNullOrWhiteSpace(text.text);
        }
    }
}
