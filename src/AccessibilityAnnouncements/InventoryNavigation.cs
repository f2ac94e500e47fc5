/*
 * Keeps gamepad focus inside the active store by gathering its usable item selectables plus
 * sellable ones, rewriting their navigation into explicit links, and selecting one of them. Every
 * public entry point first runs TryPrepareStore. It checks the store and the gamepad, rebuilds the
 * shared selectable list and navigation backup, and subscribes to input-device changes. Select
 * then moves the event system's selection by index. State is static and tied to one store at a
 * time, so preparing a different store first restores the previous one. Leaving gamepad input
 * restores the original navigation, returning to it rebuilds the links, and OnStoreDestroyed
 * clears everything.
 */
using System;
using System.Collections.Generic;
using Accessibility;
using Accessibility.ScreenNavigation;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Inputs;
using Assets.Code.UI.Events;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Story;
using Assets.Code.Utils;
using Dd2Accessibility;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Diagnostics;
using KingdomAccessibility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AccessibilityAnnouncements
{
    internal static class InventoryNavigation
    {
        /// <summary>
        /// Passed as the listener priority when TryPrepareStore subscribes
        /// OnActiveInputDeviceChanged to input-device changes.
        /// </summary>
        private const int HIGH_PRIORITY = -1000;

        /// <summary>
        /// Filled by SelectableNavigation.ApplyExplicitNavigation with the navigation the
        /// selectables had before the rewrite, and handed back to RestoreNavigation in Restore.
        /// </summary>
        private static readonly Dictionary<Selectable, Navigation> s_StoreNavigationBackup = new Dictionary<Selectable, Navigation>();
        /// <summary>
        /// Ordered focus targets for the current store. Every Restore empties it, and it is
        /// refilled only after navigation was rewritten for the whole list, so it is either empty
        /// or the list that was just linked.
        /// </summary>
        private static readonly List<Selectable> s_StoreSelectables = new List<Selectable>();

        /// <summary>
        /// Stays set after a failed prepare or a switch away from gamepad, so a later switch back
        /// can rebuild; only ClearActive resets it.
        /// </summary>
        private static StoreUiBhv s_ActiveStore;
        /// <summary>
        /// Lets ClearActive remove the device-change listener only when one was added.
        /// </summary>
        private static bool s_HasActiveInputListener;

        /// <summary>
        /// Does nothing unless the store can be prepared. Select then keeps an existing tracked
        /// selection instead of forcing index 0.
        /// </summary>
        public static void RestoreStoreFocus(StoreUiBhv store)
        {
            if (!TryPrepareStore(store, Loc.StoreScanStarted))
            {
                return;
            }

            Select(0, Loc.StoreScanStarted);
        }

        /// <summary>
        /// Returns true only when the inventory is the active store's inventory and the store was
        /// prepared.
        /// </summary>
        public static bool TryFocusInventory(InventoryUiBhv inventory)
        {
            if (!SellingHelper.TryGetActiveScreens(out StoreUiBhv store, out InventoryUiBhv activeStoreInventory) ||
                inventory != activeStoreInventory)
            {
                return false;
            }

            if (!TryPrepareStore(store, Loc.StoreInventoryScanStarted))
            {
                return false;
            }

            Select(0, Loc.StoreInventoryScanStarted);
            return true;
        }

        /// <summary>
        /// The null check comes first, so the screen lookup is skipped for a missing inventory.
        /// </summary>
        public static bool IsFocusedInventory(InventoryUiBhv inventory)
        {
            return inventory != null &&
                SellingHelper.TryGetActiveScreens(out _, out InventoryUiBhv activeStoreInventory) &&
                inventory == activeStoreInventory;
        }

        /// <summary>
        /// A true result means the inventory belongs to the active store, not that focus moved.
        /// With no input system or a non-gamepad device it returns true without changes, and a
        /// failed prepare still returns true after logging and speaking the inactive-scan message.
        /// </summary>
        public static bool TryAnnounceInventoryFocus(InventoryUiBhv inventory)
        {
            if (!SellingHelper.TryGetActiveScreens(out StoreUiBhv store, out InventoryUiBhv activeStoreInventory) ||
                inventory != activeStoreInventory)
            {
                return false;
            }

            if (!SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) ||
                SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.Gamepad)
            {
                return true;
            }

            if (!TryPrepareStore(store, Loc.StoreInventoryFocusScanStarted))
            {
                ModLog.LogWarning2(Loc.StoreInventoryFocusScanFailed);
                ScreenReaderService.Say(Loc.Get(Loc.AccessibilityMenuScanInactive));
                return true;
            }

            Select(0, Loc.StoreInventoryFocusScanStarted);
            return true;
        }

        public static void RestoreStoreContainerFocus(StoreInventoryItemContainerBhv itemContainer)
        {
            if (!TryPrepareStore(GetStoreFromItemContainer(itemContainer), Loc.StoreHoverScanStarted))
            {
                return;
            }

            Select(0, Loc.StoreHoverScanStarted);
        }

        /// <summary>
        /// Select clamps targetIndex, so an out-of-range index lands on the first or last tracked
        /// selectable.
        /// </summary>
        public static void RestoreStoreContainerFocusAt(StoreInventoryItemContainerBhv itemContainer, int targetIndex)
        {
            if (!TryPrepareStore(GetStoreFromItemContainer(itemContainer), Loc.StoreMouseScanStarted))
            {
                return;
            }

            Select(targetIndex, Loc.StoreMouseScanStarted);
        }

        /// <summary>
        /// Returns the item's position in s_StoreSelectables only when it is the event system's
        /// current selection. It returns -1 for items outside the selling container, items without
        /// a selectable, items not selected, or items not tracked, for example after Restore
        /// emptied the list.
        /// </summary>
        public static int GetSelectedItemIndex(PlayerInventoryItemBhv itemBehaviour)
        {
            if (!SellingHelper.BelongsToSellingContainer(itemBehaviour) || itemBehaviour.Selectable == null)
            {
                return -1;
            }

            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null || eventSystem.currentSelectedGameObject != itemBehaviour.Selectable.gameObject)
            {
                return -1;
            }

            return s_StoreSelectables.IndexOf(itemBehaviour.Selectable);
        }

        /// <summary>
        /// A negative index, such as -1 from GetSelectedItemIndex, returns at once. The store is
        /// prepared before selecting because preparing rebuilds the list the index refers to.
        /// </summary>
        public static void SelectPlayerItemAt(PlayerInventoryItemBhv itemBehaviour, int targetIndex)
        {
            if (targetIndex < 0 || !SellingHelper.BelongsToSellingContainer(itemBehaviour) ||
                !SellingHelper.TryGetSellingScreens(out StoreUiBhv store, out _) ||
                !TryPrepareStore(store, Loc.StoreKeyboardScanRefreshing))
            {
                return;
            }

            EventSystem eventSystem = EventSystem.current;
            GameObject selectedObject = eventSystem == null ? null : eventSystem.currentSelectedGameObject;
            // If a sellable item is still selected after the rebuild, it is spoken instead of
            // being replaced by the target index.
            if (SellingHelper.IsSellableItemObject(selectedObject))
            {
                FocusSpeaker.SpeakElement(selectedObject);
                return;
            }

            Select(targetIndex, Loc.StoreKeyboardScanRefreshing);
        }

        public static void OnStoreDestroyed(StoreUiBhv store)
        {
            if (store != null && s_ActiveStore == store)
            {
                ClearActive(Loc.StoreClosed);
            }
        }

        /// <summary>
        /// Requires a store that is active in the hierarchy, has an item container, passes
        /// CanBridgeStore and runs with a gamepad as the active device. Returns true only when
        /// s_StoreSelectables holds the freshly linked list.
        /// </summary>
        private static bool TryPrepareStore(StoreUiBhv store, string reason)
        {
            if (store == null || !store.gameObject.activeInHierarchy || store.ItemContainerBhv == null || !CanBridgeStore(store) ||
                !SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) ||
                SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.Gamepad)
            {
                return false;
            }

            // For a different store, ClearActive restores the old store's navigation and drops its
            // listener before this store and a new listener take over.
            if (s_ActiveStore != store)
            {
                ClearActive(Loc.StoreChangedBeforeScan);
                s_ActiveStore = store;
                EventManager.AddListener<EventActiveInputDeviceChanged>(OnActiveInputDeviceChanged, false, HIGH_PRIORITY);
                s_HasActiveInputListener = true;
            }
            else
            {
                // For the same store, Restore undoes the previous rewrite and empties
                // s_StoreSelectables, so the AddRange below never appends to a stale list.
                Restore(Loc.StoreScanRefreshing + reason);
            }

            List<Selectable> storeSelectables = BuildStoreSelectables(store);
            // Leaves s_ActiveStore and the listener in place, so a later switch back to gamepad
            // tries again.
            if (storeSelectables.Count == 0)
            {
                ModLog.LogNotice(Loc.StoreScanEmpty + reason);
                return false;
            }

            // The returned count must equal the number of selectables. Any shortfall is treated as
            // a failure and everything is rolled back, so navigation is never left half rewritten.
            // Forced, since the helper otherwise links only for keyboard and mouse, and this store
            // bridge runs only for a gamepad (checked above).
            int direction = SelectableNavigation.ApplyExplicitNavigation(storeSelectables, s_StoreNavigationBackup, Loc.StoreNavigationContext + reason, true);
            if (direction != storeSelectables.Count)
            {
                Restore(Loc.StoreNavigationFailed + reason);
                return false;
            }

            s_StoreSelectables.AddRange(storeSelectables);
            ModLog.LogNotice(string.Format(Loc.StoreScanComplete, reason, direction));
            return true;
        }

        /// <summary>
        /// Store items come first in container order, then SellingHelper appends sellable
        /// selectables, so index 0 is the first usable store item whenever one exists. Elements
        /// that are not StoreInventoryItemBhv, hold an invalid item or lack a selectable are
        /// skipped. Inactive, disabled, non-interactable or already listed selectables are also
        /// left out.
        /// </summary>
        private static List<Selectable> BuildStoreSelectables(StoreUiBhv store)
        {
            List<Selectable> selectables = new List<Selectable>();
            int elementCount = store.ItemContainerBhv.GetElementCount();
            for (int i = 0; i < elementCount; i++)
            {
                StoreInventoryItemBhv itemBehaviour = store.ItemContainerBhv.GetElement(i) as StoreInventoryItemBhv;
                if (itemBehaviour == null || !ItemUtils.IsValid(itemBehaviour.Item) || itemBehaviour.Selectable == null)
                {
                    continue;
                }

                if (itemBehaviour.Selectable.gameObject.activeInHierarchy &&
                    itemBehaviour.Selectable.enabled &&
                    itemBehaviour.Selectable.IsInteractable() &&
                    !selectables.Contains(itemBehaviour.Selectable))
                {
                    selectables.Add(itemBehaviour.Selectable);
                }
            }

            SellingHelper.AddSellableSelectables(store, selectables);
            return selectables;
        }

        private static StoreUiBhv GetStoreFromItemContainer(StoreInventoryItemContainerBhv itemContainer)
        {
            return itemContainer == null ? null : itemContainer.GetComponentInParent<StoreUiBhv>();
        }

        /// <summary>
        /// The store must be the widget of CommonUiBhv's active store screen. It is accepted when
        /// that screen is top-most on the screen stack, and otherwise only when SellingHelper
        /// reports it as the active store.
        /// </summary>
        private static bool CanBridgeStore(StoreUiBhv store)
        {
            if (store == null ||
                !SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false) ||
                !SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false))
            {
                return false;
            }

            UiScreenBhv storeScreen = SingletonMonoBehaviour<CommonUiBhv>.Instance.GetActiveStoreInstance();
            if (storeScreen == null || storeScreen.GetWidget<StoreUiBhv>() != store)
            {
                return false;
            }

            ScreenStackBhv.ScreenOrderItem topMostScreen = SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostScreenInstance();
            if (topMostScreen != null && topMostScreen.m_screenObj == storeScreen.gameObject)
            {
                return true;
            }

            return SellingHelper.TryGetActiveScreens(out StoreUiBhv activeStore, out _) && store == activeStore;
        }

        /// <summary>
        /// Does nothing when the list is empty or no event system exists.
        /// </summary>
        private static void Select(int targetIndex, string reason)
        {
            if (s_StoreSelectables.Count == 0)
            {
                return;
            }

            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                ModLog.LogWarning2(Loc.StoreNoEventSystem + reason);
                return;
            }

            GameObject selectedObject = eventSystem.currentSelectedGameObject;
            // A selection already on a tracked selectable, or on one of its children, is kept, so
            // refreshes do not pull focus back to targetIndex.
            if (IsTrackedStoreSelectableObject(selectedObject))
            {
                return;
            }

            // With 5 tracked selectables, a targetIndex of 7 gives 4 and -2 gives 0.
            int clampedIndex = Math.Max(0, Math.Min(targetIndex, s_StoreSelectables.Count - 1));
            Selectable target = s_StoreSelectables[clampedIndex];
            eventSystem.SetSelectedGameObject(target.gameObject);
            ModLog.LogNotice(Loc.StoreSelectedIndex + reason + Loc.ListItemNameSeparator + GetPath(target.transform));
        }

        private static bool IsTrackedStoreSelectableObject(GameObject selectedObject)
        {
            if (selectedObject == null)
            {
                return false;
            }

            for (int i = 0; i < s_StoreSelectables.Count; i++)
            {
                Selectable selectable = s_StoreSelectables[i];
                if (selectable != null && (selectedObject.transform == selectable.transform || selectedObject.transform.IsChildOf(selectable.transform)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Non-gamepad input restores the original navigation but keeps the active store and this
        /// listener. Returning to gamepad then rebuilds and selects index 0, unless a tracked
        /// selection already exists.
        /// </summary>
        private static void OnActiveInputDeviceChanged(EventActiveInputDeviceChanged eventData)
        {
            if (s_ActiveStore == null || eventData == null)
            {
                return;
            }

            if (eventData.m_inputDevice != InputSystemBhv.InputDevice.Gamepad)
            {
                Restore(Loc.StoreNotGamepad);
                return;
            }

            if (TryPrepareStore(s_ActiveStore, Loc.StoreInputRecovery))
            {
                Select(0, Loc.StoreInputRecovery);
            }
        }

        private static void Restore(string reason)
        {
            SelectableNavigation.RestoreNavigation(s_StoreNavigationBackup, Loc.StoreNavigationContext + reason);
            s_StoreSelectables.Clear();
        }

        /// <summary>
        /// Unlike Restore, this also forgets the store and unsubscribes, which ends device-change
        /// tracking.
        /// </summary>
        private static void ClearActive(string reason)
        {
            Restore(reason);
            if (s_HasActiveInputListener)
            {
                EventManager.RemoveListener<EventActiveInputDeviceChanged>(OnActiveInputDeviceChanged);
            }

            s_HasActiveInputListener = false;
            s_ActiveStore = null;
        }

        /// <summary>
        /// Builds a root-first name path for logging. An object "Item" under "Grid" under "Store"
        /// gives "Store", "Grid" and "Item" joined by Loc.PathSeparator; null gives Loc.None.
        /// </summary>
        private static string GetPath(Transform transform)
        {
            if (transform == null)
            {
                return Loc.None;
            }

            string path = transform.name;
            Transform parent = transform.parent;
            while (parent != null)
            {
                path = parent.name + Loc.PathSeparator + path;
                parent = parent.parent;
            }

            return path;
        }
    }
}
