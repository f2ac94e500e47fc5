/*
 * Speaks game-group options in the options menu. OptionsMenuAnnouncer records which menus are
 * open. When a tab changes it uses LabelKindResolver to decide whether to log, speak a notice, or
 * move selection to the first interactable game option. When an option item is selected it reads
 * the option through OptionsSpeechHelper, which gathers the label, slider and toggle values and
 * hands them to OptionsAudioOptionSpeech.TryFormat. Tab buttons are read from a field found
 * through Harmony's AccessTools, and GetPath builds the scene paths used in the log.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using App.Text;
using Assets.Code.Locale;
using Assets.Code.UI.Options;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.UI;
using Diagnostics;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Accessibility.ScreenNavigation
{
    internal static class OptionsSpeechHelper
    {
        /// <summary>
        /// Walks up to the owning option, including inactive parents. It returns empty for options
        /// outside the Game group and whenever TryFormat declines to format.
        /// </summary>
        public static string GetOptionSpeech(GameObject currentObject)
        {
            if (currentObject == null)
            {
                return string.Empty;
            }

            OptionsItemBhv option = currentObject.GetComponentInParent<OptionsItemBhv>(true);
            if (option == null || option.OptionValue == null)
            {
                return string.Empty;
            }

            OptionsValue value = option.OptionValue;
            if (value.m_optionGroup != OptionsValue.OptionGroup.Game)
            {
                return string.Empty;
            }

            // Both the slider and toggle values are always read; TryFormat uses only the one that
            // matches the option type name.
            string label = GetLabel(option, value);
            float sliderValue = GetSliderValue(option);
            bool toggleValue = GetToggleValue(option);
            string optionGroup = value.m_optionGroup.ToString();
            string optionType = value.m_optionType.ToString();

            string speech;
            if (!OptionsAudioOptionSpeech.TryFormat(optionGroup, optionType, label, sliderValue, toggleValue, out speech))
            {
                return string.Empty;
            }

            return speech;
        }

        /// <summary>
        /// Prefers the localized text for the option's key; otherwise it takes the first active,
        /// enabled, non-blank TMP text in child order, or empty if none is found.
        /// </summary>
        private static string GetLabel(OptionsItemBhv option, OptionsValue value)
        {
            Localization localization;
            if (!string.IsNullOrWhiteSpace(value.m_locKey) &&
                Singleton<Localization>.TryGetInstance(out localization))
            {
                string localizedText = localization.TryGetString(value.m_locKey, false);
                if (!string.IsNullOrWhiteSpace(localizedText))
                {
                    return localizedText;
                }
            }

            TMP_Text[] labels = option.GetComponentsInChildren<TMP_Text>(true);
            for (int i = 0; i < labels.Length; i++)
            {
                TMP_Text label = labels[i];
                if (label != null && label.gameObject.activeInHierarchy && label.enabled &&
                    !string.IsNullOrWhiteSpace(label.text))
                {
                    return label.text;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gives 0 when the option has no slider child; any value outside 0 to 1 is later clamped
        /// by TryFormat.
        /// </summary>
        private static float GetSliderValue(OptionsItemBhv option)
        {
            return option.GetComponentInChildren<UnityEngine.UI.Slider>(true) == null
                ? 0f
                : option.GetProfileValue(option.gameObject);
        }

        private static bool GetToggleValue(OptionsItemBhv option)
        {
            UnityEngine.UI.Toggle toggle = option.GetComponentInChildren<UnityEngine.UI.Toggle>(true);
            return toggle != null && toggle.isOn;
        }
    }

    internal static class OptionsMenuAnnouncer
    {
        /// <summary>
        /// Instance IDs of open menus; a set, so opening twice adds one entry and one close removes
        /// it.
        /// </summary>
        private static readonly HashSet<int> openMenus = new HashSet<int>();
        /// <summary>
        /// Resolved once when the type loads; if it is null, GetTabButton returns null and no tab
        /// ever counts as selected.
        /// </summary>
        private static readonly FieldInfo tabsField = AccessTools.Field(typeof(OptionsMenuUiBhv), StringTable.QQ());

        public static void OnOptionsMenuOpened(OptionsMenuUiBhv instance)
        {
            if (instance == null)
            {
                ModLog.LogNotice(StringTable.adb());
                return;
            }

            openMenus.Add(instance.GetInstanceID());
            ModLog.LogNotice(StringTable.adC() + GetPath(instance.transform));
        }

        public static void OnOptionsMenuClosed(OptionsMenuUiBhv instance)
        {
            if (instance == null)
            {
                return;
            }

            openMenus.Remove(instance.GetInstanceID());
        }

        /// <summary>
        /// Computes four facts about the menu, lets LabelKindResolver pick one outcome, and then
        /// acts on it. Only the final branch moves the selection.
        /// </summary>
        public static void OnOptionsTabChanged(OptionsMenuUiBhv instance, int optionTab)
        {
            if (instance == null)
            {
                ModLog.LogNotice(StringTable.adc());
                return;
            }

            bool screenActive = openMenus.Contains(instance.GetInstanceID());
            EventSystem eventSystem = EventSystem.current;
            bool selectedTab = screenActive && IsTabSelected(instance, optionTab, eventSystem);
            bool hasOptionContext = false;
            // For a menu that is not tracked, no search is done, so target is null and
            // hasOptionContext stays false.
            Selectable target = screenActive ? FindFirstOptionSelectable(instance, out hasOptionContext) : null;
            LabelKind outcome = LabelKindResolver.ResolveLabelKind(screenActive, selectedTab, hasOptionContext, target != null);

            if (outcome == LabelKind.Untracked)
            {
                ModLog.LogNotice(StringTable.adD());
                return;
            }

            if (outcome == LabelKind.TabNotSelected)
            {
                ModLog.LogNotice(string.Format(StringTable.@add(), optionTab, GetPath(eventSystem?.currentSelectedGameObject?.transform)));
                return;
            }

            if (outcome == LabelKind.GroupNotSelected)
            {
                ModLog.LogNotice(StringTable.adE());
                return;
            }

            if (outcome == LabelKind.NoSelectable)
            {
                ModLog.LogNotice(StringTable.ade());
                ScreenReaderService.Say(Loc.Get(StringTable.adF()));
                return;
            }

            // Checked before the dereferences below, because EventSystem.current can be null.
            if (eventSystem == null)
            {
                ModLog.LogNotice(StringTable.adf());
                ScreenReaderService.Say(Loc.Get(StringTable.adF()));
                return;
            }

            // Selection moves only when it is not already on the target, so re-selecting does not
            // fire again.
            if (eventSystem.currentSelectedGameObject == target.gameObject)
            {
                ModLog.LogNotice(StringTable.adG() + GetPath(target.transform));
            }
            else
            {
                ModLog.LogNotice(StringTable.adg() + GetPath(target.transform));
                eventSystem.SetSelectedGameObject(target.gameObject);
            }
        }

        /// <summary>
        /// Speaks only Game-group options, and only while the option or one of its children holds
        /// the current selection.
        /// </summary>
        public static void OnOptionItemSelected(OptionsItemBhv instance)
        {
            if (instance == null || instance.OptionValue == null ||
                instance.OptionValue.m_optionGroup != OptionsValue.OptionGroup.Game)
            {
                return;
            }

            if (!IsOptionSelected(instance))
            {
                ModLog.LogNotice(StringTable.adH() + GetPath(instance.transform));
                return;
            }

            string speech = OptionsSpeechHelper.GetOptionSpeech(instance.gameObject);
            if (string.IsNullOrWhiteSpace(speech))
            {
                ModLog.LogNotice(StringTable.adh() + GetPath(instance.transform));
                return;
            }

            ModLog.LogNotice(StringTable.adI() + GetPath(instance.transform) + StringTable.CachedText251() + speech + StringTable.CachedText252());
            ScreenReaderService.Say(speech);
        }

        /// <summary>
        /// A selected child of the tab button also counts, so a label or icon inside the button
        /// still matches.
        /// </summary>
        private static bool IsTabSelected(OptionsMenuUiBhv instance, int optionTab, EventSystem eventSystem)
        {
            if (instance == null || optionTab < 0 || eventSystem == null ||
                eventSystem.currentSelectedGameObject == null)
            {
                return false;
            }

            Button button = GetTabButton(instance, optionTab);
            if (button == null)
            {
                return false;
            }

            Transform selected = eventSystem.currentSelectedGameObject.transform;
            return selected == button.transform || selected.IsChildOf(button.transform);
        }

        /// <summary>
        /// Returns null for an out-of-range index or a missing list, and logs any exception from
        /// reading the field by reflection.
        /// </summary>
        private static Button GetTabButton(OptionsMenuUiBhv instance, int optionTab)
        {
            if (tabsField == null || instance == null || optionTab < 0)
            {
                return null;
            }

            try
            {
                List<OptionsMenuUiBhv.OptionsTab> tabs =
                    tabsField.GetValue(instance) as List<OptionsMenuUiBhv.OptionsTab>;
                if (tabs == null || optionTab >= tabs.Count)
                {
                    return null;
                }

                return tabs[optionTab]?.m_button;
            }
            catch (Exception ex)
            {
                ModLog.LogWarning2(StringTable.adi() + ex.GetType().Name + StringTable.CachedText229() + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// hasOptionContext becomes true once any active Game option is seen, even if none has an
        /// interactable control. The first such control in hierarchy order is returned.
        /// </summary>
        private static Selectable FindFirstOptionSelectable(OptionsMenuUiBhv instance, out bool hasOptionContext)
        {
            hasOptionContext = false;
            OptionsItemBhv[] items = instance.GetComponentsInChildren<OptionsItemBhv>(true);
            for (int i = 0; i < items.Length; i++)
            {
                OptionsItemBhv option = items[i];
                if (!IsGameOption(option))
                {
                    continue;
                }

                hasOptionContext = true;
                Selectable[] selectables = option.GetComponentsInChildren<Selectable>(true);
                for (int j = 0; j < selectables.Length; j++)
                {
                    Selectable selectable = selectables[j];
                    if (selectable != null && selectable.gameObject.activeInHierarchy && selectable.IsInteractable())
                    {
                        return selectable;
                    }
                }
            }

            return null;
        }

        private static bool IsOptionSelected(OptionsItemBhv instance)
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null || eventSystem.currentSelectedGameObject == null || instance == null)
            {
                return false;
            }

            Transform selected = eventSystem.currentSelectedGameObject.transform;
            return selected == instance.transform || selected.IsChildOf(instance.transform);
        }

        private static bool IsGameOption(OptionsItemBhv instance)
        {
            return instance != null && instance.gameObject.activeInHierarchy &&
                instance.OptionValue != null &&
                instance.OptionValue.m_optionGroup == OptionsValue.OptionGroup.Game;
        }

        /// <summary>
        /// Builds a root-first path; for example, a transform named Tab under Options under Canvas
        /// gives Canvas, Options and Tab joined by the separator text. A null transform gives a
        /// fixed placeholder.
        /// </summary>
        private static string GetPath(Transform transform)
        {
            if (transform == null)
            {
                return StringTable.CachedText289();
            }

            string path = transform.name;
            Transform parent = transform.parent;
            while (parent != null)
            {
                path = parent.name + StringTable.CachedText75() + path;
                parent = parent.parent;
            }

            return path;
        }
    }
}
