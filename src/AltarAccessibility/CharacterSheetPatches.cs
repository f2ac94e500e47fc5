/*
 * Helps keyboard users drive the game's common UI and character sheet by reaching private members
 * through HarmonyLib reflection handles, which are resolved once when each class is first used.
 * CommonUiSelectionPatch keeps a static flag that two input callbacks set and TryRememberCommonUi
 * reads; when allowed, it overwrites the common UI's remembered last selection with its first
 * selection. The other three classes each look for a character sheet on top of the screen stack
 * while the keyboard is active. They then call the sheet's own handlers or set the EventSystem
 * selection. Failures are logged, and several paths also speak a localized failure message through
 * the screen reader.
 */
using System.Collections.Generic;
using App.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Code.UI.Widgets;
using Object = UnityEngine.Object;

namespace AltarAccessibility
{
    internal static class CommonUiSelectionPatch
    {
        /// <summary>
        /// Handles to two private GameObject fields of CommonUiBhv. AccessTools.Field yields null
        /// when a field is absent, so TryRememberCommonUi checks both handles before reading or
        /// writing either one.
        /// </summary>
        private static readonly System.Reflection.FieldInfo firstSelectionField
            = HarmonyLib.AccessTools.Field(typeof(Assets.Code.UI.Managers.CommonUiBhv), StringTable.Text562());
        private static readonly System.Reflection.FieldInfo lastSelectionField
            = HarmonyLib.AccessTools.Field(typeof(Assets.Code.UI.Managers.CommonUiBhv), StringTable.Text563());
        /// <summary>
        /// Only the two input callbacks set this flag. It is cleared by ResetSuppression and by the
        /// two failure branches of TryRememberCommonUi, so it stays set after a successful call.
        /// </summary>
        private static bool suppressFocus;

        /// <summary>Set the flag when the action is performed while the keyboard is the active device.</summary>
        public static void OnSuppressFocusPerformed(Assets.Code.Inputs.InputActionDelegateValues values)
        {
            // Only the performed phase of the action counts; other phases return without touching
            // the flag.
            if (!values.m_performed)
                return;
            // Checking HasInstance first means Instance is never read before the input singleton
            // exists.
            if (!Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.Inputs.InputSystemBhv>.HasInstance())
                return;
            if (Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.Inputs.InputSystemBhv>.Instance.ActiveInputDevice
                != Assets.Code.Inputs.InputSystemBhv.InputDevice.KEYBOARD)
                return;
            suppressFocus = true;
            global::Diagnostics.ModLog.LogLabeled((StringTable.Text555()), (StringTable.Text556()));
        }

        /// <summary>Set the flag when the second action is performed while the keyboard is the active device.</summary>
        public static void OnSuppressFocusPerformedAlt(Assets.Code.Inputs.InputActionDelegateValues values)
        {
            if (!values.m_performed)
                return;
            if (!Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.Inputs.InputSystemBhv>.HasInstance())
                return;
            if (Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.Inputs.InputSystemBhv>.Instance.ActiveInputDevice
                != Assets.Code.Inputs.InputSystemBhv.InputDevice.KEYBOARD)
                return;
            // Same guards as OnSuppressFocusPerformed; only the second log label differs, so the
            // log shows which action set the flag.
            suppressFocus = true;
            global::Diagnostics.ModLog.LogLabeled((StringTable.Text555()), (StringTable.Text557()));
        }

        /// <summary>
        /// Returns true only after the remembered last selection has been replaced by the first
        /// selection. It returns false when neither the flag nor the inn-with-keyboard condition
        /// holds, when commonUi is null, or when a field handle or the first selection is missing.
        /// </summary>
        public static bool TryRememberCommonUi(Assets.Code.UI.Managers.CommonUiBhv commonUi)
        {
            bool innKeyboard = Assets.Code.Game.GameModeMgr.CurrentMode == Assets.Code.Game.GameModeType.INN
                && Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.Inputs.InputSystemBhv>.HasInstance()
                && Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.Inputs.InputSystemBhv>.Instance.ActiveInputDevice
                    == Assets.Code.Inputs.InputSystemBhv.InputDevice.KEYBOARD;
            // Either condition is enough to continue. For example, with the flag clear, mode INN
            // and keyboard active, innKeyboard is true and the method proceeds; with the flag
            // clear and a non-keyboard device, it returns false.
            if ((!suppressFocus && !innKeyboard) || commonUi == null)
                return false;

            if (firstSelectionField == null || lastSelectionField == null)
            {
                // Clearing the flag means later calls proceed only under the inn-keyboard
                // condition until an input callback sets the flag again.
                suppressFocus = false;
                global::Diagnostics.ModLog.LogError2((StringTable.Text558()));
                Dd2Accessibility.Services.ScreenReaderService.Say(
                    Dd2Accessibility.Localization.Loc.Get((StringTable.Text476())));
                return false;
            }

            GameObject firstSelection = firstSelectionField.GetValue(commonUi) as GameObject;
            if (firstSelection == null)
            {
                // A null first selection would leave nothing to copy, so the method reports the
                // failure the same way as a missing field.
                suppressFocus = false;
                global::Diagnostics.ModLog.LogWarning2((StringTable.Text559()));
                Dd2Accessibility.Services.ScreenReaderService.Say(
                    Dd2Accessibility.Localization.Loc.Get((StringTable.Text476())));
                return false;
            }

            GameObject lastSelection = lastSelectionField.GetValue(commonUi) as GameObject;
            // The sheet is hidden only when a different selection was remembered and the sheet is
            // currently showing. If the last selection is null or already equals the first, the
            // sheet stays as it is.
            if (lastSelection != null && lastSelection != firstSelection && commonUi.IsCharacterSheetActive)
                commonUi.HideCharacterSheet();

            lastSelectionField.SetValue(commonUi, firstSelection);
            // The log text records which condition let the call through: the inn-keyboard case or
            // the flag.
            global::Diagnostics.ModLog.LogNotice((innKeyboard ? (StringTable.Text561()) : (StringTable.Text560())));
            return true;
        }

        /// <summary>Clear the flag.</summary>
        public static void ResetSuppression()
        {
            suppressFocus = false;
        }
    }

    /// <summary>
    /// Moves the open sheet's top-bar tab by calling the sheet's private int-taking method, and
    /// reads the result back through a private field.
    /// </summary>
    internal static class CharacterSheetTabCycler
    {
        private static readonly System.Reflection.MethodInfo setActiveTabMethod
            = HarmonyLib.AccessTools.Method(typeof(Assets.Code.UI.Widgets.CharacterSheetUiBhv), StringTable.Text571(), new System.Type[]
            {
                typeof(int),
            });
        private static readonly System.Reflection.FieldInfo activeTabField
            = HarmonyLib.AccessTools.Field(typeof(Assets.Code.UI.Widgets.CharacterSheetUiBhv), StringTable.Text572());
        private static readonly System.Reflection.FieldInfo topBarField
            = HarmonyLib.AccessTools.Field(typeof(Assets.Code.UI.Widgets.CharacterSheetUiBhv), StringTable.Text573());
        /// <summary>Cycle the open sheet's top-bar tab one step, skipping disabled tabs.</summary>
        public static bool TryCycleTab(TabCycleDirection direction)
        {
            Assets.Code.UI.Widgets.CharacterSheetUiBhv sheet;
            if (!TryGetOpenSheet(out sheet))
                return false;

            // All three handles are needed. If any is missing, the call logs the direction and
            // returns false without touching the sheet.
            if (setActiveTabMethod == null || activeTabField == null || topBarField == null)
            {
                global::Diagnostics.ModLog.LogError2(string.Format((StringTable.Text564()), (object)direction));
                return false;
            }

            try
            {
                Assets.Code.UI.CharacterSheetTopBarUiBhv topBar
                    = topBarField.GetValue(sheet) as Assets.Code.UI.CharacterSheetTopBarUiBhv;
                // A missing top bar or a tab count of zero would leave the loop below with nothing
                // to try, so the call stops here.
                if (topBar == null || topBar.TabCount <= 0)
                {
                    global::Diagnostics.ModLog.LogWarning2((StringTable.Text565()));
                    return false;
                }

                // Previous maps to -1. Every other direction value maps to +1.
                int step = direction == TabCycleDirection.Previous ? -1 : 1;
                global::Diagnostics.ModLog.LogLabeled((direction == TabCycleDirection.Previous ? (StringTable.Text567()) : (StringTable.Text566())), string.Format((StringTable.Text568()), (object)direction));

                // Step once per attempt, then take the first enabled tab.
                for (int attempt = 0; attempt < topBar.TabCount; attempt++)
                {
                    // The active tab is read again on each attempt, so every step starts from
                    // where the sheet actually settled. Whatever index the sheet's method chooses
                    // for current + step is read back rather than assumed. For example, with 3
                    // tabs, active 0 and Next, the first attempt sets 1; if tab 1 is disabled, the
                    // second attempt steps on from 1.
                    int current = (int)activeTabField.GetValue(sheet);
                    setActiveTabMethod.Invoke(sheet, new object[]
                    {
                        current + step,
                    });
                    int activeTab = (int)activeTabField.GetValue(sheet);
                    Assets.Code.UI.CharacterSheetTabBhv tab = topBar.GetTab(activeTab);
                    // A tab counts as usable only when it exists, its own GameObject is active,
                    // and its Button exists and is interactable.
                    if (tab != null && tab.gameObject.activeSelf && tab.Button != null && tab.Button.interactable)
                        return true;
                }

                // After TabCount attempts with no usable tab, the sheet keeps whatever tab the
                // last step produced.
                global::Diagnostics.ModLog.LogWarning2(string.Format((StringTable.Text569()), (object)direction));
                return false;
            }
            catch (System.Exception e)
            {
                // Reflection invoke failures and bad casts of the active-tab value land here. They
                // are logged with the direction and return false.
                global::Diagnostics.ModLog.LogError2(string.Format((StringTable.Text570()), (object)direction, (object)e));
                return false;
            }
        }

        /// <summary>
        /// Succeeds only with the keyboard active, a screen stack singleton, and a top-most screen
        /// object that carries an active CharacterSheetUiBhv. GetComponent looks only at that
        /// object itself, not at its children.
        /// </summary>
        private static bool TryGetOpenSheet(out Assets.Code.UI.Widgets.CharacterSheetUiBhv sheet)
        {
            sheet = null;
            if (!Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.Inputs.InputSystemBhv>.HasInstance()
                || Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.Inputs.InputSystemBhv>.Instance.ActiveInputDevice
                    != Assets.Code.Inputs.InputSystemBhv.InputDevice.KEYBOARD)
                return false;
            if (!Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.UI.Screens.ScreenStackBhv>.HasInstance())
                return false;
            Assets.Code.UI.Screens.ScreenStackBhv.ScreenOrderItem topScreen
                = Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.UI.Screens.ScreenStackBhv>.Instance
                    .GetTopMostScreenInstance();
            if (topScreen == null || topScreen.m_screenObj == null)
                return false;
            sheet = topScreen.m_screenObj.GetComponent<Assets.Code.UI.Widgets.CharacterSheetUiBhv>();
            return sheet != null && sheet.gameObject.activeInHierarchy;
        }
    }

    /// <summary>
    /// Changes the open sheet's panel by calling one of the sheet's private input handlers with a
    /// made-up action name and input values.
    /// </summary>
    internal static class CharacterSheetPageNavigation
    {
        /// <summary>
        /// Both handlers take an action name and InputActionDelegateValues, the same shape as the
        /// input callbacks.
        /// </summary>
        private static readonly System.Reflection.MethodInfo previousPanelMethod
            = HarmonyLib.AccessTools.Method(typeof(Assets.Code.UI.Widgets.CharacterSheetUiBhv), StringTable.Text579(), new System.Type[]
            {
                typeof(string),
                typeof(Assets.Code.Inputs.InputActionDelegateValues),
            });
        private static readonly System.Reflection.MethodInfo nextPanelMethod
            = HarmonyLib.AccessTools.Method(typeof(Assets.Code.UI.Widgets.CharacterSheetUiBhv), StringTable.Text580(), new System.Type[]
            {
                typeof(string),
                typeof(Assets.Code.Inputs.InputActionDelegateValues),
            });
        /// <summary>Switch the open sheet to its adjacent panel via the game's own navigation handler.</summary>
        public static bool TrySwitchPage(PageDirection direction)
        {
            Assets.Code.UI.Widgets.CharacterSheetUiBhv sheet;
            if (!TryGetOpenSheet(out sheet))
                return false;

            System.Reflection.MethodInfo handler = direction == PageDirection.Previous ? previousPanelMethod : nextPanelMethod;
            // Only the handler for the requested direction has to resolve; the other may be null
            // without affecting this call.
            if (handler == null)
            {
                global::Diagnostics.ModLog.LogError2(string.Format((StringTable.Text574()), (object)direction));
                return false;
            }

            string actionName = direction == PageDirection.Previous ? (StringTable.Text576()) : (StringTable.Text575());
            // Values built here stand in for an input-system event, so the handler runs as if the
            // named action had fired.
            var values = new Assets.Code.Inputs.InputActionDelegateValues(
                true, false, false, 0f, (StringTable.CachedText350()));

            global::Diagnostics.ModLog.LogLabeled(actionName, string.Format((StringTable.Text577()), (object)direction));
            try
            {
                handler.Invoke(sheet, new object[]
                {
                    actionName,
                    values,
                });
                // True means only that the handler returned without throwing; whether the panel
                // changed is not checked.
                return true;
            }
            catch (System.Exception e)
            {
                global::Diagnostics.ModLog.LogError2(string.Format((StringTable.Text578()), (object)direction, (object)e));
                return false;
            }
        }

        /// <summary>
        /// Same lookup as CharacterSheetTabCycler.TryGetOpenSheet, and it keeps the same keyboard
        /// and top-most-screen requirements.
        /// </summary>
        private static bool TryGetOpenSheet(out Assets.Code.UI.Widgets.CharacterSheetUiBhv sheet)
        {
            sheet = null;
            if (!Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.Inputs.InputSystemBhv>.HasInstance()
                || Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.Inputs.InputSystemBhv>.Instance.ActiveInputDevice
                    != Assets.Code.Inputs.InputSystemBhv.InputDevice.KEYBOARD)
                return false;
            if (!Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.UI.Screens.ScreenStackBhv>.HasInstance())
                return false;
            Assets.Code.UI.Screens.ScreenStackBhv.ScreenOrderItem topScreen
                = Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.UI.Screens.ScreenStackBhv>.Instance
                    .GetTopMostScreenInstance();
            if (topScreen == null || topScreen.m_screenObj == null)
                return false;
            sheet = topScreen.m_screenObj.GetComponent<Assets.Code.UI.Widgets.CharacterSheetUiBhv>();
            return sheet != null && sheet.gameObject.activeInHierarchy;
        }
    }

    /// <summary>
    /// Handles tooltip toggling, logging and EventSystem selection for the open character sheet.
    /// </summary>
    internal static class CharacterSheetFocusPatch
    {
        private static readonly System.Reflection.MethodInfo tooltipMethod
            = HarmonyLib.AccessTools.Method(typeof(Assets.Code.UI.Widgets.CharacterSheetUiBhv), StringTable.Text601(), new System.Type[]
            {
                typeof(string),
                typeof(Assets.Code.Inputs.InputActionDelegateValues),
            });
        /// <summary>
        /// Handle to the sheet's private list of panel GameObjects, which RestoreSelection searches
        /// through.
        /// </summary>
        private static readonly System.Reflection.FieldInfo panelListField
            = HarmonyLib.AccessTools.Field(typeof(Assets.Code.UI.Widgets.CharacterSheetUiBhv), StringTable.Text602());

        /// <summary>Toggle the tooltip on the open character sheet via the game's own tooltip handler.</summary>
        public static bool TryActivateTooltip()
        {
            Assets.Code.UI.Widgets.CharacterSheetUiBhv sheet;
            if (!TryGetOpenSheet(out sheet))
                return false;

            if (tooltipMethod == null)
            {
                global::Diagnostics.ModLog.LogError2((StringTable.Text581()));
                return false;
            }

            // The tooltip state is captured before the call so a toggle that never entered tooltip
            // view can be logged.
            bool wasInTooltip = sheet.InTooltipView;
            // A selection inside the sheet is set before the handler runs. The result is ignored,
            // so the toggle is attempted even when nothing could be selected.
            EnsureSelection(sheet);
            var values = new Assets.Code.Inputs.InputActionDelegateValues(
                true, false, false, 0f, (StringTable.CachedText350()));

            global::Diagnostics.ModLog.LogLabeled((StringTable.Text582()), (StringTable.Text583()));
            try
            {
                tooltipMethod.Invoke(sheet, new object[]
                {
                    (StringTable.Text582()),
                    values,
                });
                // A notice is logged only when the view was off both before and after the call.
                // Leaving tooltip view is not logged.
                if (!wasInTooltip && !sheet.InTooltipView)
                    global::Diagnostics.ModLog.LogNotice((StringTable.Text584()));
                return true;
            }
            catch (System.Exception e)
            {
                global::Diagnostics.ModLog.LogError2(string.Format((StringTable.Text585()), (object)e));
                return false;
            }
        }

        /// <summary>Log the sheet's target when the keyboard becomes active while the tooltip view is open.</summary>
        public static bool OnActiveInputDeviceChanged(Assets.Code.UI.Widgets.CharacterSheetUiBhv sheet,
            Assets.Code.UI.Events.EventActiveInputDeviceChanged deviceEvent)
        {
            // Returns true and logs the sheet's path only when the device switched to the keyboard
            // while this sheet shows its tooltip view.
            if (sheet == null || deviceEvent == null || deviceEvent.m_inputDevice != Assets.Code.Inputs.InputSystemBhv.InputDevice.KEYBOARD
                || !sheet.InTooltipView)
                return false;
            global::Diagnostics.ModLog.LogNotice((StringTable.Text586() + TransformPaths.GetPath(sheet.transform)));
            return true;
        }

        /// <summary>Log the open sheet's target when the tooltip action is performed.</summary>
        public static bool OnTooltipPerformed(Assets.Code.Inputs.InputActionDelegateValues values)
        {
            Assets.Code.UI.Widgets.CharacterSheetUiBhv sheet;
            // Returns false without logging when the action was not performed or no sheet is open.
            if (!values.m_performed || !TryGetOpenSheet(out sheet))
                return false;
            global::Diagnostics.ModLog.LogLabeled((StringTable.Text587()),
                (StringTable.Text588() + TransformPaths.GetPath(sheet.transform)));
            return true;
        }

        /// <summary>
        /// Acts only when the given sheet is the open top-most sheet and in tooltip view. It keeps
        /// a current selection that is focusable inside the sheet; otherwise it selects the first
        /// interactable Selectable found in the panel list.
        /// </summary>
        public static void RestoreSelection(Assets.Code.UI.Widgets.CharacterSheetUiBhv sheet)
        {
            if (sheet == null)
            {
                ReportFailure((StringTable.Text589()));
                return;
            }

            Assets.Code.UI.Widgets.CharacterSheetUiBhv openSheet;
            // Not being applicable is not a failure, so this return is silent and nothing is
            // spoken.
            if (!sheet.InTooltipView || !TryGetOpenSheet(out openSheet) || openSheet != sheet)
                return;

            if (EventSystem.current == null)
            {
                ReportFailure((StringTable.Text590()));
                return;
            }

            GameObject selected = EventSystem.current.currentSelectedGameObject;
            if (IsFocusableInSheet(sheet, selected))
            {
                global::Diagnostics.ModLog.LogNotice((StringTable.Text591() + TransformPaths.GetPath(selected.transform)));
                return;
            }

            List<GameObject> panels;
            if (!TryGetPanelList(sheet, out panels))
                return;

            Selectable first = FindFirstSelectable(panels);
            if (first == null)
            {
                ReportFailure((StringTable.Text592()));
                return;
            }

            // The new selection goes to the first match, in panel list order and then hierarchy
            // order within each panel.
            EventSystem.current.SetSelectedGameObject(first.gameObject);
            global::Diagnostics.ModLog.LogNotice((StringTable.Text593() + TransformPaths.GetPath(first.transform)));
        }

        private static bool TryGetOpenSheet(out Assets.Code.UI.Widgets.CharacterSheetUiBhv sheet)
        {
            sheet = null;
            if (!Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.Inputs.InputSystemBhv>.HasInstance()
                || Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.Inputs.InputSystemBhv>.Instance.ActiveInputDevice
                    != Assets.Code.Inputs.InputSystemBhv.InputDevice.KEYBOARD)
                return false;
            if (!Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.UI.Screens.ScreenStackBhv>.HasInstance())
                return false;
            Assets.Code.UI.Screens.ScreenStackBhv.ScreenOrderItem topScreen
                = Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.UI.Screens.ScreenStackBhv>.Instance
                    .GetTopMostScreenInstance();
            if (topScreen == null || topScreen.m_screenObj == null)
                return false;
            sheet = topScreen.m_screenObj.GetComponent<Assets.Code.UI.Widgets.CharacterSheetUiBhv>();
            return sheet != null && sheet.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Transform.IsChildOf is also true for the sheet's own transform, so the sheet object
        /// itself passes this test when it has an enabled, interactable Selectable.
        /// </summary>
        private static bool IsFocusableInSheet(Assets.Code.UI.Widgets.CharacterSheetUiBhv sheet, GameObject target)
        {
            if (sheet == null || target == null || !target.activeInHierarchy || !target.transform.IsChildOf(sheet.transform))
                return false;
            Selectable selectable = target.GetComponent<Selectable>();
            return selectable != null && selectable.enabled && selectable.IsInteractable();
        }

        /// <summary>
        /// Reports three distinct failures: a missing field handle, an exception while reading it,
        /// and a value that is null or not a List&lt;GameObject&gt; (the as-cast yields null).
        /// </summary>
        private static bool TryGetPanelList(Assets.Code.UI.Widgets.CharacterSheetUiBhv sheet, out List<GameObject> panels)
        {
            panels = null;
            if (panelListField == null)
            {
                ReportFailure((StringTable.Text594()));
                return false;
            }

            try
            {
                panels = panelListField.GetValue(sheet) as List<GameObject>;
            }
            catch (System.Exception e)
            {
                global::Diagnostics.ModLog.LogError2(string.Format((StringTable.Text595()), (object)e));
                Dd2Accessibility.Services.ScreenReaderService.Say(
                    Dd2Accessibility.Localization.Loc.Get((StringTable.Text476())));
                return false;
            }

            if (panels == null)
            {
                ReportFailure((StringTable.Text596()));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Skips null and inactive panels. GetComponentsInChildren without includeInactive already
        /// leaves out inactive children, and the extra checks keep only enabled, interactable ones.
        /// An empty list returns null.
        /// </summary>
        private static Selectable FindFirstSelectable(List<GameObject> panels)
        {
            for (int i = 0; i < panels.Count; i++)
            {
                GameObject panel = panels[i];
                if (panel == null || !panel.activeInHierarchy)
                    continue;
                Selectable[] candidates = panel.GetComponentsInChildren<Selectable>();
                for (int j = 0; j < candidates.Length; j++)
                {
                    Selectable candidate = candidates[j];
                    if (candidate != null && candidate.gameObject.activeInHierarchy && candidate.enabled && candidate.IsInteractable())
                        return candidate;
                }
            }

            return null;
        }

        /// <summary>
        /// Each failure is both logged with a common prefix and spoken as the localized failure
        /// message.
        /// </summary>
        private static void ReportFailure(string reason)
        {
            global::Diagnostics.ModLog.LogWarning2((StringTable.Text597() + reason));
            Dd2Accessibility.Services.ScreenReaderService.Say(
                Dd2Accessibility.Localization.Loc.Get((StringTable.Text476())));
        }

        /// <summary>Select the open sheet's first focusable widget; returns false when none is reachable.</summary>
        private static bool EnsureSelection(Assets.Code.UI.Widgets.CharacterSheetUiBhv sheet)
        {
            if (sheet == null)
                return false;
            if (EventSystem.current == null)
            {
                global::Diagnostics.ModLog.LogWarning2((StringTable.Text598()));
                return false;
            }

            GameObject selected = EventSystem.current.currentSelectedGameObject;
            // Any existing selection under the sheet is kept even if it is not interactable, which
            // is a looser test than IsFocusableInSheet.
            if (selected != null && selected.transform.IsChildOf(sheet.transform))
                return true;

            Selectable initial = FindInitialSelectable(sheet);
            if (initial == null)
            {
                global::Diagnostics.ModLog.LogNotice((StringTable.Text599()));
                return false;
            }

            EventSystem.current.SetSelectedGameObject(initial.gameObject);
            global::Diagnostics.ModLog.LogNotice((StringTable.Text600() + TransformPaths.GetPath(initial.transform)));
            return true;
        }

        /// <summary>
        /// Falls back to the whole sheet when the active tab has no panel or the panel has no
        /// usable Selectable. Returns null when neither has one.
        /// </summary>
        private static Selectable FindInitialSelectable(Assets.Code.UI.Widgets.CharacterSheetUiBhv sheet)
        {
            // Prefer the active tab's panel.
            GameObject tabPanel = sheet.GetTabPanel(sheet.ActiveTab);
            if (tabPanel != null)
            {
                List<Selectable> panelSelectables = CollectSelectables(tabPanel);
                if (panelSelectables.Count > 0)
                    return panelSelectables[0];
            }

            List<Selectable> sheetSelectables = CollectSelectables(sheet.gameObject);
            return sheetSelectables.Count > 0 ? sheetSelectables[0] : null;
        }

        private static List<Selectable> CollectSelectables(GameObject root)
        {
            var result = new List<Selectable>();
            if (root == null)
                return result;
            // Inactive components are gathered here too, then dropped by the activeInHierarchy
            // test, so only active, enabled, interactable ones are returned in hierarchy order.
            Selectable[] candidates = root.GetComponentsInChildren<Selectable>(true);
            for (int i = 0; i < candidates.Length; i++)
            {
                Selectable candidate = candidates[i];
                if (candidate != null && candidate.gameObject.activeInHierarchy && candidate.enabled && candidate.IsInteractable())
                    result.Add(candidate);
            }

            return result;
        }
    }
}
