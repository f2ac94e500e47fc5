/*
 * Builds spoken text for the options item that is, or contains, the given object. It finds the
 * nearest OptionsItemBhv ancestor, rejects non-INPUT groups, and collects the label, slider value,
 * toggle state and the enum names of group and type. These go to
 * OptionsControlsOptionSpeech.TryFormat, which picks the wording from the type name. Any failure
 * yields an empty string, which callers test with IsNullOrWhiteSpace.
 */
using Assets.Code.Locale;
using Assets.Code.UI.Options;
using Assets.Code.Utils;
using Dd2Accessibility.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Accessibility.ScreenNavigation;

internal static class OptionsItemSpeech
{
    public static string GetOptionSpeech(GameObject target)
    {
        if (target == null)
        {
            return string.Empty;
        }

        // The search includes inactive ancestors, so it also works for objects that are currently
        // hidden.
        OptionsItemBhv item = target.GetComponentInParent<OptionsItemBhv>(true);
        if (item == null || item.OptionValue == null)
        {
            return string.Empty;
        }

        OptionsValue optionValue = item.OptionValue;
        if (optionValue.m_optionGroup != OptionsValue.OptionGroup.INPUT)
        {
            return string.Empty;
        }

        string label = GetLabel(item, optionValue);
        // Slider and toggle are read whatever the option type is. A missing one gives 0 or false,
        // and TryFormat uses only the one that matches the type.
        float sliderValue = GetSliderValue(item);
        bool toggleValue = IsToggleOn(item);
        string optionGroupName = optionValue.m_optionGroup.ToString();
        string optionTypeName = optionValue.m_optionType.ToString();

        return OptionsControlsOptionSpeech.TryFormat(
            optionGroupName,
            optionTypeName,
            label,
            sliderValue,
            toggleValue,
            out string speech)
            ? speech
            : string.Empty;
    }

    /// <summary>
    /// Prefers the localized string for the option's key. Otherwise it falls back to the first
    /// active, enabled, non-blank TMP text under the item in hierarchy order, whichever text that
    /// happens to be.
    /// </summary>
    private static string GetLabel(OptionsItemBhv item, OptionsValue optionValue)
    {
        if (!string.IsNullOrWhiteSpace(optionValue.m_locKey) && Singleton<Localization>.TryGetInstance(out Localization localization))
        {
            string localized = localization.TryGetString(optionValue.m_locKey, false);
            if (!string.IsNullOrWhiteSpace(localized))
            {
                return localized;
            }
        }

        foreach (TMP_Text text in item.GetComponentsInChildren<TMP_Text>(true))
        {
            if (text != null && text.gameObject.activeInHierarchy && text.enabled && !string.IsNullOrWhiteSpace(text.text))
            {
                return text.text;
            }
        }

        return string.Empty;
    }

    private static float GetSliderValue(OptionsItemBhv item)
    {
        Slider slider = item.GetComponentInChildren<Slider>(true);
        return slider == null ? 0f : slider.value;
    }

    private static bool IsToggleOn(OptionsItemBhv item)
    {
        Toggle toggle = item.GetComponentInChildren<Toggle>(true);
        return toggle != null && toggle.isOn;
    }
}
