/*
 * Keeps keyboard focus on the pause menu's own entries. HandleScreenOpenStart records the open
 * controller and, when the keyboard is the active device, selects the screen's configured first
 * entry; HandleScreenCloseStart clears that state. ProcessKeyboardNavigation moves the EventSystem
 * selection forward or backward through the controller's ordered selectables and wraps at the
 * ends. Both paths act only while the pause menu is the top screen of the stack and an EventSystem
 * exists. They skip entries that are disabled, inactive, not interactable or without readable
 * text.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Accessibility.ScreenNavigation;
using App.Text;
using Assets.Code.Inputs;
using Assets.Code.UI.Controllers;
using Assets.Code.UI.Screens;
using Diagnostics;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dd2Accessibility.UI
{
    public static class PauseMenuAccessibilityHandler
    {
        private const string OrderedSelectablesFieldName = "m_orderedSelectableNavigationList";
        private const string FirstSelectedFieldName = "m_firstSelectedGameObject";

        /// <summary>
        /// Set on open and cleared on close; every navigation call checks these first.
        /// </summary>
        private static PauseMenuUiControllerBhv _activePauseMenu;
        private static GameObject _activeScreenObject;

        /// <summary>
        /// Private fields read by name: the controller's ordered entry list and the screen's
        /// configured first selection.
        /// </summary>
        private static readonly FieldInfo OrderedSelectablesField =
            AccessTools.Field(typeof(PauseMenuUiControllerBhv), OrderedSelectablesFieldName);
        private static readonly FieldInfo FirstSelectedField =
            AccessTools.Field(typeof(UiScreenBhv), FirstSelectedFieldName);

        public static void HandleScreenOpenStart(PauseMenuUiControllerBhv controller)
        {
            _activePauseMenu = controller;
            _activeScreenObject = controller == null ? null : controller.gameObject;

            ModLog.LogNotice("Pause menu ScreenOpenStart on " +
                (_activeScreenObject == null ? StringTable.CachedText289() : _activeScreenObject.name));
            SelectFirstPauseMenuItemIfKeyboardNavigation();
        }

        /// <summary>
        /// A close from a different controller is ignored. A null controller, or no tracked menu,
        /// clears the state.
        /// </summary>
        public static void HandleScreenCloseStart(PauseMenuUiControllerBhv controller)
        {
            if (controller != null && _activePauseMenu != null && controller != _activePauseMenu)
            {
                return;
            }

            _activePauseMenu = null;
            _activeScreenObject = null;
            ModLog.LogNotice("Pause menu ScreenCloseStart cleared state");
        }

        /// <summary>
        /// Returns false without changing the selection when the pause menu isn't the active top
        /// screen or has no usable entries, which leaves the key to other handling.
        /// </summary>
        public static bool ProcessKeyboardNavigation(PauseMenuKeyboardNavigationDirection direction)
        {
            if (!IsPauseMenuKeyboardNavigationAvailable())
            {
                return false;
            }

            var selectables = GetEnabledSelectables();
            if (selectables.Count == 0)
            {
                ModLog.LogWarning2("Pause menu keyboard navigation found no enabled selectables");
                return false;
            }

            var currentGameObject = EventSystem.current.currentSelectedGameObject;
            // An unmatched or missing current selection gives -1, which GetKeyboardTargetIndex
            // maps to the first entry in either direction.
            var currentIndex = FindSelectableIndex(selectables, currentGameObject);
            var targetIndex = GetKeyboardTargetIndex(currentIndex, selectables.Count, direction);
            var target = selectables[targetIndex];

            EventSystem.current.SetSelectedGameObject(target.gameObject);
            ModLog.LogNotice(
                "Pause menu keyboard navigation moved " +
                direction +
                " to " +
                GetHierarchyPath(target.transform));
            return true;
        }

        private static void SelectFirstPauseMenuItemIfKeyboardNavigation()
        {
            // Only keyboard input triggers the automatic first selection; with other devices the
            // selection is left as the game set it.
            if (!InputSystemBhv.HasInstance(false) ||
                InputSystemBhv.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.KEYBOARD)
            {
                return;
            }

            if (!IsPauseMenuKeyboardNavigationAvailable())
            {
                return;
            }

            var firstSelected = GetFirstSelectedGameObject();
            var selectables = GetEnabledSelectables();
            var index = FindSelectableIndex(selectables, firstSelected);
            // The configured first entry may be unset or filtered out as unusable; in either case
            // the user hears the menu-changed message.
            if (index < 0)
            {
                SayPauseMenuChanged("First pause menu entry was not found");
                return;
            }

            var selectable = selectables[index];
            // When the entry is already selected, the selection is left alone.
            if (EventSystem.current.currentSelectedGameObject == selectable.gameObject)
            {
                ModLog.LogNotice("Pause menu first keyboard selection already active: " +
                    GetHierarchyPath(selectable.transform));
                return;
            }

            EventSystem.current.SetSelectedGameObject(selectable.gameObject);
            ModLog.LogNotice("Pause menu first keyboard selection: " + GetHierarchyPath(selectable.transform));
        }

        private static bool IsPauseMenuKeyboardNavigationAvailable()
        {
            if (_activePauseMenu == null || _activeScreenObject == null)
            {
                return false;
            }

            if (!IsPauseMenuTopMostScreen())
            {
                return false;
            }

            if (EventSystem.current == null)
            {
                ModLog.LogWarning2("Pause menu keyboard navigation has no EventSystem");
                return false;
            }

            return true;
        }

        private static bool IsPauseMenuTopMostScreen()
        {
            if (!ScreenStackBhv.HasInstance(false))
            {
                return false;
            }

            var topScreen = ScreenStackBhv.Instance.GetTopMostScreenInstance();
            // Compares the top screen's object with the stored pause menu object, so any screen
            // stacked above it turns navigation off.
            return topScreen != null && topScreen.m_screenObj == _activeScreenObject;
        }

        /// <summary>
        /// Keeps the controller's order and drops entries that are null, disabled, inactive, not
        /// interactable, or whose pause menu text reads as blank. A missing array gives an empty
        /// list.
        /// </summary>
        private static List<Selectable> GetEnabledSelectables()
        {
            var result = new List<Selectable>();
            var selectables = GetOrderedSelectables();
            if (selectables == null)
            {
                return result;
            }

            for (var i = 0; i < selectables.Length; i++)
            {
                var selectable = selectables[i];
                if (selectable == null ||
                    !selectable.enabled ||
                    !selectable.gameObject.activeInHierarchy ||
                    !selectable.IsInteractable() ||
                    string.IsNullOrWhiteSpace(PauseMenuTextReader.ReadPauseMenuButton(selectable.gameObject)))
                {
                    continue;
                }

                result.Add(selectable);
            }

            return result;
        }

        private static Selectable[] GetOrderedSelectables()
        {
            if (OrderedSelectablesField == null)
            {
                ModLog.LogWarning2("Pause menu ordered selectable field was not found");
                return null;
            }

            try
            {
                return OrderedSelectablesField.GetValue(_activePauseMenu) as Selectable[];
            }
            catch (Exception ex)
            {
                ModLog.LogWarning2("Pause menu ordered selectables read failed: " + ex.GetType().Name + ": " + ex.Message);
                return null;
            }
        }

        private static GameObject GetFirstSelectedGameObject()
        {
            if (FirstSelectedField == null)
            {
                ModLog.LogWarning2("Pause menu first selected field was not found");
                return null;
            }

            var screen = _activeScreenObject == null ? null : _activeScreenObject.GetComponent<UiScreenBhv>();
            if (screen == null)
            {
                ModLog.LogWarning2("Pause menu UiScreenBhv was not found");
                return null;
            }

            try
            {
                return FirstSelectedField.GetValue(screen) as GameObject;
            }
            catch (Exception ex)
            {
                ModLog.LogWarning2("Pause menu first selected read failed: " + ex.GetType().Name + ": " + ex.Message);
                return null;
            }
        }

        private static void SayPauseMenuChanged(string reason)
        {
            ModLog.LogWarning2("Pause menu keyboard selection miss: " + reason);
            ScreenReaderService.Say(Loc.Get(Loc.MenuChanged));
        }

        /// <summary>
        /// Matches an entry when the selected object is the entry itself or any of its descendants.
        /// Returns the first match in list order, or -1.
        /// </summary>
        private static int FindSelectableIndex(List<Selectable> selectables, GameObject selectedGameObject)
        {
            if (selectedGameObject == null)
            {
                return -1;
            }

            for (var i = 0; i < selectables.Count; i++)
            {
                var selectable = selectables[i];
                if (selectable.gameObject == selectedGameObject ||
                    selectedGameObject.transform.IsChildOf(selectable.transform))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Wraps around both ends. Example with count 4: from 0, Previous gives (0 + 4 - 1) % 4 =
        /// 3, and from 3, Next gives 0. Adding count before subtracting keeps the dividend
        /// non-negative. Callers must pass a count above 0.
        /// </summary>
        private static int GetKeyboardTargetIndex(
            int currentIndex,
            int count,
            PauseMenuKeyboardNavigationDirection direction)
        {
            if (currentIndex < 0)
            {
                return 0;
            }

            if (direction == PauseMenuKeyboardNavigationDirection.Previous)
            {
                return (currentIndex + count - 1) % count;
            }

            return (currentIndex + 1) % count;
        }

        /// <summary>
        /// Builds a root-first path of object names joined by a StringTable separator; a null
        /// transform gives a fixed StringTable text.
        /// </summary>
        private static string GetHierarchyPath(Transform transform)
        {
            if (transform == null)
            {
                return StringTable.CachedText289();
            }

            var result = transform.name;
            var parent = transform.parent;
            while (parent != null)
            {
                result = parent.name + StringTable.CachedText75() + result;
                parent = parent.parent;
            }

            return result;
        }
    }
}
