/*
 * Tracks options menus and, on their controls page, voices control changes and manages gamepad
 * focus. RegisterMenu and UnregisterMenu keep a set of instance IDs that the other public entry
 * points check, and they subscribe to input-device changes on the first registration and
 * unsubscribe when the set empties. SelectTab makes a menu _active when its controls tab page is
 * showing and the tab button is selected. It then hooks toggle and input listeners that announce
 * through ControlLabelReader and, under a gamepad, turns off activate-on-select for input fields.
 * The original flags are remembered so RestoreInputFieldActivation can put them back, and private
 * menu members are reached by reflection, with failures logged and often voiced as a generic
 * error.
 */
using System.Collections.Generic;
using System.Reflection;
using Accessibility.ScreenNavigation;
using Assets.Code.Events;
using Assets.Code.Inputs;
using Assets.Code.UI.Events;
using Assets.Code.UI.Options;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Diagnostics;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Accessibility
{
    internal static class OptionsMenuNavigator
    {
        /// <summary>
        /// Passed as the listener priority when subscribing to EventActiveInputDeviceChanged.
        /// </summary>
        private const int DeviceChangedPriority = -1000;

        /// <summary>
        /// Instance IDs of registered menus; a menu that is not in this set is ignored by
        /// SelectTab, FocusFirstEmptyField and GetActiveTabButton.
        /// </summary>
        private static readonly HashSet<int> AttachedOptions = new HashSet<int>();
        /// <summary>
        /// The exact delegate is stored per control so RemoveInputFieldListeners can detach it, and
        /// so AttachControlListeners can skip controls it has already hooked.
        /// </summary>
        private static readonly Dictionary<Toggle, UnityAction<bool>> ToggleHandlers =
            new Dictionary<Toggle, UnityAction<bool>>();
        private static readonly Dictionary<TMP_InputField, UnityAction<string>> InputHandlers =
            new Dictionary<TMP_InputField, UnityAction<string>>();
        /// <summary>
        /// Holds each field's original shouldActivateOnSelect, recorded only on the first
        /// suppression, so later suppressions do not overwrite the true original with false.
        /// </summary>
        private static readonly Dictionary<TMP_InputField, bool> InputActivationStates =
            new Dictionary<TMP_InputField, bool>();
        /// <summary>
        /// Resolved once at class initialisation; a null here makes OptionsTabs log and speak an
        /// error on every lookup.
        /// </summary>
        private static readonly FieldInfo TabsField = AccessTools.Field(
            typeof(OptionsMenuUiBhv),
            "m_tabs"
        );
        private static readonly FieldInfo ResetButtonsField = AccessTools.Field(
            typeof(OptionsMenuUiBhv),
            "m_resetButtons"
        );
        private static readonly FieldInfo NumberInputField = AccessTools.Field(
            typeof(OptionsMenuUiBhv),
            "m_numberInputField"
        );
        private static readonly FieldInfo ControlsContainerField = AccessTools.Field(
            typeof(OptionsMenuUiBhv),
            "m_controlsContainer"
        );
        /// <summary>
        /// Null when no method with this name and a single Selectable parameter exists;
        /// FocusFirstEmptyField checks for that before invoking it.
        /// </summary>
        private static readonly MethodInfo TryUnbindControlMethod = AccessTools.Method(
            typeof(OptionsMenuUiBhv),
            "TryUnbindControl",
            new[] { typeof(Selectable) }
        );
        /// <summary>
        /// The menu whose controls page was last entered through SelectTab; the device-change
        /// handler acts only on this menu.
        /// </summary>
        private static OptionsMenuUiBhv _active;

        public static void RegisterMenu(OptionsMenuUiBhv options)
        {
            if (options == null)
            {
                ModLog.LogNotice(Loc.Get("audio.warn.optionsAttachWithoutOptions"));
                return;
            }

            // Uses a set, so registering the same menu twice adds nothing; the event subscription
            // is guarded separately.
            AttachedOptions.Add(options.GetInstanceID());
            SubscribeToInputHeuristics();
            ModLog.LogNotice(Loc.Get("audio.msg.optionsAttach") + Path(options.transform));
        }

        public static void UnregisterMenu(OptionsMenuUiBhv options)
        {
            if (options == null) return;

            // Restores this menu's field flags and detaches its listeners before clearing _active.
            // The device event is dropped only once no registered menus remain.
            AttachedOptions.Remove(options.GetInstanceID());
            RestoreInputFieldActivation(options);
            RemoveInputFieldListeners(options);
            if (ReferenceEquals(_active, options)) _active = null;
            if (AttachedOptions.Count == 0 && _inputHeuristicsSubscribed)
            {
                EventManager.RemoveListener<EventActiveInputDeviceChanged>(OnActiveInputDeviceChanged);
                _inputHeuristicsSubscribed = false;
            }
            ModLog.LogNotice(Loc.Get("audio.msg.optionsDetach") + Path(options.transform));
        }

        /// <summary>
        /// page is an index into m_tabs, and an out-of-range index yields no tab. Controls mode
        /// needs the Controls group, an active page, and the current selection on or under the tab
        /// button; anything else is treated as leaving the controls page.
        /// </summary>
        public static void SelectTab(OptionsMenuUiBhv options, int page)
        {
            if (options == null || !AttachedOptions.Contains(options.GetInstanceID())) return;
            OptionsMenuUiBhv.OptionsTab tab = TabForPage(options, page);
            bool controlsPage = tab != null &&
                                tab.m_group == OptionsValue.OptionGroup.Controls &&
                                tab.m_page != null && tab.m_page.activeInHierarchy &&
                                TabSelected(tab);
            if (!controlsPage)
            {
                RestoreInputFieldActivation(options);
                if (ReferenceEquals(_active, options)) _active = null;
                return;
            }

            _active = options;
            ScreenTextSnapshot.LogHierarchy("選項操作頁", tab.m_page);
            AttachControlListeners(options);
            // With keyboard or mouse the listeners stay attached, but input fields keep their
            // normal activate-on-select behaviour.
            if (!GamepadMode())
            {
                RestoreInputFieldActivation(options);
                return;
            }
            DisableInputFieldActivation(options);
            // Navigable walks down from m_firstSelected to the first usable control that is not a
            // text field. If even that result is unusable or there is no EventSystem, the tab name
            // is spoken instead of moving focus.
            Selectable selection = Navigable(tab.m_firstSelected);
            if (selection == null || !selection.enabled || !selection.gameObject.activeInHierarchy ||
                !selection.IsInteractable() || EventSystem.current == null)
            {
                ModLog.LogWarning2(Loc.Get("audio.warn.optionsSelectionFallback"));
                Announce(tab);
                return;
            }
            if (EventSystem.current.currentSelectedGameObject == selection.gameObject) return;

            ModLog.LogNotice(Loc.Get("audio.msg.optionsSelect") + Path(selection.transform));
            EventSystem.current.SetSelectedGameObject(selection.gameObject);
        }

        /// <summary>
        /// Acts only when the controls page is showing and the shared number input exists and is
        /// empty. Every container child outside the reset-button list must supply an active
        /// Selectable, and a single bad child aborts before any unbind runs. TryUnbindControl is
        /// then invoked on each bind control and finally on the number input, stopping at the first
        /// failure; unbinds already made are not undone.
        /// </summary>
        public static void FocusFirstEmptyField(OptionsMenuUiBhv options)
        {
            if (options == null || !AttachedOptions.Contains(options.GetInstanceID()) ||
                TabForCurrentPage(options) == null) return;

            TMP_InputField input = CurrentNumberInput(options);
            if (input == null || !string.IsNullOrEmpty(input.text)) return;

            Transform controls = ControlsContainer(options);
            List<Transform> dynamicChildren = ControlsChildren(options);
            if (controls == null || dynamicChildren == null || TryUnbindControlMethod == null)
            {
                Disarm("無法啟用綁定表單返回，請先用 Esc 離開。");
                return;
            }

            // Example: container children A, B and R, with R listed in m_resetButtons. R is
            // skipped, while A and B each add the first Selectable found under them, so the count
            // is 2.
            List<Selectable> bindControls = new List<Selectable>();
            foreach (Transform child in controls)
            {
                if (child == null || dynamicChildren.Contains(child)) continue;
                Selectable selectable = child.GetComponentInChildren<Selectable>();
                if (!child.gameObject.activeInHierarchy || selectable == null)
                {
                    Disarm("操作表單有無法啟動的項目：" + Path(child));
                    return;
                }
                bindControls.Add(selectable);
            }
            if (bindControls.Count == 0)
            {
                Disarm("操作表單沒有啟用中的綁定控制項，請先用 Esc 離開。");
                return;
            }

            for (int i = 0; i < bindControls.Count; i++)
                if (!TryUnbindControl(options, bindControls[i])) return;
            if (!TryUnbindControl(options, input)) return;

            ScreenTextSnapshot.LogHierarchy("選項綁定控制項", controls.gameObject);
            ModLog.LogNotice(string.Format(
                "選項表單閱讀模式啟用，已啟用 {0} 個按鍵綁定項和數字輸入欄位的返回鍵。",
                bindControls.Count));
        }

        /// <summary>
        /// Reads the private reset-button list, whose entries are excluded from the bind controls.
        /// Null on a missing field, null options or a read exception, and the exception is logged
        /// as an error.
        /// </summary>
        private static List<Transform> ControlsChildren(OptionsMenuUiBhv options)
        {
            if (ResetButtonsField == null || options == null) return null;
            try
            {
                return ResetButtonsField.GetValue(options) as List<Transform>;
            }
            catch (System.Exception ex)
            {
                ModLog.LogError2(string.Format("{0}{1}{2}{3}",
                    "無法讀取重設按鈕清單：",
                    ex.GetType().Name,
                    Loc.Get("audio.warn.optionsNumberInputFailMid"),
                    ex.Message));
                return null;
            }
        }

        private static bool TryUnbindControl(OptionsMenuUiBhv options, Selectable control)
        {
            try
            {
                TryUnbindControlMethod.Invoke(options, new object[] { control });
                return true;
            }
            catch (System.Exception ex)
            {
                // MethodInfo.Invoke wraps exceptions thrown by the target in
                // TargetInvocationException, so the inner exception is unwrapped to log the real
                // cause.
                System.Exception cause = ex.InnerException ?? ex;
                Disarm(string.Format("{0}{1}{2}{3}",
                    "解除按鍵綁定失敗：",
                    cause.GetType().Name,
                    Loc.Get("audio.warn.optionsNumberInputFailMid"),
                    cause.Message));
                return false;
            }
        }

        /// <summary>
        /// Returns the controls tab's button only under a gamepad, when the current selection lies
        /// inside that tab's page; otherwise it returns null.
        /// </summary>
        public static Button GetActiveTabButton(OptionsMenuUiBhv options)
        {
            if (options == null || !AttachedOptions.Contains(options.GetInstanceID()) ||
                !GamepadMode() || EventSystem.current == null ||
                EventSystem.current.currentSelectedGameObject == null) return null;
            OptionsMenuUiBhv.OptionsTab tab = TabForCurrentPage(options);
            if (tab == null || tab.m_button == null ||
                !IsDescendantOrSelf(EventSystem.current.currentSelectedGameObject, tab.m_page)) return null;
            return tab.m_button;
        }

        public static void SelectTabButton(OptionsMenuUiBhv options, Button backButton, bool handled)
        {
            // A handled back press needs nothing more. If the menu is inactive or there is no
            // EventSystem, only an error is spoken. A usable back button gets selected; otherwise
            // focus is handed to OptionsMenuFocuser.FocusFirstOptionControl.
            if (handled) return;
            if (options == null || !options.gameObject.activeInHierarchy || EventSystem.current == null)
            {
                ModLog.LogWarning2("返回目標失效，保留 vanilla BACK。");
                ScreenReaderService.Say(Loc.Get("menu.error.action"));
                return;
            }
            if (backButton != null && backButton.enabled && backButton.gameObject.activeInHierarchy &&
                backButton.IsInteractable())
            {
                ModLog.LogNotice(string.Format(
                    "{0}{1}",
                    Loc.Get("audio.msg.optionsBackActivate"),
                    Path(backButton.transform)));
                EventSystem.current.SetSelectedGameObject(backButton.gameObject);
                return;
            }

            ModLog.LogWarning2("返回按鈕不可用，保留 vanilla BACK。");
            OptionsMenuFocuser.FocusFirstOptionControl(options);
        }

        /// <summary>
        /// True only when the selection lies under the page of the currently visible controls tab;
        /// ControlLabelReader and Announce both gate on this.
        /// </summary>
        public static bool IsInsideMenu(GameObject selected)
        {
            if (selected == null) return false;
            OptionsMenuUiBhv options = selected.GetComponentInParent<OptionsMenuUiBhv>(true);
            if (options == null) return false;
            OptionsMenuUiBhv.OptionsTab tab = TabForCurrentPage(options);
            return tab != null && IsDescendantOrSelf(selected, tab.m_page);
        }

        /// <summary>
        /// Searches inactive children too. Each lambda captures its own per-iteration local, so a
        /// handler announces the control it was added to. The dictionary check means repeated
        /// SelectTab calls do not stack duplicate announcements. Toggles announce on every value
        /// change, while input fields announce only when editing ends.
        /// </summary>
        private static void AttachControlListeners(OptionsMenuUiBhv options)
        {
            Transform controls = ControlsContainer(options);
            if (controls == null)
            {
                ModLog.LogWarning2(Loc.Get("audio.warn.optionsNoControlContainer"));
                return;
            }
            Toggle[] toggles = controls.GetComponentsInChildren<Toggle>(true);
            for (int i = 0; i < toggles.Length; i++)
            {
                Toggle toggle = toggles[i];
                if (toggle == null || ToggleHandlers.ContainsKey(toggle)) continue;
                UnityAction<bool> handler = value => Announce(toggle.gameObject, Loc.Get("audio.label.toggle"));
                toggle.onValueChanged.AddListener(handler);
                ToggleHandlers.Add(toggle, handler);
            }
            TMP_InputField[] inputs = controls.GetComponentsInChildren<TMP_InputField>(true);
            for (int i = 0; i < inputs.Length; i++)
            {
                TMP_InputField input = inputs[i];
                if (input == null || InputHandlers.ContainsKey(input)) continue;
                UnityAction<string> handler = value => Announce(input.gameObject, Loc.Get("audio.label.number"));
                input.onEndEdit.AddListener(handler);
                InputHandlers.Add(input, handler);
            }
            ModLog.LogNotice(string.Format(
                Loc.Get("audio.msg.optionsControlHandlers"),
                toggles.Length,
                inputs.Length));
        }

        /// <summary>
        /// Suppresses activation on the shared number input and on every input under the container.
        /// The logged count adds one for the number input when it is present.
        /// </summary>
        private static void DisableInputFieldActivation(OptionsMenuUiBhv options)
        {
            Transform controls = ControlsContainer(options);
            if (controls == null)
            {
                ModLog.LogWarning2(Loc.Get("audio.warn.optionsNoControlDisable"));
                return;
            }

            TMP_InputField numberInput = CurrentNumberInput(options);
            SuppressSelectableActivation(numberInput);
            TMP_InputField[] inputs = controls.GetComponentsInChildren<TMP_InputField>(true);
            for (int i = 0; i < inputs.Length; i++)
                SuppressSelectableActivation(inputs[i]);
            ModLog.LogNotice(string.Format(
                Loc.Get("audio.msg.optionsActivationDisabled"),
                inputs.Length + (numberInput == null ? 0 : 1)));
        }

        private static void SuppressSelectableActivation(TMP_InputField input)
        {
            if (input == null) return;
            if (!InputActivationStates.ContainsKey(input))
                InputActivationStates.Add(input, input.shouldActivateOnSelect);
            input.shouldActivateOnSelect = false;
        }

        /// <summary>
        /// Keys are copied first because entries are removed inside the loop. Fields that belong to
        /// other menus are left alone. A destroyed field compares equal to null in Unity, so it
        /// skips both the owner check and the restore and is simply dropped.
        /// </summary>
        private static void RestoreInputFieldActivation(OptionsMenuUiBhv options)
        {
            List<TMP_InputField> fields = new List<TMP_InputField>(InputActivationStates.Keys);
            for (int i = 0; i < fields.Count; i++)
            {
                TMP_InputField input = fields[i];
                if (input != null && input.GetComponentInParent<OptionsMenuUiBhv>(true) != options) continue;
                if (input != null) input.shouldActivateOnSelect = InputActivationStates[input];
                InputActivationStates.Remove(input);
            }
        }

        /// <summary>
        /// Guards against adding the device-change listener more than once; UnregisterMenu resets
        /// it when the last menu leaves.
        /// </summary>
        private static bool _inputHeuristicsSubscribed;

        private static void SubscribeToInputHeuristics()
        {
            if (_inputHeuristicsSubscribed) return;
            EventManager.AddListener<EventActiveInputDeviceChanged>(
                OnActiveInputDeviceChanged,
                false,
                DeviceChangedPriority);
            _inputHeuristicsSubscribed = true;
        }

        /// <summary>
        /// A switch away from the gamepad restores the active menu's field flags. A switch to the
        /// gamepad re-applies suppression only while a controls page is visible.
        /// </summary>
        private static void OnActiveInputDeviceChanged(EventActiveInputDeviceChanged evt)
        {
            if (_active == null || evt == null) return;
            if (evt.m_inputDevice != Assets.Code.Inputs.InputSystemBhv.InputDevice.GAMEPAD)
            {
                RestoreInputFieldActivation(_active);
                return;
            }
            if (TabForCurrentPage(_active) != null) DisableInputFieldActivation(_active);
        }

        /// <summary>
        /// Speaks only when the control is still active, is on the controls page, and is or
        /// contains the current selection, so changes to unfocused controls stay silent. An empty
        /// label is logged with fallbackKind and the control's path.
        /// </summary>
        private static void Announce(GameObject result, string fallbackKind)
        {
            if (result == null || !result.activeInHierarchy || !IsInsideMenu(result)) return;
            if (EventSystem.current == null ||
                !IsDescendantOrSelf(EventSystem.current.currentSelectedGameObject, result)) return;
            string answer = ControlLabelReader.GetControlLabel(result);
            if (string.IsNullOrWhiteSpace(answer))
            {
                ModLog.LogWarning2(string.Format(
                    Loc.Get("audio.warn.optionsNoAnswer"),
                    fallbackKind,
                    Path(result.transform)));
                return;
            }
            ModLog.LogNotice(string.Format(
                Loc.Get("audio.msg.optionsAnswer"),
                fallbackKind,
                Path(result.transform),
                answer));
            ScreenReaderService.Say(answer);
        }

        /// <summary>
        /// Uses the same ownership filter and null handling as RestoreInputFieldActivation.
        /// Removing the stored delegate detaches exactly the listener that was added.
        /// </summary>
        private static void RemoveInputFieldListeners(OptionsMenuUiBhv options)
        {
            List<Toggle> toggles = new List<Toggle>(ToggleHandlers.Keys);
            for (int i = 0; i < toggles.Count; i++)
            {
                Toggle toggle = toggles[i];
                if (toggle != null && toggle.GetComponentInParent<OptionsMenuUiBhv>(true) != options) continue;
                if (toggle != null) toggle.onValueChanged.RemoveListener(ToggleHandlers[toggle]);
                ToggleHandlers.Remove(toggle);
            }
            List<TMP_InputField> fields = new List<TMP_InputField>(InputHandlers.Keys);
            for (int i = 0; i < fields.Count; i++)
            {
                TMP_InputField input = fields[i];
                if (input != null && input.GetComponentInParent<OptionsMenuUiBhv>(true) != options) continue;
                if (input != null) input.onEndEdit.RemoveListener(InputHandlers[input]);
                InputHandlers.Remove(input);
            }
        }

        /// <summary>
        /// Unlike the ControlLabelReader reader, a failure here also speaks the generic error.
        /// </summary>
        private static TMP_InputField CurrentNumberInput(OptionsMenuUiBhv options)
        {
            if (NumberInputField == null || options == null) return null;
            try
            {
                return NumberInputField.GetValue(options) as TMP_InputField;
            }
            catch (System.Exception ex)
            {
                ModLog.LogWarning2(string.Format("{0}{1}{2}{3}",
                    Loc.Get("audio.warn.optionsNumberInputFailFetch"),
                    ex.GetType().Name,
                    Loc.Get("audio.warn.optionsNumberInputFailMid"),
                    ex.Message));
                ScreenReaderService.Say(Loc.Get("menu.error.action"));
                return null;
            }
        }

        /// <summary>
        /// Returns the first tab in the Controls group whose page is active in the hierarchy,
        /// whatever its index; it does not look at selection.
        /// </summary>
        private static OptionsMenuUiBhv.OptionsTab TabForCurrentPage(OptionsMenuUiBhv options)
        {
            List<OptionsMenuUiBhv.OptionsTab> tabs = OptionsTabs(options);
            if (tabs == null) return null;
            for (int i = 0; i < tabs.Count; i++)
            {
                OptionsMenuUiBhv.OptionsTab tab = tabs[i];
                if (tab != null && tab.m_group == OptionsValue.OptionGroup.Controls &&
                    tab.m_page != null && tab.m_page.activeInHierarchy) return tab;
            }
            return null;
        }

        private static OptionsMenuUiBhv.OptionsTab TabForPage(OptionsMenuUiBhv options, int page)
        {
            List<OptionsMenuUiBhv.OptionsTab> tabs = OptionsTabs(options);
            return tabs != null && page >= 0 && page < tabs.Count ? tabs[page] : null;
        }

        /// <summary>
        /// A missing field or a read failure is logged as an error and spoken, and this happens on
        /// every call that needs the tabs.
        /// </summary>
        private static List<OptionsMenuUiBhv.OptionsTab> OptionsTabs(OptionsMenuUiBhv options)
        {
            if (options == null) return null;
            if (TabsField == null)
            {
                ModLog.LogError2(Loc.Get("audio.warn.optionsNoTabsField"));
                ScreenReaderService.Say(Loc.Get("menu.error.action"));
                return null;
            }
            try
            {
                return TabsField.GetValue(options) as List<OptionsMenuUiBhv.OptionsTab>;
            }
            catch (System.Exception ex)
            {
                ModLog.LogError2(string.Format("{0}{1}{2}{3}",
                    Loc.Get("audio.warn.optionsTabsFailFetch"),
                    ex.GetType().Name,
                    Loc.Get("audio.warn.optionsNumberInputFailMid"),
                    ex.Message));
                ScreenReaderService.Say(Loc.Get("menu.error.action"));
                return null;
            }
        }

        private static Transform ControlsContainer(OptionsMenuUiBhv options)
        {
            if (ControlsContainerField == null || options == null) return null;
            try
            {
                return ControlsContainerField.GetValue(options) as Transform;
            }
            catch (System.Exception ex)
            {
                ModLog.LogWarning2(string.Format("{0}{1}{2}{3}",
                    Loc.Get("audio.warn.optionsControlsFailFetch"),
                    ex.GetType().Name,
                    Loc.Get("audio.warn.optionsNumberInputFailMid"),
                    ex.Message));
                return null;
            }
        }

        /// <summary>
        /// True when the current selection is the tab's button or one of its descendants.
        /// </summary>
        private static bool TabSelected(OptionsMenuUiBhv.OptionsTab tab)
        {
            return tab != null && tab.m_button != null && EventSystem.current != null &&
                   IsDescendantOrSelf(EventSystem.current.currentSelectedGameObject, tab.m_button.gameObject);
        }

        /// <summary>
        /// Follows selectOnDown from the source's Selectable and returns the first one that is not
        /// a TMP_InputField and is enabled, active and interactable. The visited set ends cycles:
        /// with A down to B and B down to A, the walk stops after B. If none qualifies, the
        /// original Selectable (possibly null) is returned, and SelectTab validates it.
        /// </summary>
        private static Selectable Navigable(GameObject source)
        {
            Selectable requested = source == null ? null : source.GetComponent<Selectable>();
            Selectable cursor = requested;
            HashSet<Selectable> visited = new HashSet<Selectable>();
            while (cursor != null && visited.Add(cursor))
            {
                // Text entry is skipped so that selection does not land on an input field.
                if (!(cursor is TMP_InputField) &&
                    cursor.enabled && cursor.gameObject.activeInHierarchy && cursor.IsInteractable())
                    return cursor;
                cursor = cursor.navigation.selectOnDown;
            }
            ModLog.LogWarning2(Loc.Get("audio.warn.optionsNoNavigableControl"));
            return requested;
        }

        /// <summary>
        /// False when no InputSystemBhv instance exists, so missing input state counts as
        /// non-gamepad.
        /// </summary>
        private static bool GamepadMode()
        {
            return SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) &&
                   SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice ==
                   InputSystemBhv.InputDevice.GAMEPAD;
        }

        /// <summary>
        /// Logs the reason as an error and speaks the generic action error; it does not roll back
        /// any earlier step.
        /// </summary>
        private static void Disarm(string reason)
        {
            ModLog.LogError2("選項表單返回處理停用：" + reason);
            ScreenReaderService.Say(Loc.Get("menu.error.action"));
        }


        /// <summary>
        /// Speaks the tab button's text only when it can be read and is not blank; otherwise
        /// nothing is said.
        /// </summary>
        private static void Announce(OptionsMenuUiBhv.OptionsTab tab)
        {
            string label;
            if (tab != null && tab.m_button != null &&
                SelectableTextReader.TryReadSelectableText(tab.m_button.gameObject, out label) &&
                !string.IsNullOrWhiteSpace(label))
            {
                ScreenReaderService.Say(label);
            }
        }

        private static bool IsDescendantOrSelf(GameObject source, GameObject ancestor)
        {
            return source != null && ancestor != null &&
                   (source == ancestor || source.transform.IsChildOf(ancestor.transform));
        }

        /// <summary>
        /// Builds a slash-separated path from the root; for example, Row under Options under Canvas
        /// gives Canvas/Options/Row. A null transform yields a fixed placeholder.
        /// </summary>
        private static string Path(Transform transform)
        {
            if (transform == null) return "<已遺失>";
            string path = transform.name;
            for (Transform parent = transform.parent; parent != null; parent = parent.parent)
                path = parent.name + "/" + path;
            return path;
        }
    }
}
