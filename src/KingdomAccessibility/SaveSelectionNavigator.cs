/*
 * Manages keyboard navigation and spoken descriptions for the save-slot list inside the kingdom
 * main menu. Entry and exit hooks turn off the surrounding main-menu selectables while the
 * keyboard is the active device, and ApplyNavigation links each save row's controls into an
 * explicit grid. Each control's previous Navigation is recorded so that RestoreNavigation can put
 * it back. Two selection memories survive list rebuilds: a pending one, reapplied by
 * ApplyDeferredSelection, and a deferred one, consumed by FlushDeferredSelection, which also drops
 * the active screen references. DescribeGameObject builds the text spoken for a focused element in
 * a save row, and all state is static and shared across calls.
 */
using System;
using System.Collections.Generic;
using Accessibility.ScreenNavigation;
using App.Text;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Diagnostics;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Assets.Code.Inputs;
using Assets.Code.Kingdom;
using Assets.Code.Kingdom.UI;
using Assets.Code.Locale;
using Assets.Code.Profile;
using Assets.Code.UI;
using Assets.Code.Utils;
using TMPro;
using UnityEngine.EventSystems;

namespace KingdomAccessibility
{
    internal static class SaveSelectionNavigator
    {
        /// <summary>
        /// Gang names keyed by the Unity instance ID of each save item. RememberGangName fills it,
        /// DescribeSaveItem reads it and ForgetItem removes entries.
        /// </summary>
        private static readonly Dictionary<int, string> gangNames = new Dictionary<int, string>();
        /// <summary>
        /// Holds each control's Navigation from before SetExplicitNavigation first overwrote it,
        /// keyed by instance ID. Entries leave only through RestoreNavigation or
        /// RestoreItemNavigation.
        /// </summary>
        private static readonly Dictionary<int, UnityEngine.UI.Navigation> savedNavigation = new Dictionary<int, UnityEngine.UI.Navigation>();
        private static KingdomSaveSelectUIBhv activeSaveSelect;
        private static KingdomMainMenuUIBhv activeMainMenu;
        /// <summary>
        /// The pending selection remembers a save by directory name, with its position in the
        /// filtered list as a fallback. An index of -1 means no position is known.
        /// </summary>
        private static bool hasPendingSelection;
        private static string pendingDirectory;
        private static int pendingIndex = -1;
        /// <summary>
        /// A deferred selection outranks a pending one. While it is set, ApplyDeferredSelection
        /// only resolves the target, SetMainMenuActive does not refocus the menu,
        /// CapturePendingSelection does nothing and ClearSaveSelect keeps the active references.
        /// </summary>
        private static bool hasDeferredSelection;
        private static string deferredDirectory;
        private static int deferredIndex = -1;
        private static UnityEngine.UI.Selectable deferredSelectable;
        /// <summary>
        /// Read only by SetMainMenuActive, where it stops focus from moving back to the main menu.
        /// </summary>
        private static bool navigationSuppressed;
        /// <summary>
        /// Together with disabledMainMenu, records which menu had its selectables turned off, so
        /// that RestoreMainMenu re-enables that same menu.
        /// </summary>
        private static bool mainMenuDisabled;
        private static KingdomMainMenuUIBhv disabledMainMenu;

        public static void RememberGangName(KingdomSaveItemBhv item, KingdomSaveStats stats)
        {
            if (item == null || stats == null)
            {
                return;
            }

            // A null gang is stored as an empty string, and DescribeSaveItem skips blank entries,
            // so such a save adds no gang text.
            gangNames[item.GetInstanceID()] = stats.m_Gang ?? string.Empty;
        }

        public static void ForgetItem(KingdomSaveItemBhv item)
        {
            if (item != null)
            {
                gangNames.Remove(item.GetInstanceID());
                // Undoing the explicit links here also removes the item's controls from
                // savedNavigation, so no stale originals stay behind for a destroyed item.
                RestoreItemNavigation(item);
            }
        }

        public static void RefreshItemVisibility(KingdomSaveItemBhv item)
        {
            if (item == null)
            {
                return;
            }

            // FindChild searches the whole subtree, inactive objects included, and the first name
            // match wins.
            Transform marker = FindChild(item.transform, StringTable.CachedText2732());
            if (marker == null)
            {
                ModLog.LogError2(StringTable.CachedText2733());
                return;
            }

            KingdomSaveSelectUIBhv saveSelect = item.GetComponentInParent<KingdomSaveSelectUIBhv>(true);
            // The marker is shown only while the owning save-select screen is active in the
            // hierarchy and the keyboard is the current input device.
            bool visible = saveSelect != null && saveSelect.gameObject.activeInHierarchy && IsKeyboardActive();
            marker.gameObject.SetActive(visible);
            // When the screen is visible but another device is in use, the whole screen's explicit
            // navigation is undone, so the controls fall back to their saved navigation.
            if (saveSelect != null && saveSelect.gameObject.activeInHierarchy && !visible)
            {
                RestoreNavigation(saveSelect);
            }
        }

        public static void EnterSaveSelect(KingdomSaveSelectUIBhv saveSelect)
        {
            if (saveSelect == null || !saveSelect.gameObject.activeInHierarchy)
            {
                return;
            }

            activeSaveSelect = saveSelect;
            // Passing true lets GetComponentInParent also find an inactive main-menu ancestor.
            activeMainMenu = saveSelect.GetComponentInParent<KingdomMainMenuUIBhv>(true);
            if (IsKeyboardActive())
            {
                DisableMainMenu(activeMainMenu);
            }

            ApplyNavigation(saveSelect);
            // ApplyNavigation already returns early without keyboard input. This check also stops
            // focus from moving when there is no EventSystem.
            if (!IsKeyboardActive() || EventSystem.current == null)
            {
                return;
            }

            // Focus that already sits on the screen or on one of its descendants is kept, so
            // re-entering does not reset the user's position.
            if (IsWithin(EventSystem.current.currentSelectedGameObject, saveSelect))
            {
                return;
            }

            List<KingdomSaveItemBhv> items = GetSaveItems(saveSelect);
            if (items.Count == 0)
            {
                ModLog.LogNotice(StringTable.CachedText2734());
                return;
            }

            // GetSaveItems sorts by sibling index, so this is the first usable row in sibling
            // order.
            UnityEngine.UI.Selectable first = items[0].GetSelectable();
            if (IsUsable(first))
            {
                ModLog.LogNotice(StringTable.CachedText2735() + GetPath(first.transform));
                EventSystem.current.SetSelectedGameObject(first.gameObject);
            }
        }

        public static void ExitSaveSelect(KingdomSaveSelectUIBhv saveSelect)
        {
            if (saveSelect == null || !saveSelect.gameObject.activeInHierarchy)
            {
                return;
            }

            // While the keyboard is still active the screen is treated as still in use: the menu
            // stays disabled and the grid is reapplied instead of being restored.
            if (IsKeyboardActive())
            {
                activeMainMenu = saveSelect.GetComponentInParent<KingdomMainMenuUIBhv>(true);
                DisableMainMenu(activeMainMenu);
                ApplyNavigation(saveSelect);
                return;
            }

            // RestoreMainMenu prefers the menu recorded when it was disabled, so this works even
            // when activeMainMenu is null.
            RestoreMainMenu(activeMainMenu);
            RestoreNavigation(saveSelect);
        }

        public static void SuppressNavigation()
        {
            navigationSuppressed = true;
        }

        public static void ResumeNavigation()
        {
            navigationSuppressed = false;
        }

        public static void SetMainMenuActive(KingdomMainMenuUIBhv menu, bool active)
        {
            // On activation the menu is only recorded, and disabled when the keyboard is in use.
            if (active)
            {
                activeMainMenu = menu;
                if (IsKeyboardActive())
                {
                    DisableMainMenu(menu);
                }

                return;
            }

            // The menu is always re-enabled on deactivation, but focus returns to it only when
            // navigation isn't suppressed, no deferred selection is waiting and the keyboard is
            // active.
            RestoreMainMenu(menu);
            if (navigationSuppressed || hasDeferredSelection || !IsKeyboardActive())
            {
                return;
            }

            MenuFocusHelper.FocusMainMenu(menu);
        }

        public static void CapturePendingSelection(KingdomSaveSelectUIBhv saveSelect)
        {
            // Only the first capture counts until the selection is cleared, so an existing pending
            // or deferred selection is never overwritten here.
            if (saveSelect == null || hasPendingSelection || hasDeferredSelection || EventSystem.current == null)
            {
                return;
            }

            KingdomSaveItemBhv selectedItem = GetSelectedItem(saveSelect);
            if (selectedItem == null)
            {
                return;
            }

            hasPendingSelection = true;
            pendingDirectory = selectedItem.DirectoryName;
            // The index is taken from the filtered and sorted list, and it is -1 when the item
            // isn't in it. FindSelectable uses it when the directory name no longer matches.
            pendingIndex = IndexOfItem(saveSelect, selectedItem);
        }

        public static void ApplyDeferredSelection(KingdomSaveSelectUIBhv saveSelect)
        {
            if (saveSelect == null)
            {
                return;
            }

            activeSaveSelect = saveSelect;
            activeMainMenu = saveSelect.GetComponentInParent<KingdomMainMenuUIBhv>(true);
            // The grid is rebuilt each call because the list may hold new item objects whose
            // controls have no explicit links yet.
            ApplyNavigation(saveSelect);
            if (hasDeferredSelection)
            {
                // With a deferred selection only the target is resolved. FlushDeferredSelection
                // selects it later, and the pending selection is left untouched.
                deferredSelectable = FindSelectable(saveSelect, deferredDirectory, deferredIndex);
                return;
            }

            if (!hasPendingSelection || !saveSelect.gameObject.activeInHierarchy || !IsKeyboardActive())
            {
                return;
            }

            // The pending selection is cleared before selecting, so it is used once even when no
            // target is found; in that case SelectControl only logs.
            UnityEngine.UI.Selectable target = FindSelectable(saveSelect, pendingDirectory, pendingIndex);
            ClearPendingSelection();
            SelectControl(target, StringTable.CachedText2736());
        }

        /// <summary>
        /// Unlike CapturePendingSelection, this overwrites any existing pending selection.
        /// </summary>
        public static void CapturePendingItem(KingdomSaveItemBhv item)
        {
            KingdomSaveSelectUIBhv saveSelect = GetSaveSelect(item);
            if (item == null || saveSelect == null)
            {
                return;
            }

            hasPendingSelection = true;
            pendingDirectory = item.DirectoryName;
            pendingIndex = IndexOfItem(saveSelect, item);
        }

        /// <summary>
        /// Records which save should get focus once the list settles, and repoints the active
        /// screen and menu at the item's ancestors.
        /// </summary>
        public static void DeferSelection(KingdomSaveItemBhv item)
        {
            KingdomSaveSelectUIBhv saveSelect = GetSaveSelect(item);
            if (item == null || saveSelect == null)
            {
                return;
            }

            activeSaveSelect = saveSelect;
            activeMainMenu = saveSelect.GetComponentInParent<KingdomMainMenuUIBhv>(true);
            hasDeferredSelection = true;
            deferredDirectory = item.DirectoryName;
            deferredIndex = IndexOfItem(saveSelect, item);
            // Clearing the cached target makes a control resolved for an earlier deferral unusable
            // here; ApplyDeferredSelection fills it in again.
            deferredSelectable = null;
        }

        public static void FlushDeferredSelection()
        {
            if (!hasDeferredSelection)
            {
                return;
            }

            KingdomSaveSelectUIBhv saveSelect = activeSaveSelect;
            UnityEngine.UI.Selectable target = deferredSelectable;
            // When the screen is gone or hidden, focus goes back to the last known main menu
            // instead.
            if (saveSelect != null && saveSelect.gameObject.activeInHierarchy)
            {
                ApplyNavigation(saveSelect);
                // The cached control may have been disabled or destroyed since it was resolved. In
                // that case the save is looked up again by directory name, then by index.
                if (!IsUsable(target))
                {
                    target = FindSelectable(saveSelect, deferredDirectory, deferredIndex);
                }

                if (IsUsable(target) && EventSystem.current != null)
                {
                    EventSystem.current.SetSelectedGameObject(target.gameObject);
                    FocusSpeaker.SpeakElement(target.gameObject);
                }
            }
            else if (activeMainMenu != null)
            {
                MenuFocusHelper.FocusMainMenu(activeMainMenu);
            }

            // Cleared in every branch, even when nothing could be selected. This also nulls
            // activeSaveSelect and activeMainMenu.
            ClearDeferredSelection();
        }

        public static void ClearSaveSelect(KingdomSaveSelectUIBhv saveSelect)
        {
            if (saveSelect == null)
            {
                return;
            }

            RestoreNavigation(saveSelect);
            // Markers are hidden on all items, inactive ones included, because
            // GetComponentsInChildren is called with true.
            KingdomSaveItemBhv[] items = saveSelect.GetComponentsInChildren<KingdomSaveItemBhv>(true);
            for (int index = 0; index < items.Length; index++)
            {
                Transform marker = FindChild(items[index].transform, StringTable.CachedText2732());
                if (marker != null)
                {
                    marker.gameObject.SetActive(false);
                }
            }

            // The active references are kept while a deferred selection waits, because
            // FlushDeferredSelection needs activeSaveSelect.
            if (!hasDeferredSelection && saveSelect == activeSaveSelect)
            {
                activeSaveSelect = null;
                activeMainMenu = null;
                ClearPendingSelection();
            }
        }

        /// <summary>
        /// Returns an empty string for any object that isn't inside a save item.
        /// </summary>
        public static string DescribeGameObject(GameObject gameObject)
        {
            KingdomSaveItemBhv item = gameObject == null ? null : gameObject.GetComponentInParent<KingdomSaveItemBhv>(true);
            if (item == null)
            {
                return string.Empty;
            }

            string saveName = GetSaveName(item);
            // The named ancestors are checked in a fixed order and the first match wins. Its
            // localized label is joined with the save name, and a blank label yields just the
            // name.
            if (HasAncestorNamed(gameObject.transform, StringTable.CachedText2737()))
            {
                return JoinParts(Localize(StringTable.CachedText2738()), saveName);
            }

            if (HasAncestorNamed(gameObject.transform, StringTable.CachedText2739()))
            {
                return JoinParts(Localize(StringTable.CachedText2740()), saveName);
            }

            if (HasAncestorNamed(gameObject.transform, StringTable.CachedText2741()))
            {
                return JoinParts(Localize(StringTable.CachedText2742()), saveName);
            }

            // The field is read by reflection. For an object inside the name input, the spoken
            // text is the sanitized current input, or a localized string when the input is blank.
            TMP_InputField nameInput = GetField<TMP_InputField>(item, StringTable.CachedText2743());
            if (nameInput != null && IsWithin(gameObject, nameInput.gameObject))
            {
                string inputText = TextSanitizer.ForLog(nameInput.text);
                if (string.IsNullOrWhiteSpace(inputText))
                {
                    return Localize(StringTable.CachedText2744());
                }

                return inputText;
            }

            return DescribeSaveItem(item, saveName);
        }

        private static string DescribeSaveItem(KingdomSaveItemBhv item, string saveName)
        {
            // A blank save name is logged as an error and replaced with a generic localized
            // message.
            if (string.IsNullOrWhiteSpace(saveName))
            {
                ModLog.LogError2(StringTable.CachedText2745());
                return Loc.Get(StringTable.CachedText2746());
            }

            // The parts are the save name, three item text fields, the gang line when known, and a
            // final localized string. Blank parts are skipped. For the name Keep with fields x,
            // empty and y and no gang, the parts are Keep, x, y and the final string.
            List<string> initialParts = new List<string>();
            initialParts.Add(TextSanitizer.ForLog(saveName));
            List<string> parts = initialParts;
            AddText(parts, GetField<TMP_Text>(item, StringTable.CachedText2747()));
            AddText(parts, GetField<TMP_Text>(item, StringTable.CachedText2748()));
            AddText(parts, GetField<TMP_Text>(item, StringTable.CachedText2749()));
            string gangName;
            if (gangNames.TryGetValue(item.GetInstanceID(), out gangName) && !string.IsNullOrWhiteSpace(gangName))
            {
                // The localization key is a prefix followed by the gang name. Localize returns
                // empty without a Localization instance, and AddText then drops the part.
                AddText(parts, Localize(StringTable.CachedText2457() + gangName));
            }

            AddText(parts, Localize(StringTable.CachedText2750()));
            return string.Join(StringTable.CachedText184(), parts.ToArray());
        }

        private static void ApplyNavigation(KingdomSaveSelectUIBhv saveSelect)
        {
            // Builds the grid only for an active screen under keyboard input; otherwise controls
            // keep whatever navigation they currently have.
            if (saveSelect == null || !saveSelect.gameObject.activeInHierarchy || !IsKeyboardActive())
            {
                return;
            }

            List<KingdomSaveItemBhv> items = GetSaveItems(saveSelect);
            List<NavigationRow> rows = new List<NavigationRow>();
            for (int itemIndex = 0; itemIndex < items.Count; itemIndex++)
            {
                // Marker visibility is refreshed for every row as the grid is built.
                RefreshItemVisibility(items[itemIndex]);
                NavigationRow row = BuildRow(items[itemIndex]);
                // Rows with no usable control are dropped, so row indices can differ from item
                // indices.
                if (row.Controls.Count > 0)
                {
                    rows.Add(row);
                }
            }

            UnityEngine.UI.Selectable backButton = GetField<Button>(saveSelect, StringTable.CachedText2751());
            for (int rowIndex = 0; rowIndex < rows.Count; rowIndex++)
            {
                NavigationRow currentRow = rows[rowIndex];
                for (int column = 0; column < currentRow.Controls.Count; column++)
                {
                    UnityEngine.UI.Selectable control = currentRow.Controls[column];
                    // Up and down skip rows that lack a usable control in this column, and fall
                    // back to the control itself at the edges so focus never wraps. With rows of
                    // 3, 1 and 3 controls, down from row 0 column 2 lands on row 2 column 2.
                    UnityEngine.UI.Selectable up = FindInColumn(rows, rowIndex - 1, -1, column) ?? control;
                    UnityEngine.UI.Selectable down = FindInColumn(rows, rowIndex + 1, 1, column) ?? control;
                    UnityEngine.UI.Selectable left = column > 0 ? currentRow.Controls[column - 1] : control;
                    UnityEngine.UI.Selectable rightCandidate;
                    // The last control in each row leads right to the back button when one exists.
                    // Otherwise it leads back to itself.
                    if (column + 1 >= currentRow.Controls.Count)
                    {
                        rightCandidate = backButton ?? control;
                    }
                    else
                    {
                        rightCandidate = currentRow.Controls[column + 1];
                    }

                    UnityEngine.UI.Selectable right = rightCandidate;
                    SetExplicitNavigation(control, up, down, left, right);
                }
            }

            // Rows are never empty, so both lookups are safe once rows exist.
            UnityEngine.UI.Selectable firstControl = rows.Count == 0 ? null : rows[0].Controls[0];
            UnityEngine.UI.Selectable lastControl = rows.Count == 0 ? null : rows[0].Controls[rows[0].Controls.Count - 1];
            // The back button points to itself in every direction except left, which leads to the
            // rightmost control of the top row. A null or unusable back button is ignored by
            // SetExplicitNavigation.
            SetExplicitNavigation(backButton, backButton, backButton, lastControl ?? firstControl ?? backButton, backButton);
        }

        /// <summary>
        /// Holds one save item's usable controls, left to right in the order BuildRow adds them.
        /// </summary>
        private sealed class NavigationRow
        {
            private readonly KingdomSaveItemBhv item;
            private readonly List<UnityEngine.UI.Selectable> controls = new List<UnityEngine.UI.Selectable>();

            public NavigationRow(KingdomSaveItemBhv item)
            {
                this.item = item;
            }

            public KingdomSaveItemBhv Item => item;

            public List<UnityEngine.UI.Selectable> Controls => controls;
        }

        private static void DisableMainMenu(KingdomMainMenuUIBhv menu)
        {
            // A missing menu is logged and a generic localized message is spoken, but nothing is
            // disabled.
            if (menu == null)
            {
                ModLog.LogError2(StringTable.CachedText2752());
                ScreenReaderService.Say(Loc.Get(StringTable.CachedText2746()));
                return;
            }

            // Calling again for the same menu does nothing.
            if (mainMenuDisabled && disabledMainMenu == menu)
            {
                return;
            }

            // Switching to another menu first re-enables the previous one, so at most one menu is
            // disabled at a time.
            if (mainMenuDisabled)
            {
                RestoreMainMenu(disabledMainMenu);
            }

            menu.SetMainMenuSelectablesEnabled(false);
            disabledMainMenu = menu;
            mainMenuDisabled = true;
            ModLog.LogNotice(StringTable.CachedText2753());
        }

        private static void RestoreMainMenu(KingdomMainMenuUIBhv menu)
        {
            if (!mainMenuDisabled)
            {
                return;
            }

            // The menu recorded at disable time takes priority over the argument.
            KingdomMainMenuUIBhv target = disabledMainMenu ?? menu;
            // The flags are cleared before the null check, so a failed restore is not retried.
            disabledMainMenu = null;
            mainMenuDisabled = false;
            if (target == null)
            {
                ModLog.LogError2(StringTable.CachedText2754());
                ScreenReaderService.Say(Loc.Get(StringTable.CachedText2746()));
                return;
            }

            target.SetMainMenuSelectablesEnabled(true);
            ModLog.LogNotice(StringTable.CachedText2755());
        }

        /// <summary>
        /// Columns are the item's own selectable, then three named children. Unusable controls and
        /// input fields are skipped, which shortens the row.
        /// </summary>
        private static NavigationRow BuildRow(KingdomSaveItemBhv item)
        {
            NavigationRow row = new NavigationRow(item);
            AddControl(row.Controls, item.GetSelectable());
            AddControl(row.Controls, FindChildSelectable(item.transform, StringTable.CachedText2737()));
            AddControl(row.Controls, FindChildSelectable(item.transform, StringTable.CachedText2739()));
            AddControl(row.Controls, FindChildSelectable(item.transform, StringTable.CachedText2741()));
            return row;
        }

        private static UnityEngine.UI.Selectable FindInColumn(List<NavigationRow> rows, int startRow, int step, int column)
        {
            // The loop walks from startRow by step while the index stays in range. A startRow of
            // -1 or rows.Count returns null at once.
            for (int rowIndex = startRow; rowIndex >= 0 && rowIndex < rows.Count; rowIndex += step)
            {
                if (column < rows[rowIndex].Controls.Count && IsUsable(rows[rowIndex].Controls[column]))
                {
                    return rows[rowIndex].Controls[column];
                }
            }

            return null;
        }

        private static void SetExplicitNavigation(UnityEngine.UI.Selectable control, UnityEngine.UI.Selectable up, UnityEngine.UI.Selectable down, UnityEngine.UI.Selectable left, UnityEngine.UI.Selectable right)
        {
            // Unusable controls are left unchanged and not recorded.
            if (!IsUsable(control))
            {
                return;
            }

            int id = control.GetInstanceID();
            // Only the first original is stored, so reapplying the grid never replaces it with an
            // explicit one.
            if (!savedNavigation.ContainsKey(id))
            {
                savedNavigation[id] = control.navigation;
            }

            // Navigation is a struct, so it is copied, changed and assigned back; changing the
            // copy alone would have no effect.
            UnityEngine.UI.Navigation navigation = control.navigation;
            navigation.mode = UnityEngine.UI.Navigation.Mode.Explicit;
            navigation.selectOnUp = up;
            navigation.selectOnDown = down;
            navigation.selectOnLeft = left;
            navigation.selectOnRight = right;
            control.navigation = navigation;
        }

        private static void RestoreNavigation(KingdomSaveSelectUIBhv saveSelect)
        {
            if (saveSelect == null)
            {
                return;
            }

            // Inactive children are included. Removing restored entries lets the next
            // ApplyNavigation record fresh originals.
            UnityEngine.UI.Selectable[] selectables = saveSelect.GetComponentsInChildren<UnityEngine.UI.Selectable>(true);
            for (int index = 0; index < selectables.Length; index++)
            {
                UnityEngine.UI.Navigation original;
                if (selectables[index] != null && savedNavigation.TryGetValue(selectables[index].GetInstanceID(), out original))
                {
                    selectables[index].navigation = original;
                    savedNavigation.Remove(selectables[index].GetInstanceID());
                }
            }
        }

        private static void RestoreItemNavigation(KingdomSaveItemBhv item)
        {
            if (item == null)
            {
                return;
            }

            // Same restore as RestoreNavigation, limited to one item's subtree.
            UnityEngine.UI.Selectable[] selectables = item.GetComponentsInChildren<UnityEngine.UI.Selectable>(true);
            for (int index = 0; index < selectables.Length; index++)
            {
                UnityEngine.UI.Navigation original;
                if (selectables[index] != null && savedNavigation.TryGetValue(selectables[index].GetInstanceID(), out original))
                {
                    selectables[index].navigation = original;
                    savedNavigation.Remove(selectables[index].GetInstanceID());
                }
            }
        }

        private static List<KingdomSaveItemBhv> GetSaveItems(KingdomSaveSelectUIBhv saveSelect)
        {
            List<KingdomSaveItemBhv> result = new List<KingdomSaveItemBhv>();
            if (saveSelect == null)
            {
                return result;
            }

            KingdomSaveItemBhv[] items = saveSelect.GetComponentsInChildren<KingdomSaveItemBhv>(true);
            for (int index = 0; index < items.Length; index++)
            {
                KingdomSaveItemBhv item = items[index];
                // A row qualifies only if it is active, not empty, has a non-blank directory name
                // and a usable main selectable.
                if (item != null && item.gameObject.activeInHierarchy && !item.IsEmpty && !string.IsNullOrWhiteSpace(item.DirectoryName) && IsUsable(item.GetSelectable()))
                {
                    result.Add(item);
                }
            }

            // The rows are ordered by sibling index, which fixes both the grid order and the
            // indices used by the pending and deferred selections.
            result.Sort(delegate (KingdomSaveItemBhv first, KingdomSaveItemBhv second)
            {
                return first.transform.GetSiblingIndex().CompareTo(second.transform.GetSiblingIndex());
            });
            return result;
        }

        private static UnityEngine.UI.Selectable FindSelectable(KingdomSaveSelectUIBhv saveSelect, string directoryName, int fallbackIndex)
        {
            List<KingdomSaveItemBhv> items = GetSaveItems(saveSelect);
            for (int index = 0; index < items.Count; index++)
            {
                // An exact ordinal directory match wins. Otherwise the index is clamped: with 3
                // items, 5 becomes 2 and -1 becomes 0.
                if (string.Equals(items[index].DirectoryName, directoryName, StringComparison.Ordinal))
                {
                    return items[index].GetSelectable();
                }
            }

            if (items.Count == 0)
            {
                return null;
            }

            int clampedIndex = fallbackIndex < 0 ? 0 : Math.Min(fallbackIndex, items.Count - 1);
            return items[clampedIndex].GetSelectable();
        }

        private static KingdomSaveItemBhv GetSelectedItem(KingdomSaveSelectUIBhv saveSelect)
        {
            GameObject selected = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
            KingdomSaveItemBhv item = selected == null ? null : selected.GetComponentInParent<KingdomSaveItemBhv>(true);
            // A selected item that belongs to a different save-select screen counts as no
            // selection.
            if (item != null && GetSaveSelect(item) == saveSelect)
            {
                return item;
            }

            return null;
        }

        private static int IndexOfItem(KingdomSaveSelectUIBhv saveSelect, KingdomSaveItemBhv item)
        {
            if (saveSelect == null || item == null)
            {
                return -1;
            }

            // Returns -1 when the item was filtered out of GetSaveItems.
            return GetSaveItems(saveSelect).IndexOf(item);
        }

        private static KingdomSaveSelectUIBhv GetSaveSelect(KingdomSaveItemBhv item)
        {
            if (item == null)
            {
                return null;
            }

            return item.GetComponentInParent<KingdomSaveSelectUIBhv>(true);
        }

        private static string GetSaveName(KingdomSaveItemBhv item)
        {
            if (item == null)
            {
                return string.Empty;
            }

            // A profile name mapping takes priority when a profile exists and its mapped name is
            // not blank.
            if (SingletonMonoBehaviour<ProfileBhv>.HasInstance(false))
            {
                ProfileInstance profile = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile();
                string mappedName;
                if (profile != null && profile.KingdomSaveNameMappings.TryGetValue(item.DirectoryName, out mappedName) && !string.IsNullOrWhiteSpace(mappedName))
                {
                    return mappedName;
                }
            }

            TMP_InputField nameInput = GetField<TMP_InputField>(item, StringTable.CachedText2743());
            // An existing input field returns its text even when blank, so SaveName is used only
            // when the field is missing.
            if (nameInput != null)
            {
                return nameInput.text;
            }

            return item.SaveName;
        }

        private static string Localize(string key)
        {
            // Returns an empty string when no Localization instance exists. Otherwise the
            // localized string is sanitized.
            Localization localization;
            if (!Singleton<Localization>.TryGetInstance(out localization))
            {
                return string.Empty;
            }

            return TextSanitizer.ForLog(localization.GetString(key, true));
        }

        private static string JoinParts(string label, string value)
        {
            // A blank label returns the value alone, and a blank value returns the label alone.
            if (string.IsNullOrWhiteSpace(label))
            {
                return value ?? string.Empty;
            }

            if (!string.IsNullOrWhiteSpace(value))
            {
                return label + StringTable.CachedText184() + value;
            }

            return label;
        }

        private static void AddText(List<string> parts, TMP_Text text)
        {
            AddText(parts, text == null ? string.Empty : text.text);
        }

        private static void AddText(List<string> parts, string text)
        {
            string sanitized = TextSanitizer.ForLog(text);
            if (!string.IsNullOrWhiteSpace(sanitized))
            {
                parts.Add(sanitized);
            }
        }

        private static void AddControl(List<UnityEngine.UI.Selectable> controls, UnityEngine.UI.Selectable control)
        {
            // Input fields are left out of rows, so the grid never sets their navigation.
            if (IsUsable(control) && !(control is TMP_InputField))
            {
                controls.Add(control);
            }
        }

        private static UnityEngine.UI.Selectable FindChildSelectable(Transform root, string name)
        {
            Transform child = FindChild(root, name);
            if (child == null)
            {
                return null;
            }

            return child.GetComponent<UnityEngine.UI.Selectable>();
        }

        private static Transform FindChild(Transform root, string name)
        {
            if (root == null)
            {
                return null;
            }

            // GetComponentsInChildren includes the root itself and inactive objects, so the root
            // can match its own name.
            Transform[] children = root.GetComponentsInChildren<Transform>(true);
            for (int index = 0; index < children.Length; index++)
            {
                if (children[index] != null && children[index].name == name)
                {
                    return children[index];
                }
            }

            return null;
        }

        private static bool HasAncestorNamed(Transform start, string name)
        {
            // The start transform itself counts as an ancestor.
            for (Transform current = start; current != null; current = current.parent)
            {
                if (current.name == name)
                {
                    return true;
                }
            }

            return false;
        }

        private static bool IsWithin(GameObject gameObject, KingdomSaveSelectUIBhv saveSelect)
        {
            return gameObject != null && saveSelect != null && (gameObject == saveSelect.gameObject || gameObject.transform.IsChildOf(saveSelect.transform));
        }

        private static bool IsWithin(GameObject gameObject, GameObject container)
        {
            return gameObject != null && container != null && (gameObject == container || gameObject.transform.IsChildOf(container.transform));
        }

        private static bool IsKeyboardActive()
        {
            // Without an InputSystemBhv instance this is false, so every keyboard-only path is
            // skipped.
            return SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) && SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.Keyboard;
        }

        private static bool IsUsable(UnityEngine.UI.Selectable control)
        {
            // A control must exist, be active in the hierarchy, be enabled and be interactable.
            return control != null && control.gameObject.activeInHierarchy && control.enabled && control.IsInteractable();
        }

        private static void SelectControl(UnityEngine.UI.Selectable control, string label)
        {
            if (!IsUsable(control) || EventSystem.current == null)
            {
                ModLog.LogNotice(label + StringTable.CachedText2756());
                return;
            }

            ModLog.LogNotice(label + StringTable.CachedText2757() + GetPath(control.transform));
            EventSystem.current.SetSelectedGameObject(control.gameObject);
        }

        private static T GetField<T>(object target, string fieldName) where T : class
        {
            if (target == null)
            {
                return default;
            }

            // HarmonyLib's AccessTools finds the field by name on the runtime type. A missing
            // field, or a value of another type, gives null.
            return AccessTools.Field(target.GetType(), fieldName)?.GetValue(target) as T;
        }

        private static void ClearPendingSelection()
        {
            hasPendingSelection = false;
            pendingDirectory = null;
            pendingIndex = -1;
        }

        private static void ClearDeferredSelection()
        {
            hasDeferredSelection = false;
            deferredDirectory = null;
            deferredIndex = -1;
            deferredSelectable = null;
            // The active screen and menu references are dropped together with the deferred state.
            activeSaveSelect = null;
            activeMainMenu = null;
        }

        private static string GetPath(Transform transform)
        {
            if (transform == null)
            {
                return StringTable.CachedText289();
            }

            // Builds the path from root down to the transform by prepending each parent name and a
            // separator, for log messages.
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
