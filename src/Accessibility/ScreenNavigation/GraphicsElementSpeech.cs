/*
 * Produces speech for controls on the graphics options page. GetGraphicsSpeech tries four sources
 * in order and returns the first non-blank result: a graphics OptionsItemBhv, a display dropdown
 * widget, a VSync toggle, then the quality level slider. Every path ends in
 * OptionsGraphicsOptionSpeech.TryFormat, where the value-kind key picks the wording. The shared
 * group key must match there, or nothing is spoken. The label, dropdown and text-collection
 * helpers follow the same rules as those in ElementSpeech.
 */
using App.Text;
using Assets.Code.Locale;
using Assets.Code.UI;
using Assets.Code.UI.Options;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Assets.Code.Rendering;
using Dd2Accessibility.UI;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Accessibility.ScreenNavigation {
    internal static class GraphicsElementSpeech {
        /// <summary>
        /// A null target gives empty, as does an object that matches none of the four sources.
        /// </summary>
        public static string GetGraphicsSpeech(GameObject target) {
            if (target == null) {
                return string.Empty;
            }

            string controlName = GetGraphicsOptionSpeech(target);
            if (!string.IsNullOrWhiteSpace(controlName)) {
                return controlName;
            }

            string widgetValue = GetDisplayWidgetSpeech(target);
            if (!string.IsNullOrWhiteSpace(widgetValue)) {
                return widgetValue;
            }

            string deviceValue = GetVSyncSpeech(target);
            if (!string.IsNullOrWhiteSpace(deviceValue)) {
                return deviceValue;
            }

            string sliderValue = GetQualityLevelSpeech(target);
            if (!string.IsNullOrWhiteSpace(sliderValue)) {
                return sliderValue;
            }

            return string.Empty;
        }

        private static string GetGraphicsOptionSpeech(GameObject target) {
            OptionsItemBhv optionItem = target.GetComponentInParent<OptionsItemBhv>(true);
            // Items outside the Graphics group are skipped here so a later source can still claim
            // the target.
            if (optionItem == null || optionItem.OptionValue == null || optionItem.OptionValue.m_optionGroup != OptionsValue.OptionGroup.Graphics) {
                return string.Empty;
            }

            OptionsValue optionValue = optionItem.OptionValue;
            string label = GetOptionLabel(optionItem, optionValue);
            // The group string is m_optionGroup.ToString(). TryFormat returns false unless it
            // equals its group key exactly, and the result is then empty.
            switch (optionValue.m_optionType) {
                case OptionsValue.OptionType.Bool:
                    string boolSpeech;
                    // Bool options use the toggle value-kind key with the toggle's isOn state. The
                    // numeric argument is zero because the toggle branch of TryFormat reads only
                    // toggleValue.
                    return OptionsGraphicsOptionSpeech.TryFormat(optionValue.m_optionGroup.ToString(), StringTable.CachedText3069(), label, string.Empty, 0.0f, GetToggleValue(optionItem), out boolSpeech)
                        ? boolSpeech
                        : string.Empty;

                case OptionsValue.OptionType.Float:
                    string floatSpeech;
                    // Float options use the numeric value-kind key, so TryFormat prints
                    // GetSliderValue's number in its fixed format rather than as a percentage.
                    return OptionsGraphicsOptionSpeech.TryFormat(optionValue.m_optionGroup.ToString(), StringTable.CachedText3151(), label, string.Empty, GetSliderValue(optionItem), false, out floatSpeech)
                        ? floatSpeech
                        : string.Empty;

                default:
                    return string.Empty;
            }
        }

        private static string GetDisplayWidgetSpeech(GameObject target) {
            // Widget types are checked in a fixed order and the first one found ends the search.
            // For example, a target under a WindowModeWidgetBhv with no dropdown returns empty
            // without trying the resolution, monitor or FPS widgets.
            WindowModeWidgetBhv windowModeWidget = target.GetComponentInParent<WindowModeWidgetBhv>(true);
            if (windowModeWidget != null) {
                return GetDropdownSpeech(windowModeWidget.gameObject, target);
            }

            ScreenResolutionWidgetBhv resolutionWidget = target.GetComponentInParent<ScreenResolutionWidgetBhv>(true);
            if (resolutionWidget != null) {
                return GetDropdownSpeech(resolutionWidget.gameObject, target);
            }

            MonitorPickerBhv monitorPicker = target.GetComponentInParent<MonitorPickerBhv>(true);
            if (monitorPicker != null) {
                return GetDropdownSpeech(monitorPicker.gameObject, target);
            }

            MaxFPSDropdownBhv maxFpsDropdown = target.GetComponentInParent<MaxFPSDropdownBhv>(true);
            if (maxFpsDropdown != null) {
                return GetDropdownSpeech(maxFpsDropdown.gameObject, target);
            }

            return string.Empty;
        }

        private static string GetDropdownSpeech(GameObject widget, GameObject selected) {
            TMP_Dropdown dropdown = widget.GetComponentInChildren<TMP_Dropdown>(true);
            if (dropdown == null) {
                return string.Empty;
            }

            string label = GetLabel(widget, dropdown.gameObject);
            string value = GetDropdownValue(dropdown, selected);
            // Uses the group key and the text value kind. TryFormat refuses a blank value, so a
            // dropdown whose value resolves to nothing is not spoken.
            if (!OptionsGraphicsOptionSpeech.TryFormat(StringTable.CachedText3149(), StringTable.CachedText3130(), label, value, 0.0f, false, out string speech)) {
                return string.Empty;
            }

            return speech;
        }

        private static string GetVSyncSpeech(GameObject target) {
            VSyncToggleBhv vSync = target.GetComponentInParent<VSyncToggleBhv>(true);
            if (vSync == null) {
                return string.Empty;
            }

            Toggle toggle = vSync.GetComponentInChildren<Toggle>(true);
            if (toggle == null) {
                return string.Empty;
            }

            // The label excludes the toggle's own subtree, so text inside the toggle is not taken
            // as the label.
            string label = GetLabel(vSync.gameObject, toggle.gameObject);
            // The state comes straight from toggle.isOn, not from a profile value.
            if (!OptionsGraphicsOptionSpeech.TryFormat(StringTable.CachedText3149(), StringTable.CachedText3069(), label, string.Empty, 0.0f, toggle.isOn, out string speech)) {
                return string.Empty;
            }

            return speech;
        }

        private static string GetQualityLevelSpeech(GameObject target) {
            QualityLevelSliderBhv qualityLevel = target.GetComponentInParent<QualityLevelSliderBhv>(true);
            if (qualityLevel == null) {
                return string.Empty;
            }

            Slider slider = qualityLevel.GetComponentInChildren<Slider>(true);
            // With no Slider child nothing is excluded, so the label search covers every text
            // under the widget.
            string label = GetLabel(qualityLevel.gameObject, slider == null ? null : slider.gameObject);
            // The value is picked from the widget's texts, with the label passed in to be skipped.
            // If that is blank, the parent's texts are tried, so text in sibling objects can
            // supply it.
            string value = GetValueText(qualityLevel.gameObject, label);
            if (string.IsNullOrWhiteSpace(value) && qualityLevel.transform.parent != null) {
                value = FirstNonEmptyText.FirstNonBlankFromArray(CollectTexts(qualityLevel.transform.parent.gameObject, null), label);
            }

            // Uses the second text value kind; a blank value makes TryFormat return false and the
            // slider is not spoken.
            if (!OptionsGraphicsOptionSpeech.TryFormat(StringTable.CachedText3149(), StringTable.CachedText3152(), label, value, 0.0f, false, out string speech)) {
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

            // Falls back to visible text under the item when localization gives nothing.
            return GetLabel(optionItem.gameObject, null);
        }

        private static float GetSliderValue(OptionsItemBhv optionItem) {
            Slider slider = optionItem.GetComponentInChildren<Slider>(true);
            // Returns 0 when there is no Slider; otherwise the number comes from the item's
            // GetProfileValue, not from slider.value.
            return slider == null ? 0.0f : optionItem.GetProfileValue(optionItem.gameObject);
        }

        private static bool GetToggleValue(OptionsItemBhv optionItem) {
            Toggle toggle = optionItem.GetComponentInChildren<Toggle>(true);
            // A missing Toggle reads as off.
            return toggle != null && toggle.isOn;
        }

        private static string GetDropdownValue(TMP_Dropdown dropdown, GameObject selected) {
            string selectedToggleLabel = GetSelectedToggleLabel(dropdown, selected);
            string captionText = dropdown.captionText == null ? string.Empty : dropdown.captionText.text;
            string selectedOptionText = string.Empty;
            // Out-of-range indices, including any index on an empty options list, leave the option
            // text empty.
            if (dropdown.value >= 0 && dropdown.value < dropdown.options.Count) {
                selectedOptionText = dropdown.options[dropdown.value].text;
            }

            return FirstNonEmptyText.FirstNonEmptyText2(selectedToggleLabel, captionText, selectedOptionText);
        }

        private static string GetSelectedToggleLabel(TMP_Dropdown dropdown, GameObject selected) {
            // Selecting the dropdown itself does not count; only a selection strictly inside it
            // does.
            if (dropdown == null || selected == null || selected == dropdown.gameObject || !selected.transform.IsChildOf(dropdown.transform)) {
                return string.Empty;
            }

            Toggle toggle = selected.GetComponentInParent<Toggle>(true);
            if (toggle == null || !toggle.transform.IsChildOf(dropdown.transform)) {
                return string.Empty;
            }

            string[] labels = CollectTexts(toggle.gameObject, null);
            return labels.Length == 0 ? string.Empty : labels[0];
        }

        private static string GetLabel(GameObject container, GameObject control) {
            // torgowyLabelObokKontroli holds only when the control is the container itself. The
            // main search then reads the parent, still excluding the control.
            bool torgowyLabelObokKontroli = control != null && control == container;
            string[] labels = CollectTexts(torgowyLabelObokKontroli && container.transform.parent != null
                ? container.transform.parent.gameObject
                : container, control);
            string[] fallbackLabels = CollectTexts(container, null);
            return TextFallbackPicker.PickTextWithFallback(labels, fallbackLabels, torgowyLabelObokKontroli);
        }

        private static string GetValueText(GameObject root, string label) {
            // All visible texts under the root, plus the label, go to LastNonBlankExcluding.
            return TextFallbackPicker.LastNonBlankExcluding(CollectTexts(root, null), label);
        }

        private static string[] CollectTexts(GameObject root, GameObject excluded) {
            if (root == null) {
                return new string[0];
            }

            List<string> result = new List<string>();
            foreach (TMP_Text text in root.GetComponentsInChildren<TMP_Text>(true)) {
                // Excluding a control drops its own text and every text beneath it.
                if (IsVisibleText(text) && (excluded == null || (text.transform != excluded.transform && !text.transform.IsChildOf(excluded.transform)))) {
                    result.Add(text.text);
                }
            }

            return result.ToArray();
        }

        private static bool IsVisibleText(TMP_Text text) {
            // Inactive objects, disabled components and blank strings are filtered out, because
            // CollectTexts enumerates inactive children too.
            return text != null && text.gameObject.activeInHierarchy && text.enabled && !string.IsNullOrWhiteSpace(text.text);
        }
    }
}
