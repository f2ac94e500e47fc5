/*
 * Moves keyboard and controller focus through the kingdom creation steps (gang, map, difficulty
 * and disclaimer) and builds the text a screen reader speaks for the selected element. Each public
 * Focus method first checks ShouldManageFocus. It then reads private UI fields by reflection
 * through GetField and rewires Unity Selectable navigation to explicit links: a left/right row of
 * items with the flow's back and next buttons reached by up and down. Finally it moves EventSystem
 * selection to the chosen item. DescribeElement maps a selected GameObject to localized text, and
 * SayDisclaimerText speaks the disclaimer panel. The class holds no state, so every call reads the
 * live hierarchy again.
 */
using System;
using System.Collections.Generic;
using App.Text;
using Assets.Code.Gang;
using Assets.Code.Inputs;
using Assets.Code.Kingdom;
using Assets.Code.Kingdom.UI;
using Assets.Code.Locale;
using Assets.Code.Utils;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Diagnostics;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace KingdomAccessibility
{
    internal static class KingdomFocusHelper
    {
        /// <summary>
        /// Returns null for a null step rather than throwing.
        /// </summary>
        public static ResourceGang GetSelectedGang(KingdomSelectGangStepBhv step)
        {
            return step == null ? null : step.SelectedGang;
        }

        /// <summary>
        /// Navigation is wired before the event system is checked, so the links are in place even
        /// when focus is not moved. The focus target is the usable item whose Gang matches, or else
        /// the first usable item.
        /// </summary>
        public static void FocusGangItem(KingdomSelectGangStepBhv step, ResourceGang gang)
        {
            if (!ShouldManageFocus(step == null ? null : step.gameObject)) return;

            var items = GetGangItems(step);
            if (items.Length == 0)
            {
                ModLog.LogNotice(StringTable.Text2542());
                return;
            }

            WireGangNavigation(step, items, gang);

            var eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                ModLog.LogNotice(StringTable.Text2543());
                return;
            }

            // If selection is already on the step or inside it, the user's current position is
            // kept, so repeated calls do not pull focus back to the chosen gang.
            if (IsSameOrChild(eventSystem.currentSelectedGameObject, step.gameObject))
            {
                return;
            }

            var target = FindGangItem(items, gang);
            if (target == null)
            {
                ModLog.LogNotice(StringTable.Text2544());
                return;
            }

            ModLog.LogNotice(StringTable.Text2545() + GetPath(target.transform));
            eventSystem.SetSelectedGameObject(target.gameObject);
        }

        /// <summary>
        /// Unlike FocusGangItem, this selects the step's own button and does not check whether
        /// selection already sits inside the step. Focus moves whenever the button is usable.
        /// </summary>
        public static void FocusGangStepDefault(KingdomSelectGangStepBhv step)
        {
            // A null step fails ShouldManageFocus, so the dereferences of step below cannot meet
            // null.
            if (!ShouldManageFocus(step == null ? null : step.gameObject)) return;

            var items = GetGangItems(step);
            WireGangNavigation(step, items, step.SelectedGang);

            var eventSystem = EventSystem.current;
            var stepButton = FindSelectable(GetField<GameObject>(step, StringTable.Text2546()));
            if (eventSystem == null || !IsUsable(stepButton))
            {
                ModLog.LogNotice(StringTable.Text2547());
                return;
            }

            ModLog.LogNotice(StringTable.Text2444() + GetPath(stepButton.transform));
            eventSystem.SetSelectedGameObject(stepButton.gameObject);
        }

        /// <summary>
        /// Back and next are linked only to each other, left and right. If no flow ancestor exists,
        /// GetField yields null and FocusSelectable logs and returns without moving focus.
        /// </summary>
        public static void FocusDisclaimerButtons(KingdomGangDisclaimerStep step)
        {
            if (!ShouldManageFocus(step == null ? null : step.gameObject)) return;

            var flow = step.GetComponentInParent<KingdomCreationFlowBhv>();
            var nextButton = GetField<Button>(flow, StringTable.Text2445());
            WireButtonPair(FindSelectable(GetField<GameObject>(flow, StringTable.Text2446())), nextButton);
            FocusSelectable(nextButton, flow == null ? null : flow.gameObject, StringTable.Text2447());
        }

        public static void SayDisclaimerText(KingdomGangDisclaimerPanelBhv panel)
        {
            // Nothing is spoken while the panel is hidden.
            if (panel == null || !panel.gameObject.activeInHierarchy) return;

            var titleLabel = GetField<TMP_Text>(panel, StringTable.Text2448());
            var bodyLabel = GetField<TMP_Text>(panel, StringTable.Text2449());
            var titleText = TextSanitizer.ForLog(titleLabel == null ? string.Empty : titleLabel.text);
            var bodyText = TextSanitizer.ForLog(bodyLabel == null ? string.Empty : bodyLabel.text);
            // A missing label counts as empty, so JoinText returns just the other text, and
            // nothing is spoken when both are blank.
            var speech = JoinText(titleText, bodyText);
            if (!string.IsNullOrWhiteSpace(speech))
            {
                ScreenReaderService.Say(speech);
            }
        }

        /// <summary>
        /// The toggle list falls back to an empty list when the field is missing. The focused
        /// toggle is the usable one whose Value equals the step's SelectedKingdomMap, or else the
        /// first usable one. Passing false makes the row's down links point at the flow's next
        /// button.
        /// </summary>
        public static void FocusSelectedMap(KingdomSelectMapStepBhv step)
        {
            if (!ShouldManageFocus(step == null ? null : step.gameObject)) return;

            var toggles = GetField<List<KingdomMapToggleBhv>>(step, StringTable.Text2450()) ?? new List<KingdomMapToggleBhv>();
            var selected = FindMapToggle(toggles, step.SelectedKingdomMap);
            if (selected == null)
            {
                ModLog.LogNotice(StringTable.Text2451());
                return;
            }

            WireToggleNavigation(step, toggles, selected, false);
            FocusSelectable(selected.GetComponent<Selectable>(), step.gameObject, StringTable.Text2452());
        }

        /// <summary>
        /// The focused toggle is the first usable one whose inner toggle is on. Passing true makes
        /// the down links point at the step's own button instead of the flow's next button.
        /// </summary>
        public static void FocusSelectedDifficulty(KingdomSetupDifficultyStepBhv step)
        {
            if (!ShouldManageFocus(step == null ? null : step.gameObject)) return;

            var toggles = GetField<List<KingdomDifficultyToggleBhv>>(step, StringTable.Text2453()) ?? new List<KingdomDifficultyToggleBhv>();
            var selected = FindDifficultyToggle(toggles);
            if (selected == null)
            {
                ModLog.LogNotice(StringTable.Text2454());
                return;
            }

            WireToggleNavigation(step, toggles, selected, true);
            FocusSelectable(selected.GetComponent<Selectable>(), step.gameObject, StringTable.Text2455());
        }

        /// <summary>
        /// The checks run in a fixed order: flow buttons first, then gang item, map toggle and
        /// difficulty toggle, each found through ancestors including inactive ones. The first match
        /// wins, and an element matching none gives an empty string.
        /// </summary>
        public static string DescribeElement(GameObject element)
        {
            if (element == null) return string.Empty;

            var buttonText = DescribeFlowButton(element);
            if (!string.IsNullOrWhiteSpace(buttonText)) return buttonText;

            var gangItem = element.GetComponentInParent<KingdomSelectGangItem>(true);
            if (gangItem != null) return DescribeGangItem(gangItem);

            var mapToggle = element.GetComponentInParent<KingdomMapToggleBhv>(true);
            if (mapToggle != null) return DescribeMapToggle(mapToggle);

            var difficultyToggle = element.GetComponentInParent<KingdomDifficultyToggleBhv>(true);
            return difficultyToggle == null ? string.Empty : DescribeDifficultyToggle(difficultyToggle);
        }

        private static string DescribeFlowButton(GameObject element)
        {
            var flow = element.GetComponentInParent<KingdomCreationFlowBhv>(true);
            Localization localization;
            // Gives an empty string when no flow ancestor exists or no Localization instance is
            // available.
            if (flow == null || !Singleton<Localization>.TryGetInstance(out localization)) return string.Empty;

            var nextButton = GetField<Button>(flow, StringTable.Text2445());
            // Matches the button itself or any element inside it.
            if (nextButton != null && IsSameOrChild(element, nextButton.gameObject)) return localization.GetString(StringTable.Text1346(), true);

            var backObject = GetField<GameObject>(flow, StringTable.Text2446());
            return IsSameOrChild(element, backObject) ? localization.GetString(StringTable.Text2456(), true) : string.Empty;
        }

        /// <summary>
        /// Builds the localization key as a fixed prefix followed by the item's GangId. It gives an
        /// empty string for a blank id or when localization is unavailable.
        /// </summary>
        private static string DescribeGangItem(KingdomSelectGangItem item)
        {
            Localization localization;
            if (item == null || string.IsNullOrWhiteSpace(item.GangId) ||
                !Singleton<Localization>.TryGetInstance(out localization))
            {
                return string.Empty;
            }

            return localization.GetString(StringTable.Text2457() + item.GangId, true);
        }

        /// <summary>
        /// Speaks the map title and then a description. The description key is a prefix plus the
        /// map definition's Id, and it is empty when the map has no definition. Both parts are
        /// sanitized before joining.
        /// </summary>
        private static string DescribeMapToggle(KingdomMapToggleBhv toggle)
        {
            var map = toggle == null ? null : toggle.Value;
            Localization localization;
            if (map == null || !Singleton<Localization>.TryGetInstance(out localization)) return string.Empty;

            var title = localization.GetString(map.TitleLocId, true);
            var description = map.MapDefinition == null ? string.Empty : localization.GetString(StringTable.Text2458() + map.MapDefinition.Id, true);
            return JoinText(TextSanitizer.ForLog(title), TextSanitizer.ForLog(description));
        }

        /// <summary>
        /// The toggle list comes from the nearest difficulty step ancestor.
        /// </summary>
        private static string DescribeDifficultyToggle(KingdomDifficultyToggleBhv toggle)
        {
            var toggles = GetField<List<KingdomDifficultyToggleBhv>>(
                toggle == null ? null : toggle.GetComponentInParent<KingdomSetupDifficultyStepBhv>(true), StringTable.Text2453());
            Localization localization;
            if (toggle == null || toggles == null || !Singleton<Localization>.TryGetInstance(out localization)) return string.Empty;

            var index = toggles.IndexOf(toggle);
            // The last toggle in the list gets a fixed label instead of one built from its
            // definition. With four toggles, index 3 uses the fixed key and indices 0 to 2 use the
            // prefix plus the definition's m_Id. A toggle absent from the list (index -1) takes
            // the definition path.
            if (index >= 0 && index == toggles.Count - 1) return localization.GetString(StringTable.Text2459(), true);
            return toggle.Value == null
                ? string.Empty
                : localization.GetString(StringTable.Text2460() + (toggle.Value as Assets.Code.Library.SerializedLibraryElement<KingdomDifficultyDefinition>).m_Id, true);
        }

        /// <summary>
        /// Only active, interactable items join the row. Left and right link neighbours, and the
        /// ends are null so movement stops at the edges rather than wrapping. For usable items A, B
        /// and C, A links right to B, B links left to A and right to C, and C has no right link.
        /// Every item links up to the back button and down to the step button, each only when
        /// usable.
        /// </summary>
        private static void WireGangNavigation(
            KingdomSelectGangStepBhv step,
            KingdomSelectGangItem[] items,
            ResourceGang gang)
        {
            if (step == null || items == null || items.Length == 0) return;

            var usable = new List<KingdomSelectGangItem>();
            for (var i = 0; i < items.Length; i++)
            {
                if (IsUsable(items[i]))
                {
                    usable.Add(items[i]);
                }
            }

            // With no usable item, existing navigation is left untouched.
            if (usable.Count == 0) return;

            var stepButton = FindSelectable(GetField<GameObject>(step, StringTable.Text2546()));
            var backButton = FindSelectable(GetField<GameObject>(step.GetComponentInParent<KingdomCreationFlowBhv>(), StringTable.Text2446()));
            var target = FindGangItem(items, gang) ?? usable[0];
            for (var i = 0; i < usable.Count; i++)
            {
                var item = usable[i];
                var navigation = item.navigation;
                // Explicit mode makes Unity follow these links instead of searching for neighbours
                // by screen position.
                navigation.mode = Navigation.Mode.Explicit;
                navigation.selectOnLeft = i > 0 ? usable[i - 1] : null;
                navigation.selectOnRight = i + 1 < usable.Count ? usable[i + 1] : null;
                navigation.selectOnUp = IsUsable(backButton) ? backButton : null;
                navigation.selectOnDown = IsUsable(stepButton) ? stepButton : null;
                item.navigation = navigation;
            }

            if (IsUsable(backButton))
            {
                var backNavigation = backButton.navigation;
                backNavigation.mode = Navigation.Mode.Explicit;
                // Both footer buttons point up and down at the target item, so leaving the footer
                // returns to the chosen gang rather than the first item.
                backNavigation.selectOnUp = target;
                backNavigation.selectOnDown = target;
                backNavigation.selectOnLeft = null;
                backNavigation.selectOnRight = IsUsable(stepButton) ? stepButton : null;
                backButton.navigation = backNavigation;
            }

            if (IsUsable(stepButton))
            {
                var stepNavigation = stepButton.navigation;
                stepNavigation.mode = Navigation.Mode.Explicit;
                stepNavigation.selectOnUp = target;
                stepNavigation.selectOnDown = target;
                stepNavigation.selectOnLeft = IsUsable(backButton) ? backButton : null;
                stepNavigation.selectOnRight = null;
                stepButton.navigation = stepNavigation;
            }
        }

        /// <summary>
        /// Gives an empty array when the step is null or the field is missing, so callers can
        /// simply test Length.
        /// </summary>
        private static KingdomSelectGangItem[] GetGangItems(KingdomSelectGangStepBhv step)
        {
            return GetField<KingdomSelectGangItem[]>(step, StringTable.Text2461()) ?? new KingdomSelectGangItem[0];
        }

        /// <summary>
        /// Works in two passes. It returns the first usable item holding the given gang, and if
        /// there is none, or gang is null, the first usable item at all. It returns null only when
        /// no item is usable.
        /// </summary>
        private static KingdomSelectGangItem FindGangItem(KingdomSelectGangItem[] items, ResourceGang gang)
        {
            if (items == null) return null;

            if (gang != null)
            {
                for (var i = 0; i < items.Length; i++)
                {
                    var item = items[i];
                    if (IsUsable(item) && item.Gang == gang)
                    {
                        return item;
                    }
                }
            }

            for (var i = 0; i < items.Length; i++)
            {
                if (IsUsable(items[i]))
                {
                    return items[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the same two passes as FindGangItem, comparing each toggle's Value with the map
        /// using ==. Callers pass a non-null list.
        /// </summary>
        private static KingdomMapToggleBhv FindMapToggle(List<KingdomMapToggleBhv> toggles, ResourceKingdomMap map)
        {
            for (var i = 0; i < toggles.Count; i++)
            {
                if (IsUsable(toggles[i] == null ? null : toggles[i].GetComponent<Selectable>()) && toggles[i].Value == map)
                {
                    return toggles[i];
                }
            }

            for (var i = 0; i < toggles.Count; i++)
            {
                if (IsUsable(toggles[i] == null ? null : toggles[i].GetComponent<Selectable>()))
                {
                    return toggles[i];
                }
            }

            return null;
        }

        /// <summary>
        /// The first pass looks for the usable toggle that is switched on. The second pass falls
        /// back to the first usable toggle.
        /// </summary>
        private static KingdomDifficultyToggleBhv FindDifficultyToggle(List<KingdomDifficultyToggleBhv> toggles)
        {
            for (var i = 0; i < toggles.Count; i++)
            {
                var toggle = toggles[i];
                if (IsUsable(toggle == null ? null : toggle.GetComponent<Selectable>()) && toggle.m_toggle != null && toggle.m_toggle.isOn)
                {
                    return toggle;
                }
            }

            for (var i = 0; i < toggles.Count; i++)
            {
                if (IsUsable(toggles[i] == null ? null : toggles[i].GetComponent<Selectable>()))
                {
                    return toggles[i];
                }
            }

            return null;
        }

        /// <summary>
        /// The step must be non-null, and the public callers ensure this through ShouldManageFocus.
        /// The next button is read from the step when useStepButton is true, and from the flow
        /// otherwise.
        /// </summary>
        private static void WireToggleNavigation<T>(MonoBehaviour step, List<T> toggles, T selected, bool useStepButton) where T : Component
        {
            var flow = step.GetComponentInParent<KingdomCreationFlowBhv>();
            var backButton = FindSelectable(GetField<GameObject>(flow, StringTable.Text2446()));
            var nextButton = useStepButton ? GetField<Button>(step, StringTable.Text380()) : GetField<Button>(flow, StringTable.Text2445());
            var selectables = new List<Selectable>();
            for (var i = 0; i < toggles.Count; i++)
            {
                var selectable = toggles[i] == null ? null : toggles[i].GetComponent<Selectable>();
                if (IsUsable(selectable))
                {
                    selectables.Add(selectable);
                }
            }

            var selectedSelectable = selected == null ? null : selected.GetComponent<Selectable>();
            for (var i = 0; i < selectables.Count; i++)
            {
                var navigation = selectables[i].navigation;
                navigation.mode = Navigation.Mode.Explicit;
                navigation.selectOnLeft = i > 0 ? selectables[i - 1] : null;
                navigation.selectOnRight = i + 1 < selectables.Count ? selectables[i + 1] : null;
                // These up and down links use IsActive rather than IsUsable, so a visible but
                // non-interactable footer button still receives them. The gang row behaves
                // differently here.
                navigation.selectOnUp = IsActive(backButton) ? backButton : null;
                navigation.selectOnDown = IsActive(nextButton) ? nextButton : null;
                selectables[i].navigation = navigation;
            }

            // The footer points at the selected toggle's Selectable. When that is null, the
            // footer's up and down links are cleared.
            WireFooterNavigation(backButton, nextButton, selectedSelectable);
        }

        /// <summary>
        /// The back button links right to next and the next button links left to back. The outer
        /// sides are cleared, and up and down return to the target.
        /// </summary>
        private static void WireFooterNavigation(Selectable backButton, Selectable nextButton, Selectable target)
        {
            if (IsActive(backButton))
            {
                var backNavigation = backButton.navigation;
                backNavigation.mode = Navigation.Mode.Explicit;
                backNavigation.selectOnUp = target;
                backNavigation.selectOnDown = target;
                backNavigation.selectOnLeft = null;
                backNavigation.selectOnRight = IsActive(nextButton) ? nextButton : null;
                backButton.navigation = backNavigation;
            }

            if (IsActive(nextButton))
            {
                var nextNavigation = nextButton.navigation;
                nextNavigation.mode = Navigation.Mode.Explicit;
                nextNavigation.selectOnUp = target;
                nextNavigation.selectOnDown = target;
                nextNavigation.selectOnLeft = IsActive(backButton) ? backButton : null;
                nextNavigation.selectOnRight = null;
                nextButton.navigation = nextNavigation;
            }
        }

        /// <summary>
        /// The two buttons are linked only to each other; up and down are cleared on both.
        /// </summary>
        private static void WireButtonPair(Selectable backButton, Selectable nextButton)
        {
            if (IsActive(backButton))
            {
                var backNavigation = backButton.navigation;
                backNavigation.mode = Navigation.Mode.Explicit;
                backNavigation.selectOnUp = null;
                backNavigation.selectOnDown = null;
                backNavigation.selectOnLeft = null;
                backNavigation.selectOnRight = IsActive(nextButton) ? nextButton : null;
                backButton.navigation = backNavigation;
            }

            if (IsActive(nextButton))
            {
                var nextNavigation = nextButton.navigation;
                nextNavigation.mode = Navigation.Mode.Explicit;
                nextNavigation.selectOnUp = null;
                nextNavigation.selectOnDown = null;
                nextNavigation.selectOnLeft = IsActive(backButton) ? backButton : null;
                nextNavigation.selectOnRight = null;
                nextButton.navigation = nextNavigation;
            }
        }

        /// <summary>
        /// The label prefixes each log line so the calling step can be identified. The
        /// already-inside guard matches FocusGangItem. A null container never matches, so focus is
        /// then always moved.
        /// </summary>
        private static void FocusSelectable(Selectable selectable, GameObject container, string label)
        {
            var eventSystem = EventSystem.current;
            if (eventSystem == null || !IsUsable(selectable))
            {
                ModLog.LogNotice(label + StringTable.Text2462());
                return;
            }

            if (IsSameOrChild(eventSystem.currentSelectedGameObject, container))
            {
                return;
            }

            ModLog.LogNotice(label + StringTable.Text2463() + GetPath(selectable.transform));
            eventSystem.SetSelectedGameObject(selectable.gameObject);
        }

        /// <summary>
        /// Two texts "A" and "B" give A, the separator and B. A blank first text gives the second,
        /// or an empty string if the second is null. A blank second text gives the first alone.
        /// </summary>
        private static string JoinText(string first, string second)
        {
            if (string.IsNullOrWhiteSpace(first))
            {
                return second ?? string.Empty;
            }

            return string.IsNullOrWhiteSpace(second) ? first : first + StringTable.Text2464() + second;
        }

        /// <summary>
        /// Takes the object's own Selectable first, then the first one among its descendants,
        /// including inactive ones.
        /// </summary>
        private static Selectable FindSelectable(GameObject target)
        {
            return target == null
                ? null
                : target.GetComponent<Selectable>() ?? target.GetComponentInChildren<Selectable>(true);
        }

        /// <summary>
        /// True only when the target is active in the hierarchy and the input system singleton
        /// exists and reports Mouse as the active device. HasInstance is checked first so that
        /// Instance is read only when one exists.
        /// </summary>
        private static bool ShouldManageFocus(GameObject target)
        {
            return target != null &&
                   target.activeInHierarchy &&
                   SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) &&
                   SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.Mouse;
        }

        /// <summary>
        /// Unlike IsActive, this also requires IsInteractable, which covers both the Selectable's
        /// own interactable flag and any enclosing CanvasGroup.
        /// </summary>
        private static bool IsUsable(Selectable selectable)
        {
            return selectable != null && selectable.gameObject.activeInHierarchy && selectable.IsInteractable();
        }

        private static bool IsActive(Selectable selectable)
        {
            return selectable != null && selectable.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Reads a field by name on the target's runtime type through Harmony, including non-public
        /// fields. It returns null when the target is null, the field is not found, or the value is
        /// not a T.
        /// </summary>
        private static T GetField<T>(object target, string fieldName) where T : class
        {
            if (target == null) return default(T);

            var field = AccessTools.Field(target.GetType(), fieldName);
            return field == null ? default(T) : field.GetValue(target) as T;
        }

        /// <summary>
        /// Either argument being null gives false.
        /// </summary>
        private static bool IsSameOrChild(GameObject candidate, GameObject root)
        {
            return candidate != null && root != null && (candidate == root || candidate.transform.IsChildOf(root.transform));
        }

        /// <summary>
        /// Builds the full hierarchy path for log lines by prepending each ancestor's name and a
        /// separator. An Item under List under Canvas gives Canvas, separator, List, separator,
        /// Item. A null transform gives a fixed placeholder text.
        /// </summary>
        private static string GetPath(Transform transform)
        {
            if (transform == null) return StringTable.CachedText289();

            var path = transform.name;
            for (var parent = transform.parent; parent != null; parent = parent.parent)
            {
                path = parent.name + StringTable.CachedText75() + path;
            }

            return path;
        }
    }
}
