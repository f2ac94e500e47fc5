/*
 * Keeps keyboard focus on the item rows of the active character-sheet inventory while the game is
 * in driving mode, and speaks filter and slot-count information through the screen reader. The
 * public entry points all pass through IsActiveInventory, which requires driving mode, the
 * inventory being the one CommonUiBhv reports as active, and that inventory being on the top
 * screen. Some entry points also require the keyboard to be the active device. FocusRow gathers
 * the valid, interactable row Selectables, links them into circular navigation, and picks a row
 * through the current EventSystem. MoveSelection moves an item through a reflected container
 * method and sets suppressInventoryChanged around that call, so OnInventoryChanged returns early
 * for changes it causes. SaveNavigation and RestoreNavigation let callers hold a row's explicit
 * navigation and write it back once the row's navigation mode has become None.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using AccessibilityAnnouncements;
using AltarAccessibility;
using App.Text;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Dragging;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Diagnostics;
using HarmonyLib;
using KingdomAccessibility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Accessibility
{
    // Keeps the character-sheet inventory reachable by keyboard while in driving mode.
    internal static class InventoryNavigator
    {
        // True while our own reflective item move runs, so the inventory-changed handler stays quiet.
        private static bool suppressInventoryChanged;

        #region Public entry points

        /// <summary>
        /// Passes a fixed reason to FocusInventory and does no gating of its own, so
        /// FocusInventory's checks decide whether anything happens.
        /// </summary>
        public static void AnnounceInventory(Assets.Code.UI.Screens.InventoryUiBhv inventory)
        {
            FocusInventory(inventory, StringTable.CachedText1494());
        }

        /// <summary>
        /// Reacts only to screens that contain a CharacterSheetUiBhv widget. Outside driving mode
        /// it only logs.
        /// </summary>
        public static void AnnounceScreen(Assets.Code.UI.Screens.UiScreenBhv screen)
        {
            if (screen.GetWidget<Assets.Code.UI.Widgets.CharacterSheetUiBhv>() == null)
            {
                return;
            }

            if (GameModeMgr.CurrentMode != GameModeType.DRIVING)
            {
                ModLog.LogNotice(StringTable.CachedText1495());
                return;
            }

            // Focuses whatever inventory CommonUiBhv reports as active (includeAll false), not a
            // widget taken from the screen that was passed in.
            Assets.Code.UI.Screens.InventoryUiBhv activeInventoryWhileDriving = GetActiveInventory(false);
            if (activeInventoryWhileDriving == null)
            {
                ModLog.LogNotice(StringTable.CachedText1496());
                return;
            }
            FocusInventory(activeInventoryWhileDriving, StringTable.CachedText1497());
        }

        /// <summary>
        /// AccessibilityAnnouncements.InventoryNavigation gets the first chance to take focus, and
        /// a true result ends the call here. Otherwise the inventory must be active, on top and
        /// keyboard-driven. FocusRow runs with onlyIfUnfocused true, so an existing row selection
        /// is kept. If no row can be focused, the filter is spoken instead, with a suffix added to
        /// the reason.
        /// </summary>
        private static void FocusInventory(Assets.Code.UI.Screens.InventoryUiBhv inventory, string reason)
        {
            if (AccessibilityAnnouncements.InventoryNavigation.TryFocusInventory(inventory))
            {
                return;
            }

            if (!IsActiveInventory(inventory, true, true))
            {
                return;
            }

            if (!FocusRow(inventory, reason, true))
            {
                AnnounceFilter(inventory, reason + StringTable.CachedText1498());
            }
        }

        /// <summary>
        /// TryAnnounceInventoryFocus runs before the suppression check, so it still sees changes
        /// made by MoveSelection. Its result only decides later whether focus is forced to the
        /// first row.
        /// </summary>
        public static void OnInventoryChanged(Assets.Code.UI.Screens.InventoryUiBhv inventory)
        {
            bool recoveryContinues = AccessibilityAnnouncements.InventoryNavigation.TryAnnounceInventoryFocus(inventory);
            // The filter announcement below needs no keyboard, only an active inventory on top.
            // Refocusing needs the keyboard and no recovery in progress.
            if (suppressInventoryChanged || !IsActiveInventory(inventory, false, false))
            {
                return;
            }

            AnnounceFilter(inventory, StringTable.CachedText1499());
            if (IsKeyboardActive() && !recoveryContinues)
            {
                // forceFirstRow true moves the selection to the first row even when another row is
                // already selected.
                FocusRow(inventory, StringTable.CachedText1499(), true, true);
            }
        }

        /// <summary>
        /// A true result does not prove that affectedItem was selected. When no row matches the
        /// item, FocusRow speaks the not-found text and then keeps the current row or selects the
        /// first one, and it still returns true. A false result means FocusRow failed earlier:
        /// inactive inventory, no rows, or no EventSystem.
        /// </summary>
        internal static bool TrySelectItem(Assets.Code.UI.Screens.InventoryUiBhv inventory, string reason, Assets.Code.Item.ItemDefinition affectedItem = null)
        {
            if (FocusRow(inventory, reason, true, false, affectedItem))
            {
                ModLog.LogNotice(StringTable.CachedText1500() + reason);
                return true;
            }

            ModLog.LogWarning2(StringTable.CachedText1501() + reason);
            ScreenReaderService.Say(Loc.Get(StringTable.Text476()));
            return false;
        }

        /// <summary>
        /// Returns false only when there is no active inventory on top. That check needs no
        /// keyboard. Once past it the method returns true even when the storage is missing, so the
        /// caller can treat the request as handled. For example, 7 filled slots with a limit of 20
        /// are formatted and spoken as 7 and 20.
        /// </summary>
        public static bool AnnounceSlotCount()
        {
            Assets.Code.UI.Screens.InventoryUiBhv activeInventory = GetActiveInventory(false);
            if (!IsActiveInventory(activeInventory, false, false))
            {
                return false;
            }

            ItemInventory rowStorage = ((InventoryItemContainerBhv)activeInventory.ItemContainerBhv).Inventory;
            if (rowStorage == null)
            {
                ModLog.LogWarning2(StringTable.CachedText1502());
                ScreenReaderService.Say(Loc.Get(StringTable.CachedText1503()));
                return true;
            }

            int occupied = rowStorage.GetNumberOfFilledSlots();
            int capacity = rowStorage.InventoryLimit;
            ModLog.LogLabeled(StringTable.CachedText1504(), string.Format(StringTable.CachedText1505(), occupied, capacity));
            ScreenReaderService.Say(Loc.Get(StringTable.CachedText1506(), occupied, capacity));
            return true;
        }

        /// <summary>
        /// None returns false straight away. The keyboard check appears here and again inside
        /// IsActiveInventory, because requireKeyboard is true.
        /// </summary>
        public static bool MoveSelection(NavigationDirection direction)
        {
            if (direction == NavigationDirection.None)
            {
                return false;
            }

            if (!SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) ||
                SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.KEYBOARD)
            {
                return false;
            }

            Assets.Code.UI.Screens.InventoryUiBhv characterSheet = GetActiveInventory(false);
            if (!IsActiveInventory(characterSheet, false, true))
            {
                ModLog.LogLabeled(direction == NavigationDirection.Left ? StringTable.CachedText1508() : StringTable.CachedText1507(), StringTable.CachedText1509());
                return false;
            }

            // Both reflected members are resolved once, at type initialisation, and are null when
            // no match was found. Without them no move is attempted.
            if (MoveItemMethod == null || SelectedIndexField == null)
            {
                ModLog.LogError2(string.Format(StringTable.CachedText1510(), direction));
                return false;
            }

            // Left gives a step of -1 and any other direction gives +1. For example, with selected
            // index 3 and Left, the reflected method receives (2, -1). With Right it receives (4,
            // 1).
            int visualSlotStep = direction == NavigationDirection.Left ? -1 : +1;
            try
            {
                // Reads the container's private selected index before the flag is set. If this
                // read throws, the flag is still false when the catch block runs.
                int sourceIndex = (int)SelectedIndexField.GetValue(characterSheet.ItemContainerBhv);
                // The flag must be set before Invoke so that an inventory-changed notification
                // raised inside the move finds it true and OnInventoryChanged returns early. The
                // finally block clears it whether or not Invoke throws.
                suppressInventoryChanged = true;
                try
                {
                    MoveItemMethod.Invoke(characterSheet.ItemContainerBhv, new object[] { sourceIndex + visualSlotStep, visualSlotStep });
                }
                finally
                {
                    suppressInventoryChanged = false;
                }

                // Because the move's own change notification was suppressed, the filter is spoken
                // here instead. The first row is forced only if the other navigation layer does
                // not already hold focus on this inventory.
                AnnounceFilter(characterSheet, StringTable.CachedText1511());
                if (!AccessibilityAnnouncements.InventoryNavigation.IsFocusedInventory(characterSheet))
                {
                    FocusRow(characterSheet, StringTable.CachedText1511(), true, true);
                }

                ModLog.LogLabeled(direction == NavigationDirection.Left ? StringTable.CachedText1508() : StringTable.CachedText1507(), string.Format(StringTable.CachedText1512(), direction));
                return true;
            }
            catch (Exception ex)
            {
                suppressInventoryChanged = false;
                ModLog.LogError2(string.Format(StringTable.CachedText1513(), direction, ex));
                return false;
            }
        }
        #endregion

        #region Unity focus

        /// <summary>
        /// The steps run in a fixed order. First the inventory must be active, on top and
        /// keyboard-driven. Rows are collected, and an empty list returns false. Circular
        /// navigation is rebuilt on every call, before the EventSystem check, so the links change
        /// even when the method later returns false. A matching affectedItem row takes priority,
        /// then forceFirstRow, then the onlyIfUnfocused rule.
        /// </summary>
        private static bool FocusRow(Assets.Code.UI.Screens.InventoryUiBhv inventory, string reason, bool onlyIfUnfocused, bool forceFirstRow = false, ItemDefinition affectedItem = null)
        {
            if (!IsActiveInventory(inventory, true, true))
            {
                return false;
            }

            List<Selectable> selectables = CollectativeRowSelectables(inventory);
            if (selectables.Count == 0)
            {
                ModLog.LogNotice(StringTable.CachedText1514() + reason);
                return false;
            }

            SelectableNavigation.SetCircularNavigation(selectables, StringTable.CachedText1515() + reason, false);
            LogRowSnapshot(inventory, reason, selectables);

            if (EventSystem.current == null)
            {
                ModLog.LogWarning2(StringTable.CachedText1516() + reason);
                return false;
            }

            if (affectedItem != null)
            {
                Selectable transferredRow = SelectionMatching(selectables, affectedItem);
                if (transferredRow != null)
                {
                    EventSystem.current.SetSelectedGameObject(transferredRow.gameObject);
                    ModLog.LogNotice(StringTable.CachedText1517() + reason + StringTable.CachedText261() + DescribeTransform(transferredRow.transform));
                    return true;
                }
                // When no row holds the affected item, the not-found text is spoken and the method
                // falls through to the normal focus rules below instead of failing.
                ModLog.LogWarning2(StringTable.CachedText1518() + reason);
                ScreenReaderService.Say(Loc.Get(StringTable.Text476()));
            }

            if (forceFirstRow)
            {
                EventSystem.current.SetSelectedGameObject(selectables[0].gameObject);
                ModLog.LogNotice(StringTable.CachedText1517() + reason + StringTable.CachedText261() + DescribeTransform(selectables[0].transform));
                return true;
            }

            // With onlyIfUnfocused false, the method returns true without touching the selection.
            // With it true, an existing selection on any row, or on a child of a row, is left in
            // place.
            if (!onlyIfUnfocused || SelectionIsOnRow(EventSystem.current.currentSelectedGameObject, selectables))
            {
                return true;
            }

            EventSystem.current.SetSelectedGameObject(selectables[0].gameObject);
            ModLog.LogNotice(StringTable.CachedText1519() + reason + StringTable.CachedText261() + DescribeTransform(selectables[0].transform));
            return true;
        }

        /// <summary>
        /// includeAll is passed on to GetActiveInventory, and the result is compared by reference.
        /// A null inventory or container, or any mode other than DRIVING, fails before the keyboard
        /// check.
        /// </summary>
        private static bool IsActiveInventory(Assets.Code.UI.Screens.InventoryUiBhv inventory, bool includeAll, bool requireKeyboard)
        {
            if (inventory == null || inventory.ItemContainerBhv == null || GameModeMgr.CurrentMode != GameModeType.DRIVING)
            {
                return false;
            }

            if (requireKeyboard && !IsKeyboardActive())
            {
                return false;
            }

            return GetActiveInventory(includeAll) == inventory && IsTopScreen(inventory);
        }

        /// <summary>
        /// Returns null when there is no CommonUiBhv singleton or no active inventory screen.
        /// Otherwise it returns the InventoryUiBhv widget found on that screen.
        /// </summary>
        private static Assets.Code.UI.Screens.InventoryUiBhv GetActiveInventory(bool includeAll)
        {
            if (!SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false))
            {
                return null;
            }
            UiScreenBhv activeScreen = includeAll
                ? SingletonMonoBehaviour<CommonUiBhv>.Instance.GetActiveInventoryInstance(true)
                : SingletonMonoBehaviour<CommonUiBhv>.Instance.GetActiveInventoryInstance(false);
            return activeScreen == null ? null : activeScreen.GetWidget<Assets.Code.UI.Screens.InventoryUiBhv>();
        }

        private static bool IsKeyboardActive()
        {
            return SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) &&
                SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.KEYBOARD;
        }

        /// <summary>
        /// With no ScreenStackBhv instance the inventory counts as on top. Otherwise it must be the
        /// top screen's object or one of its descendants.
        /// </summary>
        private static bool IsTopScreen(Assets.Code.UI.Screens.InventoryUiBhv inventory)
        {
            if (inventory == null)
            {
                return false;
            }

            if (!SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false))
            {
                return true;
            }
            ScreenStackBhv.ScreenOrderItem topScreen = SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostScreenInstance();
            return topScreen != null && topScreen.m_screenObj != null &&
                (topScreen.m_screenObj == inventory.gameObject || inventory.transform.IsChildOf(topScreen.m_screenObj.transform));
        }

        /// <summary>
        /// Rows are visited in container index order, so selectables[0] is the first qualifying
        /// row, not always element 0. A row is skipped when it is not a PlayerInventoryItemBhv, is
        /// inactive in the hierarchy, or holds an invalid item. It is also skipped when its own
        /// GameObject lacks an enabled, interactable Selectable.
        /// </summary>
        private static List<Selectable> CollectativeRowSelectables(Assets.Code.UI.Screens.InventoryUiBhv inventory)
        {
            List<Selectable> selectables = new List<Selectable>();
            int rowCount = ((DragElementContainerBhv<InventoryItemBhv>)inventory.ItemContainerBhv).GetElementCount();
            for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
            {
                PlayerInventoryItemBhv row = ((DragElementContainerBhv<InventoryItemBhv>)inventory.ItemContainerBhv).GetElement(rowIndex) as PlayerInventoryItemBhv;
                if (row == null || !row.gameObject.activeInHierarchy || !ItemUtils.IsValid(row.Item))
                {
                    continue;
                }
                Selectable selectable = row.GetComponent<Selectable>();
                if (selectable != null && selectable.enabled && selectable.IsInteractable())
                {
                    selectables.Add(selectable);
                }
            }
            return selectables;
        }

        /// <summary>
        /// Returns the first row in list order whose item Is the affected item, so when several
        /// rows qualify the earliest one wins. It returns null when nothing matches.
        /// </summary>
        private static Selectable SelectionMatching(List<Selectable> selectables, ItemDefinition affectedItem)
        {
            if (affectedItem == null)
            {
                return null;
            }

            for (int rowIndex = 0; rowIndex < selectables.Count; rowIndex++)
            {
                PlayerInventoryItemBhv row = selectables[rowIndex].GetComponent<PlayerInventoryItemBhv>();
                if (row != null && ItemUtils.IsValid(row.Item) && row.Item.Is(affectedItem))
                {
                    return selectables[rowIndex];
                }
            }
            return null;
        }

        /// <summary>
        /// A null selection counts as off-row, so FocusRow then moves focus to the first row.
        /// </summary>
        private static bool SelectionIsOnRow(GameObject selection, List<Selectable> selectables)
        {
            if (selection == null)
            {
                return false;
            }

            // A child Button, icon, or label still represents the same deliberate row selection.
            for (int rowIndex = 0; rowIndex < selectables.Count; rowIndex++)
            {
                Transform row = selectables[rowIndex].transform;
                if (selection.transform == row || selection.transform.IsChildOf(row))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Drive navigation compatibility

        /// <summary>
        /// Returns a copy of the row's navigation only when the row qualifies and its mode is
        /// Explicit. Otherwise it returns null, and RestoreNavigation then has nothing to write
        /// back.
        /// </summary>
        internal static Navigation? SaveNavigation(DeactivateNavigationOnInputDeviceBhv deactivator)
        {
            if (!TryGetRowSelectable(deactivator, out Selectable selectable) || selectable.navigation.mode != Navigation.Mode.Explicit)
            {
                return null;
            }
            return selectable.navigation;
        }

        /// <summary>
        /// Writes the saved value back only when a value was saved, the row still qualifies, and
        /// its current mode is None. A row left in any other mode is not changed, and the method
        /// returns false.
        /// </summary>
        internal static bool RestoreNavigation(DeactivateNavigationOnInputDeviceBhv deactivator, Navigation? savedNavigation)
        {
            if (!savedNavigation.HasValue || !TryGetRowSelectable(deactivator, out Selectable selectable))
            {
                return false;
            }
            if (selectable.navigation.mode != Navigation.Mode.None)
            {
                return false;
            }
            selectable.navigation = savedNavigation.Value;
            if (ModLog.DebugMode)
            {
                ModLog.LogNotice(string.Format(StringTable.CachedText1520(), Time.frameCount) +
                    string.Format(StringTable.CachedText1521(), deactivator.GetInstanceID(), selectable.GetInstanceID()));
            }
            return true;
        }

        /// <summary>
        /// Applies the same row filters as CollectativeRowSelectables. It also requires the
        /// inventory that owns the row to be active and on top while the keyboard is in use. The
        /// search for that inventory includes inactive parents.
        /// </summary>
        private static bool TryGetRowSelectable(DeactivateNavigationOnInputDeviceBhv deactivator, out Selectable rowSelectable)
        {
            rowSelectable = null;

            PlayerInventoryItemBhv row = deactivator.GetComponent<PlayerInventoryItemBhv>();
            if (row == null || !row.gameObject.activeInHierarchy || !ItemUtils.IsValid(row.Item))
            {
                return false;
            }

            if (!IsActiveInventory(row.GetComponentInParent<Assets.Code.UI.Screens.InventoryUiBhv>(true), true, true))
            {
                return false;
            }

            Selectable selectable = row.GetComponent<Selectable>();
            if (selectable == null || !selectable.enabled || !selectable.IsInteractable())
            {
                return false;
            }
            rowSelectable = selectable;
            return true;
        }

        /// <summary>
        /// Runs only in debug mode and does not require the keyboard, so it also logs while another
        /// device is active. Missing objects are logged as instance id 0, and missing values use
        /// placeholder texts.
        /// </summary>
        internal static void LogNavigationState(DeactivateNavigationOnInputDeviceBhv deactivator, string eventName, InputSystemBhv.InputDevice? inputDevice = null)
        {
            if (!ModLog.DebugMode)
            {
                return;
            }

            PlayerInventoryItemBhv row = deactivator.GetComponent<PlayerInventoryItemBhv>();
            if (row == null)
            {
                return;
            }
            Assets.Code.UI.Screens.InventoryUiBhv inventory = row.GetComponentInParent<Assets.Code.UI.Screens.InventoryUiBhv>(true);

            if (!IsActiveInventory(inventory, true, false))
            {
                return;
            }

            Selectable selectable = row.GetComponent<Selectable>();
            EventSystem eventSystem = EventSystem.current;
            GameObject currentSelection = eventSystem == null ? null : eventSystem.currentSelectedGameObject;
            string navigationMode = selectable == null ? StringTable.CachedText1522() : selectable.navigation.mode.ToString();
            string activeDevice = SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false)
                ? SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice.ToString()
                : StringTable.CachedText1523();
            string eventDevice = inputDevice.HasValue ? inputDevice.Value.ToString() : StringTable.CachedText1524();
            ModLog.LogNotice(string.Format(StringTable.CachedText1525(), eventName, Time.frameCount) +
                string.Format(StringTable.CachedText1526(), deactivator.GetInstanceID(), inventory.GetInstanceID()) +
                string.Format(StringTable.CachedText1527(), row.GetInstanceID(), selectable == null ? 0 : selectable.GetInstanceID()) +
                string.Format(StringTable.CachedText1528(), currentSelection == null ? 0 : currentSelection.GetInstanceID(), navigationMode) +
                StringTable.CachedText1529() + activeDevice + StringTable.CachedText1530() + eventDevice + StringTable.CachedText184() +
                string.Format(StringTable.CachedText1531(), row.gameObject.activeInHierarchy));
        }

        /// <summary>
        /// Runs only in debug mode. Each Selectable here comes from CollectativeRowSelectables,
        /// where it sits on the same GameObject as a PlayerInventoryItemBhv. Rows are joined with
        /// ';' in list order.
        /// </summary>
        private static void LogRowSnapshot(Assets.Code.UI.Screens.InventoryUiBhv inventory, string reason, List<Selectable> selectables)
        {
            if (!ModLog.DebugMode)
            {
                return;
            }

            StringBuilder serializedRows = new StringBuilder();
            for (int rowIndex = 0; rowIndex < selectables.Count; rowIndex++)
            {
                if (rowIndex > 0)
                {
                    serializedRows.Append(';');
                }
                Selectable row = selectables[rowIndex];
                PlayerInventoryItemBhv item = row.GetComponent<PlayerInventoryItemBhv>();
                serializedRows.Append(StringTable.CachedText1532()).Append(rowIndex)
                    .Append(StringTable.CachedText1533()).Append(item.GetInstanceID())
                    .Append(StringTable.CachedText1534()).Append(row.GetInstanceID())
                    .Append(StringTable.CachedText1535()).Append(row.navigation.mode.ToString());
            }

            GameObject currentSelection = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
            ModLog.LogNotice(StringTable.CachedText1536() + reason + StringTable.CachedText184() +
                string.Format(StringTable.CachedText1537(), Time.frameCount, inventory.GetInstanceID()) +
                string.Format(StringTable.CachedText1538(), currentSelection == null ? 0 : currentSelection.GetInstanceID(), serializedRows));
        }

        /// <summary>
        /// Both members are looked up by name from cached texts, the method with an (int, int)
        /// signature. They are resolved once for the class's lifetime, and MoveSelection checks
        /// both for null before use.
        /// </summary>
        private static readonly MethodInfo MoveItemMethod = AccessTools.Method(typeof(InventoryItemContainerBhv), StringTable.CachedText1541(), new Type[] { typeof(int), typeof(int) });
        private static readonly FieldInfo SelectedIndexField = AccessTools.Field(typeof(InventoryItemContainerBhv), StringTable.CachedText1542());
        #endregion

        #region Narration and diagnostics

        /// <summary>
        /// A null inventory passes a null filter to the reader. Empty or whitespace filter text is
        /// only logged. Otherwise the text is both logged and spoken.
        /// </summary>
        private static void AnnounceFilter(Assets.Code.UI.Screens.InventoryUiBhv inventory, string reason)
        {
            string filter = InventoryFilterReader.ReadInventoryFilter(inventory == null ? null : inventory.CurrentFilter);
            if (string.IsNullOrWhiteSpace(filter))
            {
                ModLog.LogNotice(StringTable.CachedText1539() + reason);
                return;
            }
            ModLog.LogNotice(StringTable.CachedText1540() + reason + StringTable.CachedText251() + filter + StringTable.CachedText252());
            ScreenReaderService.Say(filter);
        }
        #endregion

        /// <summary>
        /// Used only to build log lines that name the GameObject that received focus.
        /// </summary>
        private static string DescribeTransform(Transform transform)
        {
            return TransformPaths.GetPath(transform);
        }
    }
}
