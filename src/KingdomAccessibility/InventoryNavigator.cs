/*
 * Keeps keyboard focus usable on the inn inventory and store screens by building explicit UI
 * navigation over the visible selectables and choosing what the Unity EventSystem selects. Most
 * public entry points funnel into FocusInventoryCore, which checks game mode, keyboard input,
 * dialogs, sub-screens and that the inventory screen is on top of the screen stack before it
 * changes navigation or selection. Rest-slot staging shares static state: SelectSlotForWidget
 * records the focused slot, PairWidgetWithSlot marks it pending, and TryApplyStagedItem consumes
 * it and moves focus to the next eligible slot. For a store, the original Navigation of each item
 * is saved while keyboard input is active and restored when the device changes, the store changes
 * or it closes. The device-change listener is registered once per tracked store.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Accessibility;
using AltarAccessibility;
using App.Text;
using Code.Kingdom.UI;
using Assets.Code.Game;
using Assets.Code.Inn.Presentation;
using Assets.Code.Inputs;
using Assets.Code.UI.Events;
using Assets.Code.UI.Items;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Dragging;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Assets.Code.Events;
using Diagnostics;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace KingdomAccessibility
{
    static class InventoryNavigator
    {
        /// <summary>
        /// Priority passed to EventManager.AddListener when the device-change listener is
        /// registered for a store.
        /// </summary>
        const int ListenerPriority = -1000;
        /// <summary>
        /// Store whose item navigation is currently overridden. It is set together with the
        /// listener registration in PrepareStoreNavigation and cleared together with its removal in
        /// ReleaseStore.
        /// </summary>
        static InnStoreUiBhv trackedStore;
        /// <summary>
        /// Guards RemoveListener so it is called only after a matching AddListener, and only once
        /// per registration.
        /// </summary>
        static bool listeningForDeviceChanges;
        /// <summary>
        /// Widget whose staging item drives rest-slot targeting. SetActiveWidget ignores null, so
        /// it is cleared only by ResetRestState.
        /// </summary>
        static RestWidgetBhv activeWidget;
        /// <summary>
        /// Rest slot that held focus when SelectSlotForWidget succeeded. Both pairing and applying
        /// require the slot passed in to equal this one.
        /// </summary>
        static RestItemSlotBhv selectedSlot;
        /// <summary>
        /// Set by PairWidgetWithSlot and read exactly once by TryApplyStagedItem, which clears it
        /// before checking anything else.
        /// </summary>
        static RestItemSlotBhv pendingSlot;
        /// <summary>
        /// While true, OnPlayerItemSelected forces the first inventory item to be selected. It
        /// stays true until focus really lands on a player inventory item.
        /// </summary>
        static bool pendingSelection;
        /// <summary>
        /// Rest slots in registration order, with no duplicates. AddRestSlots and
        /// SelectNextTargetSlot both walk the list from the last entry to the first. Destroyed
        /// slots are pruned only by AddRestSlots.
        /// </summary>
        static readonly List<RestItemSlotBhv> restSlots = new List<RestItemSlotBhv>();
        /// <summary>
        /// Original navigation of store selectables, filled by ApplyExplicitNavigation and handed
        /// back to RestoreNavigation.
        /// </summary>
        static readonly Dictionary<Selectable, Navigation> savedStoreNavigation = new Dictionary<Selectable, Navigation>();
        /// <summary>
        /// Store selectables whose navigation is currently overridden. The list is emptied on every
        /// restore, so SelectStoreItem does nothing once the store is released.
        /// </summary>
        static readonly List<Selectable> storeSelectables = new List<Selectable>();
        /// <summary>
        /// Reflection handles into the container, looked up by names taken from the string table.
        /// Either can be null, which TryMoveItem checks before use. The method takes two ints,
        /// which TryMoveItem passes as target index and step.
        /// </summary>
        static readonly MethodInfo moveSelectionMethod = AccessTools.Method(typeof(InventoryItemContainerBhv), StringTable.oq(), new Type[] { typeof(int), typeof(int) });
        static readonly FieldInfo selectedIndexField = AccessTools.Field(typeof(InventoryItemContainerBhv), StringTable.oR());

        public static void FocusInventory(InventoryUiBhv inventory)
        {
            // Requires keyboard input and moves focus into the inventory if it is elsewhere.
            FocusInventoryCore(inventory, StringTable.uk(), true, false);
        }

        /// <summary>
        /// Order matters here. A busy inventory blocks everything. Then, with nothing selected and
        /// an item staged, a rest slot is targeted. Only after that is the inventory focused,
        /// regardless of input device. Returns true whenever an active inventory exists, whatever
        /// FocusInventoryCore reports.
        /// </summary>
        public static bool TryFocusInventory()
        {
            if (IsInventoryBusy())
                return false;

            if (TrySelectStagingTarget())
                return true;

            var inventory = GetActiveInventory();
            if (inventory == null)
                return false;

            FocusInventoryCore(inventory, StringTable.uL(), true, false, true);
            return true;
        }

        public static void TrackSlot(RestItemSlotBhv slot)
        {
            // Duplicates are ignored, so a slot that registers twice still appears once in
            // navigation.
            if (slot == null || restSlots.Contains(slot))
                return;

            restSlots.Add(slot);
            ModLog.LogNotice(StringTable.ul() + GetPath(slot.transform));
        }

        public static void UntrackSlot(RestItemSlotBhv slot)
        {
            if (slot == null)
                return;

            restSlots.Remove(slot);
        }

        public static void RefocusInventory()
        {
            // Passes ensureSelection false, so navigation is rebuilt but the current selection is
            // never moved.
            FocusInventoryCore(GetActiveInventory(), StringTable.uM(), false, false);
        }

        public static void SetActiveWidget(RestWidgetBhv widget)
        {
            if (widget != null)
                activeWidget = widget;
        }

        /// <summary>
        /// Both slot fields are cleared first, so a failed check leaves no stale slot behind. The
        /// slot is recorded only when it or one of its children holds focus and the widget has a
        /// staging item.
        /// </summary>
        public static void SelectSlotForWidget(RestItemSlotBhv slot, RestWidgetBhv widget)
        {
            selectedSlot = null;
            pendingSlot = null;
            if (!IsSlotSelectedForWidget(slot, widget))
                return;

            activeWidget = widget;
            selectedSlot = slot;
            ModLog.LogNotice(StringTable.um() + GetPath(slot.transform));
        }

        public static void ClearSelectedSlot(RestItemSlotBhv slot)
        {
            if (selectedSlot == slot)
            {
                selectedSlot = null;
                pendingSlot = null;
            }
        }

        public static void PairWidgetWithSlot(RestWidgetBhv widget, RestItemSlotBhv slot)
        {
            // Pairing only confirms the slot already recorded by SelectSlotForWidget; any other
            // slot is ignored.
            if (widget == null || slot == null || selectedSlot != slot)
                return;

            activeWidget = widget;
            pendingSlot = slot;
            ModLog.LogNotice(StringTable.uN() + GetPath(slot.transform));
        }

        public static void TryApplyStagedItem(RestWidgetBhv widget, bool cancelled)
        {
            // The pending slot is taken and cleared before the checks, so a pairing is applied at
            // most once even if this returns early or is cancelled.
            var slot = pendingSlot;
            pendingSlot = null;
            if (widget == null || widget != activeWidget || slot == null || selectedSlot != slot || cancelled || widget.TryGetStagingItem() == null)
                return;

            // Focus moves to the next eligible slot after the one just applied, wrapping around
            // the list.
            SelectNextTargetSlot(widget, slot, StringTable.un());
        }

        public static void BeginPendingSelection(RestWidgetBhv widget)
        {
            // Pending selection is armed only in the inn with keyboard input. With any other
            // input, OnPlayerItemSelected keeps its plain behaviour.
            if (widget == null || GameModeMgr.CurrentMode != GameModeType.INN)
                return;
            if (!SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) || SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.KEYBOARD)
                return;

            activeWidget = widget;
            pendingSelection = true;
            ModLog.LogNotice(StringTable.uO());
        }

        public static void OnPlayerItemSelected(PlayerInventoryItemBhv item)
        {
            if (item == null)
                return;

            var inventory = GetActiveInventory();
            // Selections from containers other than the active inventory's container are ignored.
            if (inventory == null || item.ItemContainer != inventory.ItemContainerBhv)
                return;

            var pending = pendingSelection;
            // With a pending selection, both ensureSelection and selectFirstItem are set. Without
            // one, navigation is only rebuilt.
            if (!FocusInventoryCore(inventory, StringTable.uo(), pending, pending))
                return;

            if (pending)
            {
                var selected = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
                // If the first selectable was not an inventory item, selectFirstItem had no effect
                // and focus may sit elsewhere. The flag stays set so the next item selection tries
                // again.
                if (selected == null || selected.GetComponentInParent<PlayerInventoryItemBhv>(true) == null)
                {
                    ModLog.LogNotice(StringTable.uP());
                    return;
                }

                pendingSelection = false;
                ModLog.LogNotice(StringTable.up() + DescribeSelection());
            }
        }

        public static void ResetRestState()
        {
            activeWidget = null;
            selectedSlot = null;
            pendingSlot = null;
            pendingSelection = false;
        }

        public static void LogFocusChange(GameObject previous, GameObject current)
        {
            // Logs only transitions where focus appears from nothing or disappears to nothing.
            // Moves between two objects and null-to-null calls are skipped.
            if (!ModLog.DebugMode || GameModeMgr.CurrentMode != GameModeType.INN ||
                (previous == null && current == null) || (previous != null && current != null))
                return;

            var target = previous == null ? current : previous;
            // Only objects inside a rest slot are of interest, so other focus changes are not
            // logged.
            if (target.GetComponentInParent<RestItemSlotBhv>(true) == null)
                return;

            // The stack trace has two substrings replaced before it is logged.
            var stackTrace = Environment.StackTrace
                .Replace(StringTable.Hs(), StringTable.uQ())
                .Replace(StringTable.CachedText84(), StringTable.uQ());
            ModLog.LogNotice(StringTable.uq() + GetPath(previous == null ? null : previous.transform) + StringTable.CachedText268() + GetPath(current == null ? null : current.transform) + StringTable.uR() + stackTrace);
        }

        public static void FocusInventoryItems()
        {
            FocusInventoryCore(GetActiveInventory(), StringTable.ur(), false, false);
        }

        public static void ClearLeftSlot()
        {
            // Resets navigation on every current inventory selectable, not on one slot.
            // ClearRightSlot and ClearCurrentSlot differ from this only in the logged reason.
            ResetInventoryNavigation(StringTable.uS());
        }

        public static void FocusInventoryWithNavigation()
        {
            // ensureSelection true and selectFirstItem left false: focus is pulled into the
            // inventory, but the current item is kept if it is already inside.
            FocusInventoryCore(GetActiveInventory(), StringTable.us(), true);
        }

        public static void ClearRightSlot()
        {
            ResetInventoryNavigation(StringTable.uT());
        }

        public static void FocusInventoryDefault()
        {
            FocusInventoryCore(GetActiveInventory(), StringTable.ut(), false, false);
        }

        public static void ClearCurrentSlot()
        {
            ResetInventoryNavigation(StringTable.uU());
        }

        public static void FocusInventoryForced()
        {
            // Same as FocusInventory, except the keyboard check is skipped.
            FocusInventoryCore(GetActiveInventory(), StringTable.uu(), true, false, true);
        }

        public static void HandleSubScreenCollection(SubScreenCollectionBhv collection, bool shown)
        {
            if (!shown || GameModeMgr.CurrentMode != GameModeType.INN)
                return;

            // While this collection or any inn sub-screen is active, inventory navigation is reset
            // instead of refocused.
            if (HasActiveSubScreen(collection) || HasActiveSubScreens())
            {
                ResetInventoryNavigation(StringTable.uV());
                return;
            }

            // With no sub-screen open, navigation is rebuilt and the selection is left as it is.
            FocusInventoryCore(GetActiveInventory(), StringTable.uv(), false);
        }

        public static void HandleSubScreenElement(SubScreenElementBhv element)
        {
            if (element == null || GameModeMgr.CurrentMode != GameModeType.INN || HasActiveSubScreens())
                return;

            // Biome choice screens are left to HandleBiomeChoice.
            if (element is SubScreenBiomeChoiceBhv)
                return;

            FocusInventoryCore(GetActiveInventory(), StringTable.uW(), true, false);
        }

        public static void HandleBiomeChoice(ISubscreenContent content)
        {
            if (!(content is SubScreenBiomeChoiceBhv) || GameModeMgr.CurrentMode != GameModeType.INN || HasActiveSubScreens())
                return;
            // A selected embark button takes priority; the inventory is focused only when that
            // selection fails.
            if (InnInputDriver.TrySelectEmbarkButton())
                return;

            FocusInventoryCore(GetActiveInventory(), StringTable.uw(), true);
        }

        public static void FocusStoreItems(InnStoreUiBhv store)
        {
            // Stores with no elements are skipped before any navigation state changes.
            if (store == null || !store.gameObject.activeInHierarchy || store.ItemContainerBhv == null || store.ItemContainerBhv.GetElementCount() == 0)
                return;
            if (GameModeMgr.CurrentMode != GameModeType.INN || !SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) || SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.KEYBOARD)
                return;
            if (!PrepareStoreNavigation(store, StringTable.uX()))
                return;

            var eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                ModLog.LogWarning2(StringTable.ux());
                return;
            }

            var selected = eventSystem.currentSelectedGameObject;
            var selectedItem = selected == null ? null : selected.GetComponentInParent<StoreInventoryItemBhv>();
            // Focus already on an item of this store is kept.
            if (selectedItem != null && selectedItem.transform.IsChildOf(store.transform))
                return;

            // Element 0 is used directly, not the filtered list. If that element is unusable, a
            // warning is logged and nothing is selected, even when later items are usable.
            var firstItem = store.ItemContainerBhv.GetElement(0) as StoreInventoryItemBhv;
            if (firstItem == null || !IsUsable(firstItem.Selectable))
            {
                ModLog.LogWarning2(StringTable.uY());
                return;
            }

            EventSystem.current.SetSelectedGameObject(firstItem.Selectable.gameObject);
            ModLog.LogNotice(StringTable.uy() + GetPath(firstItem.transform));
        }

        public static void FocusStoreContainer(StoreInventoryItemContainerBhv container)
        {
            var store = GetStore(container);
            if (store == null || !PrepareStoreNavigation(store, StringTable.uZ()))
                return;

            // Index 0 selects the first usable store item.
            SelectStoreItem(0, StringTable.uZ());
        }

        public static void MoveStoreContainerSelection(StoreInventoryItemContainerBhv container, int index)
        {
            var store = GetStore(container);
            if (store == null || !PrepareStoreNavigation(store, StringTable.uz()))
                return;

            // The requested index is clamped inside SelectStoreItem.
            SelectStoreItem(index, StringTable.uz());
        }

        public static void OnStoreClosed(InnStoreUiBhv store)
        {
            // A close event for a store other than the tracked one changes nothing.
            if (store != null && trackedStore == store)
                ReleaseStore(StringTable.VA());
        }

        public static void FocusEndRunScore(SubScreenInnEndRunBhv screen)
        {
            if (screen == null || !screen.gameObject.activeInHierarchy || GameModeMgr.CurrentMode != GameModeType.INN)
                return;
            if (!SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) || SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.KEYBOARD)
                return;

            // Inventory navigation is reset before the first score label is selected.
            ResetInventoryNavigation(StringTable.Va());
            var scoreWidget = screen.GetComponentInChildren<ResultsScoreUIWidgetBhv>(true);
            if (scoreWidget == null)
            {
                ModLog.LogWarning2(StringTable.VB());
                return;
            }

            scoreWidget.SelectFirstScoreLabel();
            ModLog.LogNotice(StringTable.Vb() + DescribeSelection());
        }

        /// <summary>
        /// Reads the container's selected index through reflection and invokes its move method with
        /// the target index and the step. For example, index 3 moving Back gives (2, -1), and any
        /// other non-default direction gives (4, 1). Boundary handling is left to the invoked
        /// method. Afterwards focus is kept in the inventory. Failures are logged and return false.
        /// </summary>
        public static bool TryMoveItem(ItemMoveDirection direction)
        {
            // The default direction value means no move. Only Back steps backwards, and every other
            // value steps forward.
            if (direction == default(ItemMoveDirection))
                return false;
            if (!SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false))
                return false;
            if (SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.KEYBOARD)
                return false;

            var inventory = GetActiveInventory();
            if (inventory == null || inventory.ItemContainerBhv == null || GameModeMgr.CurrentMode != GameModeType.INN ||
                HasActiveSubScreens() || ConfirmationDialogTracker.HasActiveDialog)
            {
                ModLog.LogLabeled(direction.ToString(), StringTable.VC());
                return false;
            }

            if (moveSelectionMethod == null || selectedIndexField == null)
            {
                ModLog.LogError2(string.Format(StringTable.Vc(), direction));
                return false;
            }

            var label = direction == ItemMoveDirection.Back ? StringTable.Text567() : StringTable.Text566();
            var step = direction == ItemMoveDirection.Back ? -1 : 1;
            try
            {
                // The cast needs the field to hold an int. Any exception from the cast or the
                // invoke is caught below.
                var index = (int)selectedIndexField.GetValue(inventory.ItemContainerBhv);
                moveSelectionMethod.Invoke(inventory.ItemContainerBhv, new object[] { index + step, step });
                // ensureSelection is true so that focus stays inside the inventory after the item
                // moves.
                FocusInventoryCore(inventory, StringTable.VD(), true, false);
                ModLog.LogLabeled(label, string.Format(StringTable.Vd(), direction));
                return true;
            }
            catch (Exception ex)
            {
                ModLog.LogError2(string.Format(StringTable.VE(), direction, ex));
                return false;
            }
        }

        /// <summary>
        /// Returns false when the gate fails, when there is nothing to select, or when there is no
        /// EventSystem. Otherwise it returns true, including when the selection is left unchanged.
        /// Navigation is written before the EventSystem check, so it is applied even when no
        /// selection can be made.
        /// </summary>
        static bool FocusInventoryCore(InventoryUiBhv inventory, string reason, bool ensureSelection, bool selectFirstItem = false, bool ignoreInputDevice = false)
        {
            if (!CanFocusInventory(inventory, ignoreInputDevice))
                return false;

            var selectables = CollectInventorySelectables(inventory);
            var storageButton = GetStorageButton(inventory);
            if (selectables.Count == 0 && storageButton == null)
            {
                ModLog.LogNotice(StringTable.Ve() + reason);
                return false;
            }

            if (selectables.Count > 0)
            {
                // Inventory items come first, then rest slots, then the poster. When any inventory
                // item is usable, selectables[0] is an inventory item.
                SelectableNavigation.SetCircularNavigation(selectables, StringTable.VF() + reason, ignoreInputDevice);
                LinkStorageButton(selectables, storageButton);
            }

            var eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                ModLog.LogWarning2(StringTable.Vf() + reason);
                return false;
            }

            // selectFirstItem acts only when the first entry is a player inventory item. Otherwise
            // control falls through to the ensureSelection rules below.
            if (selectables.Count > 0 && selectFirstItem && IsInventoryItem(selectables[0]))
            {
                eventSystem.SetSelectedGameObject(selectables[0].gameObject);
                ModLog.LogNotice(StringTable.VG() + reason + StringTable.CachedText261() + GetPath(selectables[0].transform));
                return true;
            }

            var selected = eventSystem.currentSelectedGameObject;
            // A selection already inside a collected selectable or the storage button is kept.
            if (!ensureSelection || IsWithin(selected, selectables) || IsWithin(selected, storageButton))
                return true;

            if (IsInSubScreen(selected))
            {
                ModLog.LogNotice(StringTable.Vg() + reason + StringTable.CachedText268() + GetPath(selected.transform));
                return true;
            }

            // When the list is empty, the storage button is non-null, because an earlier check
            // returned when both were missing.
            var target = selectables.Count > 0 ? selectables[0] : (Selectable)storageButton;
            eventSystem.SetSelectedGameObject(target.gameObject);
            ModLog.LogNotice(StringTable.VH() + reason + StringTable.CachedText261() + GetPath(target.transform));
            return true;
        }

        static bool CanFocusInventory(InventoryUiBhv inventory, bool ignoreInputDevice = false)
        {
            if (inventory == null || inventory.ItemContainerBhv == null || GameModeMgr.CurrentMode != GameModeType.INN)
                return false;
            // ignoreInputDevice skips only the keyboard comparison. The input system singleton
            // must still exist.
            if (!SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) || (!ignoreInputDevice && SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.KEYBOARD))
                return false;
            if (ConfirmationDialogTracker.HasActiveDialog)
                return false;
            if (SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false) && SingletonMonoBehaviour<CommonUiBhv>.Instance.IsInnStorageActive)
                return false;
            if (HasActiveSubScreens())
                return false;

            return IsInventoryOnTop(inventory);
        }

        static bool IsInventoryOnTop(InventoryUiBhv inventory)
        {
            // Both the CommonUi and ScreenStack singletons must exist. The active inventory screen
            // must hold this exact widget and be the top-most screen.
            if (inventory == null || !SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false) || !SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false))
                return false;

            var screen = SingletonMonoBehaviour<CommonUiBhv>.Instance.GetActiveInventoryInstance(true);
            if (screen == null || screen.GetWidget<InventoryUiBhv>() != inventory)
                return false;

            var topScreen = SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostScreenInstance();
            return topScreen != null && topScreen.m_screenObj == screen.gameObject;
        }

        static bool IsInventoryBusy()
        {
            if (!SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false))
                return false;
            var commonUi = SingletonMonoBehaviour<CommonUiBhv>.Instance;
            // Busy means an item slot is being chosen or the character sheet is open.
            return commonUi.IsSelectingItemSlot || commonUi.IsCharacterSheetOpen;
        }

        static bool PrepareStoreNavigation(InnStoreUiBhv store, string reason)
        {
            if (store == null || !store.gameObject.activeInHierarchy || store.ItemContainerBhv == null || GameModeMgr.CurrentMode != GameModeType.INN || !IsStoreOnTop(store))
                return false;
            if (!SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) || SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.KEYBOARD)
                return false;

            // On a new store, the previous one is released first: its navigation is restored and
            // its listener removed. Only then is the new listener registered. For the same store,
            // the existing override is undone before being applied again.
            if (trackedStore != store)
            {
                ReleaseStore(StringTable.Vh());
                trackedStore = store;
                EventManager.AddListener<EventActiveInputDeviceChanged>(OnInputDeviceChanged, false, ListenerPriority);
                listeningForDeviceChanges = true;
            }
            else
            {
                RestoreStoreNavigation(StringTable.Text551() + reason);
            }

            var selectables = CollectStoreSelectables(store);
            if (selectables.Count == 0)
            {
                ModLog.LogNotice(StringTable.VI() + reason);
                return false;
            }

            var applied = SelectableNavigation.ApplyExplicitNavigation(selectables, savedStoreNavigation, StringTable.Vi() + reason, false);
            // All or nothing: if any selectable could not take explicit navigation, everything is
            // restored and the store is treated as not prepared.
            if (applied != selectables.Count)
            {
                RestoreStoreNavigation(StringTable.VJ() + reason);
                return false;
            }

            // Both branches above emptied storeSelectables through RestoreStoreNavigation, so this
            // never duplicates entries.
            storeSelectables.AddRange(selectables);
            ModLog.LogNotice(string.Format(StringTable.Vj(), reason, applied));
            return true;
        }

        static List<Selectable> CollectStoreSelectables(InnStoreUiBhv store)
        {
            var selectables = new List<Selectable>();
            var count = store.ItemContainerBhv.GetElementCount();
            for (var i = 0; i < count; i++)
            {
                var item = store.ItemContainerBhv.GetElement(i) as StoreInventoryItemBhv;
                // Store elements that are not store items, hold no valid item, or cannot be
                // interacted with are left out of navigation.
                if (item == null || !ItemUtils.IsValid(item.Item) || !IsUsable(item.Selectable))
                    continue;

                AddUnique(selectables, item.Selectable);
            }

            return selectables;
        }

        static void SelectStoreItem(int index, string reason)
        {
            if (storeSelectables.Count == 0)
                return;

            var eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                ModLog.LogWarning2(StringTable.VK() + reason);
                return;
            }

            // Focus already on a store item is never overridden, whatever index is requested.
            if (IsWithin(eventSystem.currentSelectedGameObject, storeSelectables))
                return;

            // Clamps into the list. With 5 items, index 9 selects item 4 and index -2 selects item
            // 0.
            var clamped = Math.Max(0, Math.Min(index, storeSelectables.Count - 1));
            var target = storeSelectables[clamped];
            eventSystem.SetSelectedGameObject(target.gameObject);
            ModLog.LogNotice(StringTable.Vk() + reason + StringTable.CachedText261() + GetPath(target.transform));
        }

        static InnStoreUiBhv GetStore(StoreInventoryItemContainerBhv container)
        {
            return container == null ? null : container.GetComponentInParent<InnStoreUiBhv>();
        }

        static bool IsStoreOnTop(InnStoreUiBhv store)
        {
            if (store == null || !SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false))
                return false;

            var topScreen = SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostScreenInstance();
            // The store's own game object must be the top-most screen.
            return topScreen != null && topScreen.m_screenObj == store.gameObject;
        }

        static void OnInputDeviceChanged(EventActiveInputDeviceChanged evt)
        {
            if (trackedStore == null || evt == null)
                return;

            // Leaving keyboard input restores the original navigation but keeps the store tracked
            // and the listener registered. Returning to the keyboard can then prepare the store
            // again and select its first item.
            if (evt.m_inputDevice != InputSystemBhv.InputDevice.KEYBOARD)
            {
                RestoreStoreNavigation(StringTable.Text522());
                return;
            }

            PrepareStoreNavigation(trackedStore, StringTable.Text523());
            SelectStoreItem(0, StringTable.Text523());
        }

        static void RestoreStoreNavigation(string reason)
        {
            SelectableNavigation.RestoreNavigation(savedStoreNavigation, StringTable.Vi() + reason);
            storeSelectables.Clear();
        }

        static void ReleaseStore(string reason)
        {
            // The saved navigation is restored before tracking ends.
            RestoreStoreNavigation(reason);
            if (listeningForDeviceChanges)
                EventManager.RemoveListener<EventActiveInputDeviceChanged>(OnInputDeviceChanged);
            listeningForDeviceChanges = false;
            trackedStore = null;
        }

        static bool TrySelectStagingTarget()
        {
            var eventSystem = EventSystem.current;
            // Runs only when nothing is selected, a widget is active and it holds a staging item.
            if (eventSystem == null || eventSystem.currentSelectedGameObject != null || activeWidget == null || activeWidget.TryGetStagingItem() == null)
                return false;

            var inventory = GetActiveInventory();
            if (!CanFocusInventory(inventory, true))
                return false;

            // ensureSelection is false, so navigation is rebuilt without moving focus. A null
            // current slot then makes the search start from the beginning.
            FocusInventoryCore(inventory, StringTable.VL(), false, false, true);
            return SelectNextTargetSlot(activeWidget, null, StringTable.Vl());
        }

        /// <summary>
        /// Positions count from the end of restSlots. With restSlots [A,B,C,D], position i maps to
        /// restSlots[3-i], giving D,C,B,A. If the current slot is C (position 1), offsets 1 to 4
        /// visit positions 2,3,0,1, which are B, A, D and C, and C is skipped. If the current slot
        /// is null, the start is -1 and the visit order is D,C,B,A. With no slots the loop never
        /// runs, so the modulo never sees zero.
        /// </summary>
        static bool SelectNextTargetSlot(RestWidgetBhv widget, RestItemSlotBhv currentSlot, string reason)
        {
            if (widget == null || widget.TryGetStagingItem() == null || EventSystem.current == null)
                return false;

            var count = restSlots.Count;
            var currentIndex = -1;
            for (var i = 0; i < count; i++)
            {
                if (restSlots[count - 1 - i] == currentSlot)
                {
                    currentIndex = i;
                    break;
                }
            }

            for (var offset = 1; offset <= count; offset++)
            {
                var index = (currentIndex + offset) % count;
                var slot = restSlots[count - 1 - index];
                // A slot is eligible only when it is live, active, applying an item, holding an
                // item, not yet targeted, and accepted by the widget.
                if (slot == null || slot == currentSlot || !slot.IsActive || !slot.ApplyingItem || !slot.HasItem || widget.IsTargetted(slot) || !widget.CanAddTarget(slot))
                    continue;

                var selectable = slot.GetComponent<Selectable>();
                if (!IsUsable(selectable))
                    continue;

                EventSystem.current.SetSelectedGameObject(selectable.gameObject);
                ModLog.LogNotice(StringTable.VM() + reason + StringTable.CachedText261() + GetPath(slot.transform));
                return true;
            }

            ModLog.LogNotice(StringTable.Vm() + reason);
            return false;
        }

        static bool IsSlotSelectedForWidget(RestItemSlotBhv slot, RestWidgetBhv widget)
        {
            // Requires keyboard input, a focusable inventory, and focus on the slot or on a child
            // of it.
            if (slot == null || widget == null || !slot.ApplyingItem || widget.TryGetStagingItem() == null)
                return false;
            if (!SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) || SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.KEYBOARD)
                return false;
            if (!CanFocusInventory(GetActiveInventory()))
                return false;

            var eventSystem = EventSystem.current;
            var selected = eventSystem == null ? null : eventSystem.currentSelectedGameObject;
            return selected != null && (selected == slot.gameObject || selected.transform.IsChildOf(slot.transform));
        }

        static InventoryUiBhv GetActiveInventory()
        {
            // Returns null when there is no CommonUi singleton or no active inventory screen.
            if (!SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false))
                return null;

            var screen = SingletonMonoBehaviour<CommonUiBhv>.Instance.GetActiveInventoryInstance(true);
            return screen == null ? null : screen.GetWidget<InventoryUiBhv>();
        }

        static List<Selectable> CollectInventorySelectables(InventoryUiBhv inventory)
        {
            // The order here decides which entry FocusInventoryCore treats as first.
            var selectables = new List<Selectable>();
            AddInventoryItems(inventory, selectables);
            AddRestSlots(selectables);
            if (HunterHireScreenReader.TryGetPosterSelectable(out Selectable poster))
                AddUnique(selectables, poster);
            return selectables;
        }

        static Button GetStorageButton(InventoryUiBhv inventory)
        {
            // A storage button exists only in the KINGDOM game type. The helper is searched among
            // active children only.
            if (inventory == null || Singleton<GameTypeMgr>.Instance.CurrentGameType != GameType.KINGDOM)
                return null;

            var helper = inventory.GetComponentInChildren<KingdomStorageButtonSelectHelper>(false);
            var button = helper == null ? null : helper.GetComponent<Button>();
            return IsUsable(button) ? button : null;
        }

        static void LinkStorageButton(IList<Selectable> selectables, Button storageButton)
        {
            if (selectables == null || selectables.Count == 0 || storageButton == null)
                return;

            var first = selectables[0];
            // Navigation is a struct, so it must be copied, changed and assigned back; changing
            // the copy alone would have no effect.
            var navigation = first.navigation;
            navigation.selectOnUp = storageButton;
            first.navigation = navigation;
            ModLog.LogNotice(StringTable.VN() + GetPath(first.transform) + StringTable.Vn() + GetPath(storageButton.transform));
        }

        static void AddInventoryItems(InventoryUiBhv inventory, List<Selectable> selectables)
        {
            var count = inventory.ItemContainerBhv.GetElementCount();
            for (var i = 0; i < count; i++)
            {
                var item = inventory.ItemContainerBhv.GetElement(i) as PlayerInventoryItemBhv;
                if (item == null || !item.gameObject.activeInHierarchy || !ItemUtils.IsValid(item.Item))
                    continue;

                var selectable = item.GetComponent<Selectable>();
                if (!IsUsable(selectable))
                    continue;

                AddUnique(selectables, selectable);
            }
        }

        static void AddRestSlots(List<Selectable> selectables)
        {
            // Walks backwards so RemoveAt does not skip entries. This also puts the
            // last-registered slot first in navigation.
            for (var i = restSlots.Count - 1; i >= 0; i--)
            {
                var slot = restSlots[i];
                if (slot == null)
                {
                    restSlots.RemoveAt(i);
                    continue;
                }

                var selectableSlot = SlotSpeech.IsSlotSelectable(slot);
                // An inactive slot is still included when SlotSpeech reports it as selectable, but
                // never when its game object is inactive in the hierarchy.
                if (!slot.gameObject.activeInHierarchy || (!slot.IsActive && !selectableSlot))
                    continue;

                var selectable = slot.GetComponent<Selectable>();
                if (!IsUsable(selectable))
                    continue;

                AddUnique(selectables, selectable);
            }
        }

        static bool IsUsable(Selectable selectable)
        {
            // Usable means present, active in the hierarchy, enabled and interactable.
            return selectable != null && selectable.gameObject.activeInHierarchy && selectable.enabled && selectable.IsInteractable();
        }

        static bool IsWithin(GameObject target, List<Selectable> selectables)
        {
            if (target == null)
                return false;

            // Counts the selectable itself or any descendant of it as within.
            for (var i = 0; i < selectables.Count; i++)
            {
                var root = selectables[i].transform;
                if (target.transform == root || target.transform.IsChildOf(root))
                    return true;
            }

            return false;
        }

        static bool IsWithin(GameObject target, Button button)
        {
            return target != null && button != null && (target.transform == button.transform || target.transform.IsChildOf(button.transform));
        }

        static bool IsInventoryItem(Selectable selectable)
        {
            return selectable != null && selectable.GetComponent<PlayerInventoryItemBhv>() != null;
        }

        static bool IsInSubScreen(GameObject target)
        {
            // True for any non-null target while the presentation reports active sub-screens. The
            // target's place in the hierarchy is not checked.
            return target != null && SingletonMonoBehaviour<InnPresentationBhv>.HasInstance(false) &&
                SingletonMonoBehaviour<InnPresentationBhv>.Instance.HasSubScreensActive();
        }

        static bool HasActiveSubScreens()
        {
            return SingletonMonoBehaviour<InnPresentationBhv>.HasInstance(false) && SingletonMonoBehaviour<InnPresentationBhv>.Instance.HasSubScreensActive();
        }

        static bool HasActiveSubScreen(SubScreenCollectionBhv collection)
        {
            return collection != null && collection.gameObject != null && collection.gameObject.activeInHierarchy && collection.GetActiveSubScreen() != null;
        }

        static void ResetInventoryNavigation(string reason)
        {
            // Unlike FocusInventoryCore, this applies no mode, device or screen checks; it only
            // needs an active inventory.
            var inventory = GetActiveInventory();
            if (inventory == null)
                return;

            var selectables = CollectInventorySelectables(inventory);
            if (selectables.Count != 0)
                SelectableNavigation.ResetNavigation(selectables, StringTable.VF() + reason, true);
        }

        /// <summary>
        /// Compares by reference and keeps the first insertion order.
        /// </summary>
        static void AddUnique(List<Selectable> selectables, Selectable selectable)
        {
            for (var i = 0; i < selectables.Count; i++)
            {
                if (selectables[i] == selectable)
                    return;
            }

            selectables.Add(selectable);
        }

        static string DescribeSelection()
        {
            var eventSystem = EventSystem.current;
            // Falls back to a fixed string table text when nothing is selected or there is no
            // EventSystem.
            if (eventSystem == null || eventSystem.currentSelectedGameObject == null)
                return StringTable.CachedText282();
            return GetPath(eventSystem.currentSelectedGameObject.transform);
        }

        static string GetPath(Transform transform)
        {
            return AltarAccessibility.TransformPaths.GetPath(transform);
        }
    }
}
