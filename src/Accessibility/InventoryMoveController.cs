/*
 * Adds two inventory gestures to the driving-mode inventory, taking input only from one device
 * whose name comes from the string table. A tap of the move action, started and then cancelled
 * with no performed event between, moves one unit of the selected stack into the item's target
 * slot or into the first empty slot. A held press does nothing here. A performed sort action while
 * no item has focus arms a pending sort; its release presses the inventory's sort button and
 * reselects by the remembered item definition. Press and sort progress live in static fields that
 * ResetState clears on unsubscribe and on inventory screen changes. The focus callbacks update
 * itemFocused and can cancel a pending sort.
 */
using System;
using System.Reflection;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Accessibility
{
    internal static class InventoryMoveController
    {
        /// <summary>
        /// Private fields of the inventory item widget, resolved once by names from the string
        /// table. Either may be null, which the Try methods check before use.
        /// </summary>
        private static readonly FieldInfo discardTimerField = AccessTools.Field(typeof(PlayerInventoryItemBhv), App.Text.StringTable.Pg());
        private static readonly FieldInfo targetSlotField = AccessTools.Field(typeof(PlayerInventoryItemBhv), App.Text.StringTable.PH());
        /// <summary>
        /// True between a successful Subscribe and the next Unsubscribe, so repeated Subscribe
        /// calls register the listeners only once.
        /// </summary>
        private static bool subscribed;
        /// <summary>
        /// Item selected when the move action started. Null means no tap is being tracked, and
        /// later events of that press are ignored.
        /// </summary>
        private static PlayerInventoryItemBhv pressedItem;
        /// <summary>
        /// Set when the move action reaches performed, which marks the press as a hold and stops
        /// the release from moving anything.
        /// </summary>
        private static bool pressWasHeld;
        /// <summary>
        /// Set by a performed sort action and cleared on release, on a focus change or on any
        /// reset; the definition stored beside it is what gets reselected after sorting.
        /// </summary>
        private static bool sortPending;
        private static Assets.Code.Item.ItemDefinition sortItemDefinition;
        /// <summary>
        /// Tracks focus reported through OnItemFocusChanged and OnItemFocusLost; while it is true,
        /// a sort action is not armed.
        /// </summary>
        private static bool itemFocused;

        public static void Subscribe()
        {
            if (subscribed)
            {
                return;
            }

            // Without the input system no listener can be added, so subscribed stays false and a
            // later call tries again.
            if (!SingletonMonoBehaviour<InputSystemBhv>.HasInstance(quietMissing: false))
            {
                Diagnostics.ModLog.LogWarning2(App.Text.StringTable.@or());
                return;
            }

            // The cached delegates are created on first use and reused, so RemoveListener receives
            // the same instances that AddListener registered.
            InputSystemBhv.AddListener(App.Text.StringTable.nP(), InputDelegateCache.pressHandler ?? (InputDelegateCache.pressHandler = OnMoveInput));
            InputSystemBhv.AddListener(App.Text.StringTable.nR(), InputDelegateCache.releaseHandler ?? (InputDelegateCache.releaseHandler = OnSortInput));
            subscribed = true;
            Diagnostics.ModLog.LogNotice(App.Text.StringTable.oS());
        }

        public static void Unsubscribe()
        {
            if (!subscribed)
            {
                return;
            }

            // If the input system is gone the listeners are not removed, but local state is still
            // cleared and the controller is marked unsubscribed.
            if (SingletonMonoBehaviour<InputSystemBhv>.HasInstance(quietMissing: false))
            {
                InputSystemBhv.RemoveListener(App.Text.StringTable.nP(), InputDelegateCache.pressHandler ?? (InputDelegateCache.pressHandler = OnMoveInput));
                InputSystemBhv.RemoveListener(App.Text.StringTable.nR(), InputDelegateCache.releaseHandler ?? (InputDelegateCache.releaseHandler = OnSortInput));
            }

            ResetState();
            subscribed = false;
            Diagnostics.ModLog.LogNotice(App.Text.StringTable.os());
        }

        public static void OnInventoryScreenChanged(InventoryUiBhv inventoryUi)
        {
            if (inventoryUi == null)
            {
                Diagnostics.ModLog.LogWarning2(App.Text.StringTable.oT());
                ScreenReaderService.Say(Loc.Get(App.Text.StringTable.ot()));
                return;
            }

            // Subscribe does nothing when already subscribed; the reset drops any press or sort
            // begun on the previous screen.
            Subscribe();
            ResetState();
        }

        public static void OnItemFocusChanged(PlayerInventoryItemBhv item)
        {
            if (item == null)
            {
                Diagnostics.ModLog.LogWarning2(App.Text.StringTable.oU());
                ScreenReaderService.Say(Loc.Get(App.Text.StringTable.ou()));
                return;
            }

            itemFocused = true;
            // A focus change while a sort is pending cancels that sort, so the release that
            // follows does nothing.
            if (!sortPending)
            {
                return;
            }

            sortPending = false;
            sortItemDefinition = null;
            Diagnostics.ModLog.LogNotice(App.Text.StringTable.oV());
        }

        public static void OnItemFocusLost(PlayerInventoryItemBhv item)
        {
            if (item == null)
            {
                Diagnostics.ModLog.LogWarning2(App.Text.StringTable.ov());
                ScreenReaderService.Say(Loc.Get(App.Text.StringTable.ou()));
                return;
            }

            itemFocused = false;
        }

        private static void OnMoveInput(string actionName, InputActionDelegateValues values)
        {
            // Events from any other device abandon the tracked press, so a press that mixes
            // devices never completes a move.
            if (!IsSupportedDevice(values))
            {
                ResetPress();
                return;
            }

            // Started captures the selected item. It is null outside the driving inventory, and
            // then the rest of the press is ignored.
            if (values.m_started)
            {
                pressedItem = GetSelectedItem(GetActiveDrivingInventory());
                pressWasHeld = false;
                return;
            }

            if (pressedItem == null)
            {
                return;
            }

            if (values.m_performed)
            {
                pressWasHeld = true;
                return;
            }

            if (!values.m_canceled)
            {
                return;
            }

            // The press state is copied and cleared before acting, so the move runs at most once
            // per press. For example, started then canceled moves one item, while started,
            // performed, canceled moves nothing.
            PlayerInventoryItemBhv item = pressedItem;
            bool wasHeld = pressWasHeld;
            ResetPress();
            if (!wasHeld)
            {
                MoveOneToSlot(item);
            }
        }

        private static void OnSortInput(string actionName, InputActionDelegateValues values)
        {
            if (!IsSupportedDevice(values))
            {
                ResetSort();
                return;
            }

            // A sort is armed only on performed, with no item focused and a selected item present;
            // any failed condition clears an earlier pending sort.
            if (values.m_performed)
            {
                if (itemFocused)
                {
                    ResetSort();
                    return;
                }

                PlayerInventoryItemBhv item = GetSelectedItem(GetActiveDrivingInventory());
                if (item == null)
                {
                    ResetSort();
                    return;
                }

                sortPending = true;
                sortItemDefinition = item.Item.GetItemDefinition();
                return;
            }

            // The release sorts only when a sort is armed; a cancel with no preceding performed
            // sort event is ignored.
            if (!values.m_canceled || !sortPending)
            {
                return;
            }

            // The definition is copied before ResetSort clears the field.
            Assets.Code.Item.ItemDefinition definition = sortItemDefinition;
            ResetSort();
            SortAndReselect(definition);
        }

        private static void MoveOneToSlot(PlayerInventoryItemBhv item)
        {
            InventoryUiBhv inventoryUi = GetActiveDrivingInventory();
            // The item must still be the current selection in the active driving inventory, so a
            // tap whose selection moved away during the press does nothing.
            if (item == null || GetSelectedItem(inventoryUi) != item)
            {
                return;
            }

            Assets.Code.Item.IReadOnlyItemInstance stack = item.Item;
            // Single items and invalid stacks are not split.
            if (!ItemUtils.IsValid(stack) || stack.GetQty() <= 1)
            {
                Diagnostics.ModLog.LogNotice(App.Text.StringTable.oW());
                return;
            }

            PlayerInventoryItemContainerBhv container = item.ItemContainer as PlayerInventoryItemContainerBhv;
            Assets.Code.Item.ItemInventory inventory = container == null ? null : container.Inventory;
            if (container == null || inventory == null)
            {
                Diagnostics.ModLog.LogError2(App.Text.StringTable.ow());
                ScreenReaderService.Say(Loc.Get(App.Text.StringTable.ot()));
                return;
            }

            if (!TryGetDiscardTimer(item, out float heldSeconds))
            {
                return;
            }

            // The press counts only if the item's reflected timer is at most a quarter of the
            // container's target time. For example, a target of 2 seconds allows up to 0.5, so a
            // timer of 0.6 aborts with a log entry and no speech.
            float maxSeconds = container.DiscardTargetSeconds / 4f;
            if (heldSeconds > maxSeconds)
            {
                Diagnostics.ModLog.LogNotice(string.Format(App.Text.StringTable.oX(), heldSeconds, maxSeconds));
                return;
            }

            if (!TryGetTargetSlot(item, out int targetSlot))
            {
                return;
            }

            // The item's stored target slot is kept only if it already holds a valid, non-maxed
            // item of the same definition; otherwise it is replaced below.
            Assets.Code.Item.IReadOnlyItemInstance targetItem = inventory.GetItemOrDefault(targetSlot, null);
            if (!ItemUtils.IsValid(targetItem) || !targetItem.Is(stack.GetItemDefinition()) || targetItem.IsMaxed(inventory.GetIsRunStatModified()))
            {
                targetSlot = -1;
            }

            if (targetSlot < 0)
            {
                // A negative result means the inventory has no free slot, and the user is told so.
                targetSlot = inventory.FindFirstEmptySlot();
                if (targetSlot < 0)
                {
                    Diagnostics.ModLog.LogNotice(App.Text.StringTable.ox());
                    ScreenReaderService.Say(Loc.Get(App.Text.StringTable.oY()));
                    return;
                }

                // The chosen empty slot is written back into the item's private field so the
                // widget holds the same target as the move.
                if (!TrySetTargetSlot(item, targetSlot))
                {
                    return;
                }
            }

            // The unit is taken from the source slot first and added to the target only
            // afterwards; if taking fails, nothing is added.
            Assets.Code.Item.ItemInstance movedItem = inventory.TakeItemQty(item.ItemIndex, 1);
            if (movedItem == null)
            {
                Diagnostics.ModLog.LogError2(App.Text.StringTable.oy());
                ScreenReaderService.Say(Loc.Get(App.Text.StringTable.ot()));
                return;
            }

            inventory.AddItemToSlot(movedItem, targetSlot);
            InventoryNavigator.TrySelectItem(inventoryUi, App.Text.StringTable.oZ(), null);
            Diagnostics.ModLog.LogLabeled(App.Text.StringTable.nP(), string.Format(App.Text.StringTable.oz(), item.ItemIndex, targetSlot));
            ScreenReaderService.Say(Loc.Get(App.Text.StringTable.PA()));
        }

        /// <summary>
        /// Sorts the active driving inventory and reselects by item definition. The confirmation
        /// text is fetched before the sort button is pressed, so a missing string stops the sort
        /// instead of letting it run without speech.
        /// </summary>
        private static void SortAndReselect(Assets.Code.Item.ItemDefinition definition)
        {
            InventoryUiBhv inventoryUi = GetActiveDrivingInventory();
            if (inventoryUi == null || inventoryUi.ItemContainerBhv == null || definition == null)
            {
                Diagnostics.ModLog.LogError2(App.Text.StringTable.Pa());
                ScreenReaderService.Say(Loc.Get(App.Text.StringTable.ou()));
                return;
            }

            if (EventSystem.current == null)
            {
                Diagnostics.ModLog.LogError2(App.Text.StringTable.PB());
                ScreenReaderService.Say(Loc.Get(App.Text.StringTable.ou()));
                return;
            }

            if (!TryGetSortedMessage(out string message))
            {
                return;
            }

            inventoryUi.ItemContainerBhv.OnSortButtonPressed();
            Diagnostics.ModLog.LogLabeled(App.Text.StringTable.nR(), App.Text.StringTable.Pb());
            ScreenReaderService.Say(message);
            InventoryNavigator.TrySelectItem(inventoryUi, App.Text.StringTable.PC(), definition);
        }

        /// <summary>
        /// Looks up the sort confirmation text. A result that is blank or equal to the key itself
        /// counts as missing, and each failure both logs and speaks a generic message.
        /// </summary>
        private static bool TryGetSortedMessage(out string message)
        {
            message = string.Empty;
            if (!Singleton<Assets.Code.Locale.Localization>.TryGetInstance(out Assets.Code.Locale.Localization localization))
            {
                Diagnostics.ModLog.LogError2(App.Text.StringTable.Pc());
                ScreenReaderService.Say(Loc.Get(App.Text.StringTable.ou()));
                return false;
            }

            message = Dd2Accessibility.Text.TextSanitizer.ForLog(localization.TryGetString(App.Text.StringTable.PD(), false));
            if (!string.IsNullOrWhiteSpace(message) && message != App.Text.StringTable.PD())
            {
                return true;
            }

            Diagnostics.ModLog.LogError2(App.Text.StringTable.Pd());
            ScreenReaderService.Say(Loc.Get(App.Text.StringTable.ou()));
            return false;
        }

        private static bool TryGetDiscardTimer(PlayerInventoryItemBhv item, out float seconds)
        {
            seconds = 0f;
            if (discardTimerField == null)
            {
                Diagnostics.ModLog.LogError2(App.Text.StringTable.PE());
                ScreenReaderService.Say(Loc.Get(App.Text.StringTable.ot()));
                return false;
            }

            try
            {
                // Unboxing needs the field to hold exactly a float; any other type or a reflection
                // error lands in the catch and is spoken as an error.
                seconds = (float)discardTimerField.GetValue(item);
                return true;
            }
            catch (Exception e)
            {
                Diagnostics.ModLog.LogError2(string.Format(App.Text.StringTable.Pe(), e));
                ScreenReaderService.Say(Loc.Get(App.Text.StringTable.ot()));
                return false;
            }
        }

        private static bool TryGetTargetSlot(PlayerInventoryItemBhv item, out int slot)
        {
            slot = -1;
            if (targetSlotField == null)
            {
                Diagnostics.ModLog.LogError2(App.Text.StringTable.PF());
                ScreenReaderService.Say(Loc.Get(App.Text.StringTable.ot()));
                return false;
            }

            try
            {
                slot = (int)targetSlotField.GetValue(item);
                return true;
            }
            catch (Exception e)
            {
                Diagnostics.ModLog.LogError2(string.Format(App.Text.StringTable.Pf(), e));
                ScreenReaderService.Say(Loc.Get(App.Text.StringTable.ot()));
                return false;
            }
        }

        /// <summary>
        /// Has no null check of its own because its only caller reaches it after TryGetTargetSlot
        /// returned true, which shows the field exists.
        /// </summary>
        private static bool TrySetTargetSlot(PlayerInventoryItemBhv item, int slot)
        {
            try
            {
                targetSlotField.SetValue(item, slot);
                return true;
            }
            catch (Exception e)
            {
                Diagnostics.ModLog.LogError2(string.Format(App.Text.StringTable.PG(), e));
                ScreenReaderService.Say(Loc.Get(App.Text.StringTable.ot()));
                return false;
            }
        }

        private static InventoryUiBhv GetActiveDrivingInventory()
        {
            // Returns the inventory only in driving mode and only when it is the visible top
            // screen; in every other case it returns null, which callers treat as nothing
            // selected.
            if (GameModeMgr.CurrentMode != GameModeType.DRIVING
                || !SingletonMonoBehaviour<CommonUiBhv>.HasInstance(quietMissing: false))
            {
                return null;
            }

            UiScreenBhv screen = SingletonMonoBehaviour<CommonUiBhv>.Instance.GetActiveInventoryInstance(quietMissing: false);
            InventoryUiBhv inventoryUi = screen == null ? null : screen.GetWidget<InventoryUiBhv>();
            if (inventoryUi == null || inventoryUi.ItemContainerBhv == null)
            {
                return null;
            }

            // Without a screen stack the top-screen check is skipped and the inventory is accepted
            // as is.
            if (!SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(quietMissing: false))
            {
                return inventoryUi;
            }

            ScreenStackBhv.ScreenOrderItem topScreen = SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostScreenInstance();
            // The inventory counts as on top when it is the top screen's object itself or one of
            // its descendants.
            return topScreen != null
                && topScreen.m_screenObj != null
                && (topScreen.m_screenObj == inventoryUi.gameObject || inventoryUi.transform.IsChildOf(topScreen.m_screenObj.transform))
                    ? inventoryUi
                    : null;
        }

        private static PlayerInventoryItemBhv GetSelectedItem(InventoryUiBhv inventoryUi)
        {
            if (inventoryUi == null || EventSystem.current == null)
            {
                return null;
            }

            GameObject selectedObject = EventSystem.current.currentSelectedGameObject;
            // Searches the selected object and its parents, inactive ones included, so selecting a
            // child element of an item still finds the item widget.
            PlayerInventoryItemBhv item = selectedObject == null ? null : selectedObject.GetComponentInParent<PlayerInventoryItemBhv>(true);
            // The item must belong to this inventory's container, have a non-negative index,
            // report itself selected and hold a valid item; otherwise the result is null.
            return item != null
                && item.ItemContainer == inventoryUi.ItemContainerBhv
                && item.ItemIndex >= 0
                && item.Selected
                && ItemUtils.IsValid(item.Item)
                    ? item
                    : null;
        }

        private static bool IsSupportedDevice(InputActionDelegateValues values)
        {
            // Case-insensitive ordinal match against one device name from the string table; every
            // other device is rejected.
            return string.Equals(values.m_deviceName, App.Text.StringTable.CachedText350(), System.StringComparison.OrdinalIgnoreCase);
        }

        private static void ResetState()
        {
            ResetPress();
            ResetSort();
            itemFocused = false;
        }

        private static void ResetPress()
        {
            pressedItem = null;
            pressWasHeld = false;
        }

        private static void ResetSort()
        {
            sortPending = false;
            sortItemDefinition = null;
        }

        /// <summary>
        /// Holds the handler delegates created on first use and reused by Unsubscribe.
        /// </summary>
        private static class InputDelegateCache
        {
            public static InputActionDelegate pressHandler;
            public static InputActionDelegate releaseHandler;
        }
    }
}
