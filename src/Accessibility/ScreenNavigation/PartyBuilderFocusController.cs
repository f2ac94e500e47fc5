/*
 * Gives keyboard users a simple, wrapping up/down focus order inside the debug party builder
 * screen, and puts focus back where it was when that screen closes. CaptureSelection records the
 * selected control on the top screen before the builder opens, and Attach adopts it as the restore
 * target. Attach then subscribes to input-device changes and to dropdown and input-field edits,
 * and applies explicit navigation over the party controls. Original Navigation values and
 * input-field activate-on-select flags are saved the first time each control is touched. They are
 * put back when the device leaves keyboard-and-mouse, and for good when Detach runs from
 * OnScreenClosed or a failed or replacing Attach. All state is static, so only one builder is
 * tracked at a time.
 */
using App.Text;
using Assets.Code.Events;
using Assets.Code.Inputs;
using Assets.Code.UI;
using Assets.Code.UI.Events;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Diagnostics;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Accessibility.ScreenNavigation
{
    internal static class PartyBuilderFocusController
    {
        /// <summary>
        /// Priority value passed when subscribing to input-device change events.
        /// </summary>
        private const int DeviceListenerPriority = -1000;
        /// <summary>
        /// Resolved once by reflection; null if the builder type has no field with that name, in
        /// which case ReadRootField returns null and Attach gives up.
        /// </summary>
        private static readonly FieldInfo editionRootField = AccessTools.Field(typeof(DebugEditorPrefPartyBuilder), StringTable.CachedText3241());
        private static readonly FieldInfo constructionRootField = AccessTools.Field(typeof(DebugEditorPrefPartyBuilder), StringTable.CachedText3242());
        /// <summary>
        /// Holds each control's first-seen Navigation. Later ApplyKeyboardNavigation calls skip
        /// controls already present, so the stored value stays the original and is never
        /// overwritten by this class's own explicit navigation.
        /// </summary>
        private static readonly Dictionary<Selectable, Navigation> savedNavigation = new Dictionary<Selectable, Navigation>();
        /// <summary>
        /// The exact delegate added to each control is kept, because RemoveListener needs the same
        /// instance to unsubscribe.
        /// </summary>
        private static readonly Dictionary<TMP_Dropdown, UnityAction<int>> dropdownListeners = new Dictionary<TMP_Dropdown, UnityAction<int>>();
        private static readonly Dictionary<TMP_InputField, UnityAction<string>> inputListeners = new Dictionary<TMP_InputField, UnityAction<string>>();
        private static readonly Dictionary<TMP_InputField, bool> savedActivateOnSelect = new Dictionary<TMP_InputField, bool>();
        private static DebugEditorPrefPartyBuilder activeBuilder;
        private static UiScreenBhv builderScreen;
        /// <summary>
        /// Set by CaptureSelection and consumed by the next Attach; the pair records focus from
        /// before the builder opened.
        /// </summary>
        private static Selectable pendingSelection;
        private static GameObject pendingScreen;
        /// <summary>
        /// Focus to return to once the builder screen closes; copied from the pending pair in
        /// Attach.
        /// </summary>
        private static Selectable restoreSelection;
        private static GameObject restoreScreen;
        private static bool deviceListenerAdded;

        public static void CaptureSelection()
        {
            // Cleared first so a failed capture cannot leave an older selection to be restored
            // later.
            pendingSelection = null;
            pendingScreen = null;

            if (!IsKeyboardActive())
            {
                return;
            }

            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null || eventSystem.currentSelectedGameObject == null || !SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false))
            {
                ReportFocusProblem(StringTable.CachedText3201());
                return;
            }

            ScreenStackBhv.ScreenOrderItem item = SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostScreenInstance();
            Selectable selected = eventSystem.currentSelectedGameObject.GetComponentInParent<Selectable>(true);
            // The selection is kept only when it is a usable control inside the top-most screen;
            // focus on anything else is treated as a problem, not remembered.
            if (item == null || item.m_screenObj == null || selected == null || !IsUsable(selected) ||
                !IsSameOrChild(selected.gameObject, item.m_screenObj))
            {
                ReportFocusProblem(StringTable.CachedText3202());
                return;
            }

            pendingSelection = selected;
            pendingScreen = item.m_screenObj;
            ModLog.LogNotice(StringTable.CachedText3203() + GetPath(selected.transform) + StringTable.CachedText1468() + item.m_screenObj.name);
        }

        public static void Attach(DebugEditorPrefPartyBuilder builder)
        {
            if (builder == null)
            {
                ReportFocusProblem(StringTable.CachedText3204());
                return;
            }

            // Switching to a different builder detaches the old one first. Re-attaching the same
            // builder keeps the current state, and the dictionary checks prevent duplicate saves
            // and listeners.
            if (activeBuilder != null && activeBuilder != builder)
            {
                Detach();
            }

            activeBuilder = builder;
            builderScreen = builder.GetComponentInParent<UiScreenBhv>(true);
            // The pending capture moves into the restore slots and is cleared, so it belongs to
            // this builder only.
            restoreSelection = pendingSelection;
            restoreScreen = pendingScreen;
            pendingSelection = null;
            pendingScreen = null;
            // Both reflected roots and an enclosing screen are required; if any is missing, Detach
            // undoes the partial setup.
            if (builderScreen == null || GetEditionRoot(builder) == null || GetConstructionRoot(builder) == null)
            {
                ReportFocusProblem(StringTable.CachedText3205());
                Detach();
                return;
            }

            AddDeviceListener();
            AddValueListeners(builder);

            if (IsKeyboardActive())
            {
                // Navigation is applied now only for keyboard-and-mouse; otherwise it waits for
                // OnActiveInputDeviceChanged.
                ApplyKeyboardNavigation(StringTable.CachedText3206());
            }

            ModLog.LogNotice(StringTable.CachedText3207() + GetPath(builderScreen.transform));
        }

        public static void OnPartyConfigOpened(DebugEditorPrefPartyBuilder builder)
        {
            RefreshFocus(builder, StringTable.CachedText3208());
        }

        public static void OnPartyRemoved(DebugEditorPrefPartyBuilder builder)
        {
            RefreshFocus(builder, StringTable.CachedText3209());
        }

        public static void OnScreenClosed(UiScreenBhv screen)
        {
            if (screen == null || builderScreen == null || screen != builderScreen)
            {
                return;
            }

            // Copied before Detach, because Detach nulls the restore fields.
            Selectable selectionToRestore = restoreSelection;
            GameObject screenToRestore = restoreScreen;
            ModLog.LogNotice(StringTable.CachedText3210() + GetPath(screen.transform));
            Detach();
            RestoreFocus(selectionToRestore, screenToRestore);
        }

        public static void OnPartyExported(DebugEditorPrefPartyBuilder builder)
        {
            if (!IsActiveBuilder(builder))
            {
                return;
            }

            ModLog.LogNotice(StringTable.CachedText3211());
            ScreenReaderService.Say(Loc.Get(StringTable.CachedText3212()));
        }

        public static void ReportPartyError(DebugEditorPrefPartyBuilder builder, Exception exception)
        {
            if (exception == null || !IsActiveBuilder(builder))
            {
                return;
            }

            ModLog.LogError2(StringTable.CachedText3213() + exception.GetType().Name + StringTable.CachedText229() + exception.Message);
            ScreenReaderService.Say(Loc.Get(StringTable.CachedText3214()));
        }

        /// <summary>
        /// True for the builder object or any of its descendants, while the builder screen is
        /// active.
        /// </summary>
        public static bool IsInsideParty(GameObject candidate)
        {
            return candidate != null &&
                activeBuilder != null &&
                builderScreen != null &&
                builderScreen.gameObject.activeInHierarchy &&
                IsSameOrChild(candidate, activeBuilder.gameObject);
        }

        /// <summary>
        /// Returns the first non-blank persistent (inspector-set) onClick method name, or an empty
        /// string. Listeners added in code are not counted, so a button wired only at runtime
        /// yields empty and is not treated as a party control.
        /// </summary>
        internal static string GetButtonMethodName(Button button)
        {
            if (button == null)
            {
                return string.Empty;
            }

            int count = button.onClick.GetPersistentEventCount();
            for (int index = 0; index < count; index++)
            {
                string method = button.onClick.GetPersistentMethodName(index);
                if (!string.IsNullOrWhiteSpace(method))
                {
                    return method;
                }
            }

            return string.Empty;
        }

        private static void RefreshFocus(DebugEditorPrefPartyBuilder builder, string reason)
        {
            if (!IsActiveBuilder(builder))
            {
                return;
            }

            // The hierarchy snapshot is logged for any input device; re-applying navigation
            // happens only with the keyboard.
            ScreenTextSnapshot.LogHierarchy(reason, GetActiveRoot());
            if (!IsKeyboardActive())
            {
                return;
            }

            ApplyKeyboardNavigation(reason);
        }

        private static void OnActiveInputDeviceChanged(EventActiveInputDeviceChanged deviceEvent)
        {
            if (activeBuilder == null || deviceEvent == null)
            {
                return;
            }

            // Any non-keyboard device gets the saved navigation back, and the saved entries stay
            // so a later switch back can re-apply.
            if (deviceEvent.m_inputDevice != InputSystemBhv.InputDevice.KeyboardAndMouse)
            {
                RestoreNavigation();
                return;
            }

            ApplyKeyboardNavigation(StringTable.CachedText3215());
        }

        private static void ApplyKeyboardNavigation(string reason)
        {
            // Rebuilt on each call, because the active root and the visible controls change as the
            // builder moves between its construction and edition views.
            List<Selectable> targets = CollectTargets();
            if (targets.Count == 0)
            {
                ReportFocusProblem(StringTable.CachedText3216() + reason);
                return;
            }

            for (int index = 0; index < targets.Count; index++)
            {
                Selectable target = targets[index];
                SaveNavigation(target);
                TMP_InputField input = target as TMP_InputField;
                if (input != null)
                {
                    SaveActivateOnSelect(input);
                    // Landing on an input field with up/down only selects it instead of starting
                    // text entry, so arrow keys keep moving focus.
                    input.shouldActivateOnSelect = false;
                }

                Navigation navigation = target.navigation;
                navigation.mode = Navigation.Mode.Explicit;
                // Indices wrap in both directions: with 3 targets, index 0 gets up = (0 − 1 + 3) %
                // 3 = 2 and down = 1, and index 2 gets down = (2 + 1) % 3 = 0.
                navigation.selectOnUp = targets[(index - 1 + targets.Count) % targets.Count];
                navigation.selectOnDown = targets[(index + 1) % targets.Count];
                // Left/right are cleared so horizontal keys do not leave the party controls.
                navigation.selectOnLeft = null;
                navigation.selectOnRight = null;
                target.navigation = navigation;
            }

            EventSystem eventSystem = EventSystem.current;
            GameObject selected = eventSystem == null ? null : eventSystem.currentSelectedGameObject;
            // A selection already inside a target (or one of its children) is kept, so re-applying
            // after an edit does not jump focus.
            if (selected != null && ContainsSelection(targets, selected))
            {
                ModLog.LogNotice(StringTable.CachedText3217() + reason + StringTable.CachedText261() + GetPath(selected.transform));
                return;
            }

            // Falls back to the first target when no usable non-input control exists; IsUsable
            // then rejects that fallback if it cannot take focus.
            Selectable first = PickFirstTarget(targets);
            if (eventSystem == null || !IsUsable(first))
            {
                ReportFocusProblem(StringTable.CachedText3218() + reason);
                return;
            }

            ModLog.LogNotice(StringTable.CachedText3219() + reason + StringTable.CachedText261() + GetPath(first.transform));
            eventSystem.SetSelectedGameObject(first.gameObject);
        }

        private static List<Selectable> CollectTargets()
        {
            List<Selectable> targets = new List<Selectable>();
            GameObject root = GetActiveRoot();
            if (root == null)
            {
                return targets;
            }

            Button creditsButton = null;
            // False here limits the search to active objects, unlike AddValueListeners, which
            // includes inactive ones.
            Selectable[] selectables = root.GetComponentsInChildren<Selectable>(false);
            for (int index = 0; index < selectables.Length; index++)
            {
                Selectable selectable = selectables[index];
                if (!IsUsable(selectable) || !IsPartyControl(selectable))
                {
                    continue;
                }

                Button button = selectable as Button;
                if (button != null &&
                    string.Equals(GetButtonMethodName(button), StringTable.CachedText3220(), StringComparison.Ordinal))
                {
                    // The button matching this method name is held back and appended last, so it
                    // sits at the end of the cycle whatever its place in the hierarchy.
                    creditsButton = button;
                    continue;
                }

                targets.Add(selectable);
            }

            if (creditsButton != null)
            {
                targets.Add(creditsButton);
            }

            return targets;
        }

        private static bool IsPartyControl(Selectable selectable)
        {
            if (selectable is TMP_InputField || selectable is TMP_Dropdown)
            {
                return true;
            }

            Button button = selectable as Button;
            if (button == null)
            {
                return false;
            }

            string method = GetButtonMethodName(button);
            // Only input fields, dropdowns and buttons wired to one of these three persistent
            // method names join the navigation cycle.
            return string.Equals(method, StringTable.CachedText3221(), StringComparison.Ordinal) ||
                string.Equals(method, StringTable.CachedText3220(), StringComparison.Ordinal) ||
                string.Equals(method, StringTable.CachedText3222(), StringComparison.Ordinal);
        }

        private static bool ContainsSelection(List<Selectable> targets, GameObject selected)
        {
            for (int index = 0; index < targets.Count; index++)
            {
                if (IsSameOrChild(selected, targets[index].gameObject))
                {
                    return true;
                }
            }

            return false;
        }

        private static Selectable PickFirstTarget(List<Selectable> targets)
        {
            for (int index = 0; index < targets.Count; index++)
            {
                // Input fields are skipped as first focus so the initial announcement lands on a
                // dropdown or button instead.
                if (!(targets[index] is TMP_InputField) && IsUsable(targets[index]))
                {
                    return targets[index];
                }
            }

            return targets.Count == 0 ? null : targets[0];
        }

        private static void AddValueListeners(DebugEditorPrefPartyBuilder builder)
        {
            // Inactive controls are included so fields that are hidden at attach time still get a
            // listener for when they appear.
            TMP_Dropdown[] dropdowns = builder.GetComponentsInChildren<TMP_Dropdown>(true);
            for (int index = 0; index < dropdowns.Length; index++)
            {
                TMP_Dropdown dropdown = dropdowns[index];
                if (dropdown == null || dropdownListeners.ContainsKey(dropdown))
                {
                    continue;
                }

                // The lambda captures the per-iteration local, so each listener reports its own
                // control.
                UnityAction<int> listener = value => AnnounceValueChange(dropdown, StringTable.CachedText4344());
                dropdown.onValueChanged.AddListener(listener);
                dropdownListeners.Add(dropdown, listener);
            }

            TMP_InputField[] fields = builder.GetComponentsInChildren<TMP_InputField>(true);
            for (int index = 0; index < fields.Length; index++)
            {
                TMP_InputField field = fields[index];
                if (field == null || inputListeners.ContainsKey(field))
                {
                    continue;
                }

                UnityAction<string> listener = value => AnnounceValueChange(field, StringTable.CachedText4341());
                // onEndEdit fires once when editing finishes, not on every typed character.
                field.onEndEdit.AddListener(listener);
                inputListeners.Add(field, listener);
            }

            ModLog.LogNotice(string.Format(StringTable.CachedText3223(), dropdowns.Length, fields.Length));
        }

        private static void AnnounceValueChange(Selectable control, string source)
        {
            // Speaks only for a control of the active builder that is active and currently
            // selected, so value changes made in code while the user is elsewhere stay silent.
            if (control == null ||
                !IsActiveBuilder(control.GetComponentInParent<DebugEditorPrefPartyBuilder>(true)) ||
                !control.gameObject.activeInHierarchy ||
                EventSystem.current == null ||
                !IsSameOrChild(EventSystem.current.currentSelectedGameObject, control.gameObject))
            {
                return;
            }

            if (control is TMP_Dropdown)
            {
                // A dropdown change only re-applies navigation and logs; nothing is spoken for it
                // here.
                if (IsKeyboardActive())
                {
                    ApplyKeyboardNavigation(StringTable.CachedText3224());
                }
                ModLog.LogNotice(StringTable.CachedText3225() + GetPath(control.transform));
                return;
            }

            // For input fields the spoken text is whatever ElementTextResolver produces for the
            // control; a blank result is reported as a focus problem.
            string label = ElementTextResolver.GetElementText(control.gameObject);
            if (string.IsNullOrWhiteSpace(label))
            {
                ReportFocusProblem(StringTable.CachedText3226() + source);
                return;
            }

            ModLog.LogNotice(StringTable.CachedText3227() + source + StringTable.CachedText261() + GetPath(control.transform) + StringTable.CachedText251() + label + StringTable.CachedText252());
            ScreenReaderService.Say(label);
        }

        private static void SaveNavigation(Selectable selectable)
        {
            // The first save wins; later calls for the same control do nothing.
            if (selectable != null && !savedNavigation.ContainsKey(selectable))
            {
                savedNavigation.Add(selectable, selectable.navigation);
            }
        }

        private static void SaveActivateOnSelect(TMP_InputField input)
        {
            if (input != null && !savedActivateOnSelect.ContainsKey(input))
            {
                savedActivateOnSelect.Add(input, input.shouldActivateOnSelect);
            }
        }

        private static void RestoreNavigation()
        {
            // Null checks skip controls destroyed since they were saved; the dictionaries are not
            // cleared here, only in Detach.
            foreach (KeyValuePair<Selectable, Navigation> item in savedNavigation)
            {
                if (item.Key != null)
                {
                    item.Key.navigation = item.Value;
                }
            }

            foreach (KeyValuePair<TMP_InputField, bool> item in savedActivateOnSelect)
            {
                if (item.Key != null)
                {
                    item.Key.shouldActivateOnSelect = item.Value;
                }
            }

            ModLog.LogNotice(string.Format(StringTable.CachedText3228(), savedNavigation.Count, savedActivateOnSelect.Count));
        }

        private static void RemoveValueListeners()
        {
            foreach (KeyValuePair<TMP_Dropdown, UnityAction<int>> item in dropdownListeners)
            {
                if (item.Key != null)
                {
                    item.Key.onValueChanged.RemoveListener(item.Value);
                }
            }

            foreach (KeyValuePair<TMP_InputField, UnityAction<string>> item in inputListeners)
            {
                if (item.Key != null)
                {
                    item.Key.onEndEdit.RemoveListener(item.Value);
                }
            }

            // Cleared after the loops, because enumerating a dictionary while clearing it would
            // throw.
            dropdownListeners.Clear();
            inputListeners.Clear();
        }

        private static void AddDeviceListener()
        {
            // Guards against registering the same handler twice when Attach runs again.
            if (deviceListenerAdded)
            {
                return;
            }

            EventManager.AddListener<EventActiveInputDeviceChanged>(OnActiveInputDeviceChanged, false, DeviceListenerPriority);
            deviceListenerAdded = true;
        }

        private static void Detach()
        {
            // Settings are restored before the saved values are cleared; the reverse order would
            // leave controls with explicit navigation.
            RestoreNavigation();
            RemoveValueListeners();
            if (deviceListenerAdded)
            {
                EventManager.RemoveListener<EventActiveInputDeviceChanged>(OnActiveInputDeviceChanged);
                deviceListenerAdded = false;
            }

            savedNavigation.Clear();
            savedActivateOnSelect.Clear();
            activeBuilder = null;
            builderScreen = null;
            restoreSelection = null;
            restoreScreen = null;
        }

        private static void RestoreFocus(Selectable selection, GameObject screen)
        {
            if (!IsKeyboardActive())
            {
                return;
            }

            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null || !SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false))
            {
                ReportFocusProblem(StringTable.CachedText3229());
                return;
            }

            ScreenStackBhv.ScreenOrderItem item = SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostScreenInstance();
            if (item == null || item.m_screenObj == null)
            {
                ModLog.LogNotice(StringTable.CachedText3230());
                return;
            }

            GameObject selected = eventSystem.currentSelectedGameObject;
            Selectable selectedSelectable = selected == null ? null : selected.GetComponentInParent<Selectable>(true);
            // Focus that is already on a usable control of the top screen is left alone.
            if (IsUsable(selectedSelectable) && IsSameOrChild(selectedSelectable.gameObject, item.m_screenObj))
            {
                ModLog.LogNotice(StringTable.CachedText3231() + GetPath(selectedSelectable.transform));
                return;
            }

            // The remembered control is reselected only if the screen it was captured on is
            // top-most again and the control is still usable there.
            bool topMostIsPartyBuilder = screen != null && item.m_screenObj == screen;
            if (topMostIsPartyBuilder && IsUsable(selection) && IsSameOrChild(selection.gameObject, item.m_screenObj))
            {
                ModLog.LogNotice(StringTable.CachedText3232() + GetPath(selection.transform));
                eventSystem.SetSelectedGameObject(selection.gameObject);
                return;
            }

            // An options menu on top gets its own first-control focus; any other case is reported
            // as a problem.
            OptionsMenuUiBhv optionsMenu = item.m_screenObj.GetComponent<OptionsMenuUiBhv>();
            if (optionsMenu != null)
            {
                ModLog.LogWarning2(StringTable.CachedText3233());
                OptionsMenuFocuser.FocusFirstOptionControl(optionsMenu);
                return;
            }

            ReportFocusProblem(topMostIsPartyBuilder ? StringTable.CachedText3235() : StringTable.CachedText3234());
        }

        private static GameObject GetActiveRoot()
        {
            // The construction view takes precedence when active; otherwise the edition view is
            // used, and null means neither is showing.
            GameObject construction = GetConstructionRoot(activeBuilder);
            if (construction != null && construction.activeInHierarchy)
            {
                return construction;
            }

            GameObject edition = GetEditionRoot(activeBuilder);
            return edition != null && edition.activeInHierarchy ? edition : null;
        }

        private static GameObject GetEditionRoot(DebugEditorPrefPartyBuilder builder)
        {
            return ReadRootField(editionRootField, builder, StringTable.CachedText3236());
        }

        private static GameObject GetConstructionRoot(DebugEditorPrefPartyBuilder builder)
        {
            return ReadRootField(constructionRootField, builder, StringTable.CachedText3237());
        }

        private static GameObject ReadRootField(FieldInfo field, DebugEditorPrefPartyBuilder builder, string label)
        {
            if (field == null || builder == null)
            {
                return null;
            }

            // Reflection errors are logged as warnings and turned into null, so callers handle
            // them like a missing root.
            try
            {
                return field.GetValue(builder) as GameObject;
            }
            catch (Exception exception)
            {
                ModLog.LogWarning2(StringTable.CachedText3238() + label + StringTable.CachedText3239() + exception.GetType().Name + StringTable.CachedText229() + exception.Message);
                return null;
            }
        }

        private static bool IsActiveBuilder(DebugEditorPrefPartyBuilder builder)
        {
            // Also requires the builder screen to be active, so events from a hidden builder are
            // ignored.
            return builder != null &&
                activeBuilder != null &&
                builder == activeBuilder &&
                builderScreen != null &&
                builderScreen.gameObject.activeInHierarchy;
        }

        private static bool IsKeyboardActive()
        {
            return SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) &&
                SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.KeyboardAndMouse;
        }

        private static bool IsUsable(Selectable selectable)
        {
            // Matches what uGUI will accept as a selection: enabled, active in the hierarchy and
            // interactable.
            return selectable != null &&
                selectable.enabled &&
                selectable.gameObject.activeInHierarchy &&
                selectable.IsInteractable();
        }

        private static bool IsSameOrChild(GameObject candidate, GameObject root)
        {
            // Transform.IsChildOf matches any descendant, not only direct children.
            return candidate != null &&
                root != null &&
                (candidate == root || candidate.transform.IsChildOf(root.transform));
        }

        private static void ReportFocusProblem(string message)
        {
            // Every focus problem is both logged and spoken as one generic localized message, so
            // the user hears that focus was not placed.
            ModLog.LogWarning2(StringTable.CachedText3240() + message);
            ScreenReaderService.Say(Loc.Get(StringTable.CachedText2876()));
        }

        private static string GetPath(Transform transform)
        {
            if (transform == null)
            {
                return StringTable.CachedText289();
            }

            // Builds the path root first by prepending each parent name with a separator, e.g.
            // Canvas, Panel, Button for a button two levels down.
            string result = transform.name;
            Transform parent = transform.parent;
            while (parent != null)
            {
                result = parent.name + StringTable.CachedText75() + result;
                parent = parent.parent;
            }

            return result;
        }
    }
}
