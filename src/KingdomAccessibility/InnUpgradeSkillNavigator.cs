/*
 * Lets the keyboard drive the class chooser screen by sending a select action into the chooser's
 * own private input handler, found by reflection, and checking that its private expanded flag
 * actually flipped. When the chooser expands, the visible class rows, the expanded subclass
 * entries and the Select button are linked with explicit Unity navigation, and the chooser's
 * focused row is selected. When it collapses, focus returns to the selection remembered before
 * expansion, or else to the lowest-index skill button. The one static field carries that
 * remembered selection from the expanding submit to the collapsing one. Failures are logged and
 * also spoken through the screen reader.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Code.Inputs;
using Assets.Code.UI;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Diagnostics;
using Dd2Accessibility.Services;
using Dd2Accessibility.Localization;


namespace KingdomAccessibility {
    /// <summary>
    /// Keyboard handling for the class chooser screen (InnUpgradeSkillsBhv).
    /// Submits through the chooser's own input handler, then links the class rows, the
    /// expanded subclass entries and the Select button with explicit navigation.
    /// </summary>
    internal static class InnUpgradeSkillNavigator {
        /// <summary>
        /// Set just before a submit that expands the chooser, and read and cleared by
        /// FocusAfterCollapse on the next collapse. It only ever holds an object under the
        /// chooser's transform.
        /// </summary>
        private static GameObject _rememberedSelection;
        /// <summary>
        /// Returns false only when no chooser is the shown top-most screen. Every other path
        /// returns true, even after a reported failure, so once a chooser is open the caller treats
        /// the key as handled. The expanded state is read before and after the submit, and the
        /// follow-up focus depends on the direction of the change.
        /// </summary>
        public static bool TryHandleSkillNavigation() {
            InnUpgradeSkillsBhv screen;
            if (!TryGetOpenChooser(out screen)) {
                return false;
            }
            if (ReceiveInputMethod == null || GetExpandedMethod == null) {
                ReportFailure("Missing reflected chooser members");
                return true;
            }
            bool wasExpanded;
            if (!TryReadExpanded(screen, out wasExpanded)) {
                return true;
            }
            // Only a collapsed chooser gets its selection remembered, because this submit is
            // expected to expand it, and that selection is the focus target when it later
            // collapses.
            if (!wasExpanded) {
                RememberSelection(screen);
            }
            InputActionDelegateValues inputValues = new InputActionDelegateValues(true, false, false, 0, "ui_select");
            ModLog.LogLabeled("dd2-react-b chooser-owned submit", wasExpanded ? "expanded Select" : "list-header/space");
            try {
                ReceiveInputMethod.Invoke(screen, new object[] { "player_ui_select", inputValues });
            } catch (Exception ex) {
                ReportFailure("Chooser-owned submit failed", ex);
                return true;
            }
            bool isExpanded;
            if (!TryReadExpanded(screen, out isExpanded)) {
                return true;
            }
            // If the flag did not change, the submit had no visible effect, so navigation and
            // focus are left untouched rather than guessing at a state.
            if (isExpanded == wasExpanded) {
                ReportFailure("Chooser submit did not change owned state");
                return true;
            }
            if (isExpanded) {
                ConfigureNavigation(screen);
                FocusExpandedRow(screen);
            } else {
                FocusAfterCollapse(screen);
            }
            return true;
        }
        /// <summary>
        /// Re-applies the explicit links only when the chooser is active, the active input device
        /// reads 0 and the chooser reports itself expanded. Any other case returns silently. A
        /// failed state read is still reported and spoken by TryReadExpanded.
        /// </summary>
        public static void SetupNavigationIfOpen(InnUpgradeSkillsBhv screen) {
            bool isExpanded;
            if (screen == null || !screen.gameObject.activeInHierarchy || !SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) || SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != 0 || !TryReadExpanded(screen, out isExpanded) || !isExpanded) {
                return;
            }
            ConfigureNavigation(screen);
        }
        /// <summary>
        /// The chooser must be the top-most screen in the screen stack, so a chooser covered by
        /// another screen gives false. It must also be active in the hierarchy and in the Shown
        /// state, and the input system must report device 0.
        /// </summary>
        private static bool TryGetOpenChooser(out InnUpgradeSkillsBhv screen) {
            screen = null;
            if (!SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) || SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != 0 || !SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false)) {
                return false;
            }
            ScreenStackBhv.ScreenOrderItem topItem = SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostScreenInstance();
            if (topItem == null || topItem.m_screenObj == null) {
                return false;
            }
            screen = topItem.m_screenObj.GetComponent<InnUpgradeSkillsBhv>();
            return screen != null && screen.gameObject.activeInHierarchy && screen.ScreenState == UiScreenState.Shown;
        }
        /// <summary>
        /// A result that is not a bool, such as null, counts as a failure. On any failure,
        /// isExpanded stays false and the method returns false, so callers must check the return
        /// value before trusting the flag.
        /// </summary>
        private static bool TryReadExpanded(InnUpgradeSkillsBhv screen, out bool isExpanded) {
            isExpanded = false;
            try {
                object result = GetExpandedMethod.Invoke(screen, null);
                if (result is bool) {
                    bool value = (bool)result;
                    isExpanded = value;
                    return true;
                }
                ReportFailure("Chooser did not expose the expanded-state getter");
                return false;
            } catch (Exception ex) {
                ReportFailure("Could not read class-chooser expanded state", ex);
                return false;
            }
        }
        /// <summary>
        /// The field is cleared first, so a selection from an earlier session never outlives a new
        /// expansion, even when nothing valid is selected now.
        /// </summary>
        private static void RememberSelection(InnUpgradeSkillsBhv screen) {
            _rememberedSelection = null;
            if (screen == null || EventSystem.current == null) {
                return;
            }
            GameObject selected = EventSystem.current.currentSelectedGameObject;
            if (selected != null && selected.transform.IsChildOf(screen.transform)) {
                _rememberedSelection = selected;
            }
        }
        /// <summary>
        /// Only a row that is active, enabled and interactable is selected. The selection runs as a
        /// coroutine on the screen, so Unity stops it if the screen's object is deactivated first.
        /// </summary>
        private static void FocusExpandedRow(InnUpgradeSkillsBhv screen) {
            if (FocusedButtonField == null) {
                ReportFailure("Missing focused class-row field");
                return;
            }
            try {
                GameObject row = FocusedButtonField.GetValue(screen) as GameObject;
                Selectable selectable = row == null ? null : row.GetComponent<Selectable>();
                if (row == null || !row.activeInHierarchy || selectable == null || !selectable.enabled || !selectable.IsInteractable()) {
                    ReportFailure("Focused class row was not ready after expansion");
                    return;
                }
                screen.StartCoroutine(CommonUiBhv.WaitThenSelect(row));
                ModLog.LogNotice("dd2-react-b focus expanded " + GetPath(row.transform));
            } catch (Exception ex) {
                ReportFailure("Could not focus expanded class row", ex);
            }
        }
        /// <summary>
        /// Worked example with rows A, B and C, button S and entries E1 and E2. A has no Up link
        /// and goes Down to B. C goes Down to S, and S goes Up to C. Every row goes Left to E1. E1
        /// goes Down to E2, E2 has no Down link, and both go Right to the chooser's focused row.
        /// </summary>
        private static void ConfigureNavigation(InnUpgradeSkillsBhv screen) {
            List<Selectable> classRows = CollectClassRows(screen);
            if (classRows.Count == 0) {
                ReportFailure("Chooser screen exposed no Selectable class rows");
                return;
            }
            Selectable selectButton = FindSelectable(screen.transform, "SelectButton");
            List<Selectable> expanded = CollectExpandedSelectables(screen.transform);
            Selectable firstExpanded = expanded.Count == 0 ? null : expanded[0];
            Selectable focusedRow = GetFocusedRow(screen);
            Selectable lastRow = classRows[classRows.Count - 1];
            // Right is cleared on every row so that horizontal movement from a row can only go
            // Left into the subclasses.
            for (int i = 0; i < classRows.Count; i++) {
                Selectable row = classRows[i];
                Selectable previous = i == 0 ? null : classRows[i - 1];
                Selectable next = i + 1 >= classRows.Count ? null : classRows[i + 1];
                Navigation nav = row.navigation;
                nav.mode = Navigation.Mode.Explicit;
                nav.selectOnUp = previous;
                // Only the last row links Down to the Select button. If no button is found, that
                // link stays null.
                nav.selectOnDown = next == null ? selectButton : next;
                nav.selectOnLeft = firstExpanded;
                nav.selectOnRight = null;
                row.navigation = nav;
            }
            // The Select button keeps only its Up link, so once it is reached, only Up moves focus
            // back to the last row.
            if (selectButton != null) {
                Navigation selectNav = selectButton.navigation;
                selectNav.mode = Navigation.Mode.Explicit;
                selectNav.selectOnUp = lastRow;
                selectNav.selectOnDown = null;
                selectNav.selectOnLeft = null;
                selectNav.selectOnRight = null;
                selectButton.navigation = selectNav;
            }
            // If the focused row cannot be resolved, Right is null on every entry and horizontal
            // movement out of the subclasses stops there.
            for (int i = 0; i < expanded.Count; i++) {
                Selectable entry = expanded[i];
                Selectable previous = i == 0 ? null : expanded[i - 1];
                Selectable next = i + 1 >= expanded.Count ? null : expanded[i + 1];
                Navigation entryNav = entry.navigation;
                entryNav.mode = Navigation.Mode.Explicit;
                entryNav.selectOnUp = previous;
                entryNav.selectOnDown = next;
                entryNav.selectOnLeft = null;
                entryNav.selectOnRight = focusedRow;
                entry.navigation = entryNav;
            }
            ModLog.LogNotice(string.Format("dd2-react-b Explicit {0} class rows Down into {1} expanded subclasses, Select, then back Up; left returns to rows: select={2} first-subclass-left={3} focused-subclass-left={4}", classRows.Count, expanded.Count, GetPath(selectButton == null ? null : selectButton.transform), GetPath(focusedRow == null ? null : focusedRow.transform), GetPath(firstExpanded == null ? null : firstExpanded.transform)));
        }
        /// <summary>
        /// The search includes inactive children and then filters them out, keeping only enabled,
        /// interactable rows. The sort compares sibling indices, which gives a true top-to-bottom
        /// order only when all rows share one parent. List.Sort is unstable, so equal indices have
        /// no fixed order.
        /// </summary>
        private static List<Selectable> CollectClassRows(InnUpgradeSkillsBhv screen) {
            List<Selectable> rows = new List<Selectable>();
            foreach (ActorPathSelectBhv pathSelect in screen.GetComponentsInChildren<ActorPathSelectBhv>(true)) {
                if (pathSelect == null || !pathSelect.gameObject.activeInHierarchy) {
                    continue;
                }
                Selectable selectable = pathSelect.GetComponent<Selectable>();
                if (selectable != null && selectable.enabled && selectable.IsInteractable()) {
                    rows.Add(selectable);
                }
            }
            rows.Sort((x, y) => x.transform.GetSiblingIndex().CompareTo(y.transform.GetSiblingIndex()));
            return rows;
        }
        /// <summary>
        /// Returns the first exact, case-sensitive name match in hierarchy order. Unlike the row
        /// and entry searches, it does not require the match to be interactable.
        /// </summary>
        private static Selectable FindSelectable(Transform root, string name) {
            foreach (Selectable selectable in root.GetComponentsInChildren<Selectable>(true)) {
                if (selectable != null && selectable.gameObject.activeInHierarchy && selectable.enabled && string.Equals(selectable.gameObject.name, name, StringComparison.Ordinal)) {
                    return selectable;
                }
            }
            return null;
        }
        /// <summary>
        /// A Selectable counts as an expanded entry when its full path from the scene root contains
        /// "ExpandedContent" anywhere, as a case-sensitive substring. That includes ancestor names
        /// above the chooser. The entries are then sorted by sibling index, as the rows are.
        /// </summary>
        private static List<Selectable> CollectExpandedSelectables(Transform root) {
            List<Selectable> result = new List<Selectable>();
            foreach (Selectable selectable in root.GetComponentsInChildren<Selectable>(true)) {
                if (selectable != null && selectable.gameObject.activeInHierarchy && selectable.enabled && selectable.IsInteractable() && GetPath(selectable.transform).Contains("ExpandedContent")) {
                    result.Add(selectable);
                }
            }
            result.Sort((x, y) => x.transform.GetSiblingIndex().CompareTo(y.transform.GetSiblingIndex()));
            return result;
        }
        /// <summary>
        /// Applies the same readiness checks as FocusExpandedRow but returns null instead of
        /// reporting. A failure is reported only when the field is missing or the read throws.
        /// </summary>
        private static Selectable GetFocusedRow(InnUpgradeSkillsBhv screen) {
            if (FocusedButtonField == null) {
                ReportFailure("Missing focused class-row field");
                return null;
            }
            try {
                GameObject row = FocusedButtonField.GetValue(screen) as GameObject;
                Selectable selectable = row == null ? null : row.GetComponent<Selectable>();
                return selectable != null && selectable.enabled && selectable.gameObject.activeInHierarchy && selectable.IsInteractable() ? selectable : null;
            } catch (Exception ex) {
                ReportFailure("Could not focus expanded class row", ex);
                return null;
            }
        }
        /// <summary>
        /// Tries the remembered selection first and then the lowest-index skill button. The
        /// remembered field is cleared before the null check, so a stale target is never reused on
        /// a later collapse.
        /// </summary>
        private static void FocusAfterCollapse(InnUpgradeSkillsBhv screen) {
            GameObject target = GetRememberedSelection(screen);
            if (target == null) {
                target = FindFirstSkillButton(screen);
            }
            _rememberedSelection = null;
            if (target == null) {
                // When there is nothing to focus, the user is told through the screen reader, as
                // well as the log, because focus would otherwise be lost without notice.
                ModLog.LogError2("dd2-react-b chooser collapsed but no class/select/subclass row was found");
                ScreenReaderService.Say(Loc.Get("dd2.accessibility.class_chooser_no_openable_target"));
                return;
            }
            screen.StartCoroutine(CommonUiBhv.WaitThenSelect(target));
            ModLog.LogNotice("dd2-react-b focus collapsed " + GetPath(target.transform));
        }
        /// <summary>
        /// The remembered object is checked again here because the chooser may have rebuilt, hidden
        /// or moved it while expanded.
        /// </summary>
        private static GameObject GetRememberedSelection(InnUpgradeSkillsBhv screen) {
            if (_rememberedSelection == null || !_rememberedSelection.activeInHierarchy || !_rememberedSelection.transform.IsChildOf(screen.transform)) {
                return null;
            }
            Selectable selectable = _rememberedSelection.GetComponent<Selectable>();
            if (selectable == null || !selectable.enabled || !selectable.IsInteractable()) {
                return null;
            }
            return _rememberedSelection;
        }
        /// <summary>
        /// Keeps the active, interactable button with the smallest non-negative SkillButtonIndex.
        /// For indices 2, 0 and 1, it picks 0. Negative indices are skipped. On a tie, the strict
        /// less-than keeps the button found first in hierarchy order.
        /// </summary>
        private static GameObject FindFirstSkillButton(InnUpgradeSkillsBhv screen) {
            UpgradeSkillButton[] buttons = screen.GetComponentsInChildren<UpgradeSkillButton>(true);
            UpgradeSkillButton best = null;
            int index = 0;
            while (index < buttons.Length) {
                UpgradeSkillButton button = buttons[index];
                Selectable selectable = button == null ? null : button.GetComponent<Selectable>();
                if (!(button == null) && button.gameObject.activeInHierarchy && button.SkillButtonIndex >= 0 && !(selectable == null) && selectable.enabled && selectable.IsInteractable()) {
                    if (best == null || button.SkillButtonIndex < best.SkillButtonIndex) {
                        best = button;
                    }
                }
                index++;
            }
            return best == null ? null : best.gameObject;
        }
        /// <summary>
        /// The exception, when present, is written to the log together with the message. Every call
        /// also speaks one fixed localized notice, so the user hears about a failure whatever its
        /// cause.
        /// </summary>
        private static void ReportFailure(string message, Exception ex = null) {
            if (ex == null) {
                ModLog.LogError2("dd2-react-b chooser-owned submit failed: " + message);
            } else {
                ModLog.LogError2(string.Format("dd2-react-b chooser-owned submit failed: {0}: {1}", message, ex));
            }
            ScreenReaderService.Say(Loc.Get("dd2.accessibility.class_chooser_state_unverified"));
        }
        /// <summary>
        /// Builds the name chain from the scene root down, for example Canvas/Chooser/Row. A null
        /// transform gives "&lt;null&gt;". CollectExpandedSelectables also depends on this full
        /// path for its filter, not only the log messages.
        /// </summary>
        private static string GetPath(Transform transform) {
            if (transform == null) {
                return "<null>";
            }
            string path = transform.name;
            for (Transform parent = transform.parent; parent != null; parent = parent.parent) {
                path = parent.name + "/" + path;
            }
            return path;
        }
        /// <summary>
        /// These are resolved once, when the class is first used, and are null if the members
        /// cannot be found. TryHandleSkillNavigation checks the two methods before use, and the
        /// field is checked each time it is read.
        /// </summary>
        private static readonly MethodInfo ReceiveInputMethod = AccessTools.Method(typeof(InnUpgradeSkillsBhv), "ReceiveInput", new Type[] { typeof(string), typeof(InputActionDelegateValues) }, null);
        private static readonly MethodInfo GetExpandedMethod = AccessTools.Method(typeof(InnUpgradeSkillsBhv), "GetClassSelectExpanded", null, null);
        private static readonly FieldInfo FocusedButtonField = AccessTools.Field(typeof(InnUpgradeSkillsBhv), "_focusedUpgradeSkillButton");
    }
}
