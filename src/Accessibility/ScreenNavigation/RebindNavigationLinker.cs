/*
 * Rewires keyboard navigation across the key-binding rows of an input bindings widget into an
 * explicit grid, and puts it back afterwards. Activate records the widget and root, subscribes
 * once to input-device changes and links the rows. A switch away from the keyboard restores the
 * saved navigation, and a switch back links the rows again. Each row is the usable Selectables
 * under one active RebindInputActionBhv, sorted left to right. Each Selectable's navigation is
 * saved the first time it is changed, and Reset writes those saved values back, unsubscribes and
 * clears all state.
 */
using System;
using System.Collections.Generic;
using App.Text;
using Assets.Code.Events;
using Assets.Code.Inputs;
using Assets.Code.UI.Events;
using Assets.Code.UI.Options;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Diagnostics;
using Dd2Accessibility.Services;
using UnityEngine;
using UnityEngine.UI;

namespace Accessibility.ScreenNavigation
{
    internal static class RebindNavigationLinker
    {
        private const int ListenerPriority = -1000;
        /// <summary>
        /// Holds the first-seen navigation of each Selectable; it is kept across relinks so a
        /// restore returns the state from before any linking, and it is cleared only in Reset.
        /// </summary>
        private static readonly Dictionary<Selectable, Navigation> originalNavigation = new Dictionary<Selectable, Navigation>();
        private static InputBindingsWidgetBhv widget;
        private static GameObject bindingsRoot;
        /// <summary>
        /// active gates the device-change handler; listening records whether the handler is
        /// subscribed, so it is added and removed only once.
        /// </summary>
        private static bool active;
        private static bool listening;

        internal static void Activate(InputBindingsWidgetBhv bindingsWidget, GameObject root)
        {
            if (bindingsWidget == null || root == null)
            {
                ModLog.LogError2(StringTable.aEZ());
                ScreenReaderService.Say(Dd2Accessibility.Localization.Loc.Get(StringTable.adN()));
                return;
            }

            // A different widget or root drops everything tied to the old one, restoring its
            // navigation first; the same pair keeps its saved navigation and its subscription.
            if (widget != bindingsWidget || bindingsRoot != root)
            {
                Reset();
                widget = bindingsWidget;
                bindingsRoot = root;
            }

            active = true;
            // Prevents adding the handler a second time when Activate is called again for the same
            // widget.
            if (!listening)
            {
                EventManager.AddListener<EventActiveInputDeviceChanged>(OnActiveInputDeviceChanged, false, ListenerPriority);
                listening = true;
            }

            LinkRows(StringTable.adr());
        }

        internal static void Deactivate()
        {
            Reset();
        }

        private static void OnActiveInputDeviceChanged(EventActiveInputDeviceChanged evt)
        {
            if (!active || evt == null)
            {
                return;
            }

            // Any non-keyboard device restores the saved navigation but keeps the saved entries,
            // so a later switch back links over them.
            if (evt.m_inputDevice != InputSystemBhv.InputDevice.Keyboard)
            {
                RestoreNavigation();
                ModLog.LogNotice(StringTable.aEz());
                return;
            }

            LinkRows(StringTable.qj());
        }

        private static void LinkRows(string reason)
        {
            // Rows are linked only while the widget is shown and the keyboard is the active
            // device; otherwise the saved navigation is put back.
            if (widget == null || !widget.gameObject.activeInHierarchy || !IsKeyboardActive())
            {
                RestoreNavigation();
                return;
            }

            List<List<Selectable>> rows = CollectRows();
            // With no rows there is nothing to link, so the case is logged as an error and
            // announced.
            if (rows.Count == 0)
            {
                ModLog.LogError2(StringTable.aeA());
                ScreenReaderService.Say(Dd2Accessibility.Localization.Loc.Get(StringTable.adN()));
                return;
            }

            int total = 0;
            for (int rowIndex = 0; rowIndex < rows.Count; rowIndex++)
            {
                List<Selectable> row = rows[rowIndex];
                total += row.Count;
                for (int column = 0; column < row.Count; column++)
                {
                    // Left and right clamp at the row ends, so the first and last controls of a
                    // row point to themselves.
                    int left = IndexClamp.OffsetIndexClamped(column, row.Count, -1);
                    int right = IndexClamp.OffsetIndexClamped(column, row.Count, 1);
                    // The first row's up and the last row's down fall back to the same row, so
                    // those edges also stay in place.
                    List<Selectable> rowAbove = rowIndex > 0 ? rows[rowIndex - 1] : row;
                    List<Selectable> rowBelow = rowIndex + 1 < rows.Count ? rows[rowIndex + 1] : row;
                    // The column is clamped to the neighbour row's length. Example: column 2 of a
                    // 3-control row above a 2-control row moves down to index 1, the last control
                    // there.
                    int up = IndexClamp.ClampIndex(column, rowAbove.Count);
                    int down = IndexClamp.ClampIndex(column, rowBelow.Count);
                    SetExplicitNavigation(row[column], rowAbove[up], rowBelow[down], row[left], row[right]);
                }
            }

            ModLog.LogNotice(string.Format(StringTable.aea(), reason, rows.Count, total));
        }

        private static List<List<Selectable>> CollectRows()
        {
            List<List<Selectable>> rows = new List<List<Selectable>>();
            if (bindingsRoot == null || !bindingsRoot.activeInHierarchy)
            {
                return rows;
            }

            // Rows follow the order the array returns them in; inactive actions are skipped below.
            RebindInputActionBhv[] actions = bindingsRoot.GetComponentsInChildren<RebindInputActionBhv>(true);
            for (int i = 0; i < actions.Length; i++)
            {
                RebindInputActionBhv action = actions[i];
                if (action == null || !action.gameObject.activeInHierarchy)
                {
                    continue;
                }

                List<Selectable> row = new List<Selectable>();
                Selectable[] selectables = action.GetComponentsInChildren<Selectable>(true);
                for (int j = 0; j < selectables.Length; j++)
                {
                    if (IsUsable(selectables[j]))
                    {
                        row.Add(selectables[j]);
                    }
                }

                // Orders the controls left to right on screen, and drops empty rows so every row
                // the linker indexes has at least one control.
                row.Sort(CompareByPosition);
                if (row.Count > 0)
                {
                    rows.Add(row);
                }
            }

            return rows;
        }

        private static int CompareByPosition(Selectable first, Selectable second)
        {
            // World x decides the order; an equal x falls back to sibling index, which keeps
            // vertically stacked controls in hierarchy order.
            int result = first.transform.position.x.CompareTo(second.transform.position.x);
            return result != 0 ? result : first.transform.GetSiblingIndex().CompareTo(second.transform.GetSiblingIndex());
        }

        private static void SetExplicitNavigation(Selectable selectable, Selectable up, Selectable down, Selectable left, Selectable right)
        {
            if (!IsUsable(selectable))
            {
                return;
            }

            // Only the first capture is kept; if a later link saved again, it would record the
            // explicit navigation set here as the original.
            if (!originalNavigation.ContainsKey(selectable))
            {
                originalNavigation.Add(selectable, selectable.navigation);
            }

            // Navigation is a struct, so a copy is edited and then assigned back; changing the
            // copy alone would not affect the Selectable.
            Navigation navigation = selectable.navigation;
            navigation.mode = Navigation.Mode.Explicit;
            navigation.selectOnUp = up;
            navigation.selectOnDown = down;
            navigation.selectOnLeft = left;
            navigation.selectOnRight = right;
            selectable.navigation = navigation;
        }

        private static void RestoreNavigation()
        {
            foreach (KeyValuePair<Selectable, Navigation> entry in originalNavigation)
            {
                // Destroyed Selectables compare equal to null in Unity, so they are skipped.
                if (entry.Key != null)
                {
                    entry.Key.navigation = entry.Value;
                }
            }
        }

        private static void Reset()
        {
            // Unsubscribes only if subscribed, and restores navigation before clearing, because
            // the saved map is the only record of the original navigation.
            if (listening)
            {
                EventManager.RemoveListener<EventActiveInputDeviceChanged>(OnActiveInputDeviceChanged);
            }

            RestoreNavigation();
            originalNavigation.Clear();
            widget = null;
            bindingsRoot = null;
            active = false;
            listening = false;
        }

        private static bool IsKeyboardActive()
        {
            // HasInstance is checked first, so Instance is read only when a singleton exists.
            return SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false)
                   && SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.Keyboard;
        }

        private static bool IsUsable(Selectable selectable)
        {
            // Usable means active in the hierarchy, enabled and interactable; the check is applied
            // both when collecting rows and when writing navigation.
            return selectable != null && selectable.gameObject.activeInHierarchy && selectable.enabled && selectable.IsInteractable();
        }
    }
}
