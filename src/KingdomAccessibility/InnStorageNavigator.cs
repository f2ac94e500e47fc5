/*
 * Gives screen-reader support to the Inn storage screen. When a storage widget opens, it speaks
 * how many slots are filled. For non-gamepad input, it also builds a circular keyboard ring over
 * the storage items and the player's inventory items, then puts focus on one of them. The opened
 * widget is kept in shared static state that later calls check, so BuildTransfer,
 * ReportTransferBlock and DecorateItemLabel do nothing special for a different or inactive widget;
 * OnStorageClosed clears that state. Before a transfer, BuildTransfer takes a snapshot of both
 * inventories in an ItemTransfer, and ReportTransferBlock later compares it with live quantities
 * to confirm the move and refocus the item, or to speak why the move was blocked. Failed lookups
 * are logged each time but spoken only once between an open and a close.
 */
using System.Collections.Generic;
using App.Text;
using Assets.Code.Game;
using Assets.Code.Inn;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Diagnostics;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Dd2Accessibility.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GameLocalization = Assets.Code.Locale.Localization;

namespace KingdomAccessibility
{
    internal static class InnStorageNavigator
    {
        /// <summary>
        /// The storage widget whose opening was last reported. It is the guard for later calls:
        /// transfers, reports and labels tied to any other widget, or to this one once it is
        /// inactive, are ignored or left unchanged.
        /// </summary>
        private static InnStorageBhv announcedInstance;
        /// <summary>
        /// Set once the access-unavailable message has been spoken, so repeated lookup failures
        /// speak it only once. OnStorageOpened and OnStorageClosed reset it.
        /// </summary>
        private static bool unresolvedLookupAnnounced;

        public static void OnStorageOpened(InnStorageBhv instance)
        {
            // The shared state is reset before any check, so a failure during this opening can be
            // spoken even if an earlier one was already announced.
            announcedInstance = instance;
            unresolvedLookupAnnounced = false;

            // An inactive widget is treated the same as a missing one and reported as information
            // not available.
            if (instance == null || !instance.gameObject.activeInHierarchy)
            {
                RecordUnresolvedLookup(StringTable.InformationNotAvailable());
                return;
            }

            ItemInventory storageInventory = instance.StorageInventory;
            if (storageInventory == null)
            {
                RecordUnresolvedLookup(StringTable.InnStorageInventoryUnavailable());
                return;
            }

            // Zero filled slots chooses the empty message. Otherwise the count is passed into the
            // opened message; for example, 3 filled slots formats the InnStorageOpened text with
            // 3.
            int filledSlotCount = storageInventory.GetNumberOfFilledSlots();
            string announcement = filledSlotCount == 0 ?
                Loc.Get(StringTable.InnStorageEmpty()) :
                Loc.Get(StringTable.InnStorageOpened(), filledSlotCount);

            ModLog.LogNotice(string.Format(StringTable.InnStorageOpenedDebug(), (object)filledSlotCount));
            ScreenReaderService.Say(announcement);

            // For keyboard input, the current inventory slot is cleared and the circular
            // navigation ring is built first.
            if (IsKeyboardInputDevice())
            {
                InventoryNavigator.ClearCurrentSlot();
                EnterStorageUi(instance);
            }

            // This runs for every input device but checks for keyboard again inside. On keyboard
            // it then selects the first storage item or, when storage is empty, the player's first
            // item.
            EnterStorageUi(instance, filledSlotCount);
        }

        public static void OnStorageClosed(InnStorageBhv instance)
        {
            // A close from a widget other than the announced one leaves the state alone, so an
            // unrelated close cannot drop the open storage.
            if (announcedInstance != instance)
            {
                return;
            }

            announcedInstance = null;
            unresolvedLookupAnnounced = false;
            // Focus is forced back to the player inventory once the storage is gone.
            InventoryNavigator.FocusInventoryForced();
            ModLog.LogNotice(StringTable.InnStorageClosed());
        }

        public static ItemTransfer BuildTransfer(
            PlayerInventoryItemBhv item)
        {
            // Returns null, and so gives no transfer to report, when the announced storage is
            // closed or inactive or the item or its container is missing. The checks that follow
            // also return null.
            if (announcedInstance == null ||
                !announcedInstance.gameObject.activeInHierarchy ||
                item == null ||
                item.ItemContainer == null)
            {
                return null;
            }

            ItemInventory storageInventory = announcedInstance.StorageInventory;
            if (storageInventory == null)
            {
                return null;
            }

            IReadOnlyItemInstance itemInstance = item.Item;
            if (!ItemUtils.IsValid(itemInstance))
            {
                return null;
            }

            // No transfer is built while a character sheet or stage coach sheet is active, or when
            // the common UI has no instance.
            if (!CommonUiBhv.HasInstance(false) ||
                CommonUiBhv.Instance.IsCharacterSheetActive ||
                CommonUiBhv.Instance.IsStageCoachSheetActive)
            {
                return null;
            }

            // The Inn's current storage must be the very inventory this widget shows; otherwise no
            // transfer is built.
            if (!InnBhv.HasInstance() ||
                InnBhv.Instance.GetInnInstance() == null ||
                InnBhv.Instance.GetInnInstance().StorageInventory != storageInventory)
            {
                return null;
            }

            // Unlike the silent checks above, a missing player inventory is recorded as an
            // unresolved lookup, which may be spoken.
            if (!GameTypeMgr.HasInstance() ||
                GameTypeMgr.Instance.PlayerInventory == null)
            {
                RecordUnresolvedLookup(StringTable.InnStoragePlayerInventoryUnavailable());
                return null;
            }

            ItemInventory playerInventory = GameTypeMgr.Instance.PlayerInventory;
            ItemInventory sourceInventory = item.ItemContainer.Inventory;
            TransferDirection direction;
            ItemInventory destinationInventory;
            // The direction comes from where the item sits. An item in storage is a Withdraw into
            // the player inventory, and an item in the player inventory is a Deposit into storage.
            // An item in any other inventory gives null.
            if (sourceInventory == storageInventory)
            {
                direction = TransferDirection.Withdraw;
                destinationInventory = playerInventory;
            }
            else if (sourceInventory == playerInventory)
            {
                direction = TransferDirection.Deposit;
                destinationInventory = storageInventory;
            }
            else
            {
                return null;
            }

            ItemDefinition itemDefinition = itemInstance.GetItemDefinition();
            if (itemDefinition == null)
            {
                RecordUnresolvedLookup(StringTable.InnStorageItemDefinitionUnavailable());
                return null;
            }

            // Withdrawals are always allowed by item rules, while deposits need m_canDiscard.
            // CanAdd is consulted only when the rules allow, so a deposit of a non-discardable
            // item gets hasCapacity false without asking the destination.
            bool itemRulesAllowTransfer = direction ==
                                          TransferDirection.Withdraw ||
                                          itemDefinition.m_canDiscard;
            bool hasCapacity = itemRulesAllowTransfer &&
                               destinationInventory.CanAdd(
                                   itemDefinition,
                                   itemInstance.GetQty());

            // The quantities of this definition in both inventories are captured now, so that
            // ReportTransferBlock can later tell whether the move really happened.
            int initialSourceQuantity = sourceInventory.GetItemQty(
                itemDefinition);
            int initialDestinationQuantity = destinationInventory.GetItemQty(
                itemDefinition);
            // Only a deposit can be blocked by an item rule.
            bool blockedByItemRule = direction ==
                                     TransferDirection.Deposit &&
                                     !itemRulesAllowTransfer;

            ModLog.LogNotice(
                string.Format(StringTable.InnStorageTransferAttempt(), (object)direction) +
                string.Format(
                    StringTable.InnStorageTransferItemState(),
                    (object)itemDefinition.m_id,
                    (object)itemInstance.GetQty(),
                    (object)itemRulesAllowTransfer) +
                string.Format(StringTable.InnStorageTransferCapacityState(), (object)hasCapacity) +
                string.Format(
                    StringTable.InnStorageTransferQuantityBefore(),
                    (object)initialSourceQuantity,
                    (object)initialDestinationQuantity));

            // The capacity block means the rules allow the move but there is no room, so it and
            // the item-rule block are never both true. A non-discardable deposit gives capacity
            // false and rule true; a withdraw the destination cannot hold gives capacity true and
            // rule false.
            return new ItemTransfer(
                announcedInstance,
                sourceInventory,
                destinationInventory,
                itemDefinition,
                initialSourceQuantity,
                initialDestinationQuantity,
                direction,
                itemRulesAllowTransfer && !hasCapacity,
                blockedByItemRule);
        }

        public static void ReportTransferBlock(ItemTransfer context)
        {
            // The report is dropped if the storage closed, went inactive or changed since the
            // snapshot was taken.
            if (context == null ||
                announcedInstance == null ||
                announcedInstance != context.Widget ||
                !announcedInstance.gameObject.activeInHierarchy)
            {
                return;
            }

            int sourceQuantity = context.SourceInventory.GetItemQty(
                context.ItemDefinition);
            int destinationQuantity = context.DestinationInventory
                .GetItemQty(context.ItemDefinition);
            // A transfer counts as confirmed only when the source went down and the destination
            // went up. For example, source 5 to 3 and destination 0 to 2 is confirmed. A change on
            // one side only falls through to the block checks.
            if (sourceQuantity < context.InitialSourceQuantity &&
                destinationQuantity > context.InitialDestinationQuantity)
            {
                ModLog.LogNotice(
                    string.Format(
                        StringTable.InnStorageTransferConfirmed(),
                        (object)context.Direction) +
                    StringTable.InnStorageTransferQuantitySeparator() +
                    context.ItemDefinition.m_id +
                    StringTable.CachedText184() +
                    string.Format(
                        StringTable.InnStorageTransferSourceQuantity(),
                        (object)context.InitialSourceQuantity,
                        (object)sourceQuantity) +
                    string.Format(
                        StringTable.InnStorageTransferDestinationQuantity(),
                        (object)context.InitialDestinationQuantity) +
                    string.Format(
                        StringTable.InnStorageTransferDestinationQuantityAfter(),
                        (object)destinationQuantity));
                RestoreHeldItemAfterConfirmedTransfer(context);
                return;
            }

            // The item-rule block is checked before capacity. With both flags false and no
            // confirmed change, nothing is spoken or logged.
            if (context.BlockedByItemRule)
            {
                ModLog.LogNotice(
                    string.Format(
                        StringTable.InnStorageTransferItemBlockedDebug(),
                        (object)context.Direction) +
                    StringTable.InnStorageTransferQuantitySeparator() +
                    context.ItemDefinition.m_id);
                Announce(StringTable.InnStorageTransferItemBlocked());
                return;
            }

            if (!context.BlockedByCapacity)
            {
                return;
            }

            ModLog.LogNotice(
                string.Format(
                    StringTable.InnStorageTransferCapacityUnavailable(),
                    (object)context.Direction) +
                StringTable.InnStorageTransferQuantitySeparator() +
                context.ItemDefinition.m_id);
            // When storage is full on a deposit, the no-argument overload speaks the HUD prompt
            // and the inventory-full text together. When the player inventory is full on a
            // withdraw, only the inventory-full cue is spoken.
            if (context.Direction == TransferDirection.Deposit)
            {
                AnnounceKingdomMapCellValueAndChoices();
            }
            else
            {
                Announce(StringTable.InnStorageInventoryFull());
            }
        }

        public static string DecorateItemLabel(
            PlayerInventoryItemBhv item,
            string itemSpeech)
        {
            // Only items sitting in the announced storage inventory are decorated. Anything else,
            // or blank speech, is returned unchanged.
            if (announcedInstance == null ||
                !announcedInstance.gameObject.activeInHierarchy ||
                item == null ||
                item.ItemContainer == null ||
                item.ItemContainer.Inventory != announcedInstance.StorageInventory ||
                string.IsNullOrWhiteSpace(itemSpeech))
            {
                return itemSpeech;
            }

            // The HUD prompt text goes before the item's own speech. If the prompt cannot be
            // resolved, the failure is recorded and the plain speech is returned.
            string hudLabel = ResolveActiveUiText(StringTable.InventoryHudPrompt());
            if (string.IsNullOrWhiteSpace(hudLabel))
            {
                RecordUnresolvedLookup(StringTable.InnStorageInventoryHudPromptUnavailable());
                return itemSpeech;
            }

            // The separator is the localized Text734 string when the game's localization is
            // available, or else the CachedText184 constant. The no-argument announcement makes
            // the same choice.
            string separator = Singleton<GameLocalization>
                .TryGetInstance(out GameLocalization localization) ?
                localization.GetString(StringTable.Text734(), true) :
                StringTable.CachedText184();
            return KingdomMapCellSpeechContent.Build(
                new[] { hudLabel, itemSpeech },
                separator);
        }

        private static void EnterStorageUi(
            InnStorageBhv instance,
            int filledSlotCount)
        {
            // Keyboard only, so gamepad focus is left to the game.
            if (!IsKeyboardInputDevice())
            {
                return;
            }

            // With at least one filled slot, the widget selects its own first item. With none,
            // focus goes to the player's inventory instead; if that is empty too,
            // InnStorageEmptyStatus appears only in the log line.
            if (filledSlotCount > 0)
            {
                instance.SelectFirstItem();
                ModLog.LogNotice(StringTable.InnStorageTransferPromptActive());
            }
            else
            {
                AnnounceKingdomMapCellValueAndChoices(
                    StringTable.InnStorageEmptyStatus());
            }
        }

        private static void RestoreHeldItemAfterConfirmedTransfer(
            ItemTransfer context)
        {
            // Runs only on keyboard, after a transfer has been confirmed.
            if (!IsKeyboardInputDevice() ||
                context == null)
            {
                return;
            }

            // The ring is rebuilt because the item has changed lists. Then the first slot in the
            // destination inventory holding the same definition is selected, so focus follows the
            // item.
            EnterStorageUi(announcedInstance);
            if (!SelectHeldItem(
                context.DestinationInventory,
                context.ItemDefinition))
            {
                // No active, interactable slot of that definition was found; the direction and
                // item id are recorded.
                RecordUnresolvedLookup(
                    string.Format(
                        StringTable.InnStorageTransferRestoreUnavailable(),
                        (object)context.Direction,
                        (object)context.ItemDefinition.m_id));
                return;
            }

            ModLog.LogNotice(
                string.Format(
                    StringTable.InnStorageTransferRestoreActive(),
                    (object)context.Direction,
                    (object)context.ItemDefinition.m_id));
        }

        private static void EnterStorageUi(InnStorageBhv instance)
        {
            if (instance == null ||
                !instance.gameObject.activeInHierarchy ||
                !IsKeyboardInputDevice())
            {
                return;
            }

            // Storage items come first, then player inventory items, each group ordered by
            // ItemIndex. The ring therefore runs through storage and continues through the
            // player's items before wrapping.
            var selectables = new List<Selectable>();
            CollectAvailableItems(
                instance,
                instance.StorageInventory,
                selectables);
            // The player side is added only when an inventory screen is active and the player
            // inventory exists; otherwise the ring covers storage alone.
            InventoryUiBhv playerInventoryUi = GetActivePlayerInventoryUi();
            if (playerInventoryUi != null &&
                GameTypeMgr.HasInstance() &&
                GameTypeMgr.Instance.PlayerInventory != null)
            {
                CollectAvailableItems(
                    playerInventoryUi,
                    GameTypeMgr.Instance.PlayerInventory,
                    selectables);
            }

            // An empty list leaves the existing navigation untouched.
            if (selectables.Count == 0)
            {
                ModLog.LogNotice(StringTable.InnStorageRestoreSkipped());
                return;
            }

            SelectableNavigation.SetCircularNavigation(
                selectables,
                StringTable.LocalizationMarkerOpened(),
                false);
            ModLog.LogNotice(
                string.Format(
                    StringTable.InnStorageRestoreConfigured(),
                    (object)selectables.Count));
        }

        private static void CollectAvailableItems(
            Component owner,
            ItemInventory inventory,
            List<Selectable> selectables)
        {
            if (owner == null || inventory == null || selectables == null)
            {
                return;
            }

            // Passing false to GetComponentsInChildren skips inactive children, so only slots
            // active in the hierarchy are gathered.
            PlayerInventoryItemBhv[] items = owner.GetComponentsInChildren<
                PlayerInventoryItemBhv>(false);
            var matchingItems = new List<PlayerInventoryItemBhv>();
            for (int i = 0; i < items.Length; i++)
            {
                PlayerInventoryItemBhv item = items[i];
                // A slot is kept only if it belongs to the requested inventory, holds a valid
                // item, and its Selectable is active, enabled and interactable.
                if (item == null ||
                    item.ItemContainer == null ||
                    item.ItemContainer.Inventory != inventory ||
                    !ItemUtils.IsValid(item.Item) ||
                    !IsEnabledKeyboardSelectable(item.Selectable))
                {
                    continue;
                }

                matchingItems.Add(item);
            }

            // Sorting happens within each call. Items are ordered by ItemIndex inside one
            // inventory, while the shared list keeps the groups in the order the calls were made.
            matchingItems.Sort(
                (left, right) => left.ItemIndex.CompareTo(
                    right.ItemIndex));
            for (int i = 0; i < matchingItems.Count; i++)
            {
                Selectable selectable = matchingItems[i].Selectable;
                // Selectables already added by an earlier call are skipped, so none appears twice
                // in the ring.
                if (!selectables.Contains(selectable))
                {
                    selectables.Add(selectable);
                }
            }
        }

        private static bool SelectHeldItem(
            ItemInventory inventory,
            ItemDefinition itemDefinition)
        {
            if (inventory == null ||
                itemDefinition == null ||
                EventSystem.current == null)
            {
                return false;
            }

            // Candidates come from both the storage widget and the player inventory screen,
            // filtered to the given inventory. The first match by definition in ItemIndex order
            // wins.
            List<PlayerInventoryItemBhv> items =
                GetOrderedPlayerInventoryItems(inventory);
            for (int i = 0; i < items.Count; i++)
            {
                PlayerInventoryItemBhv item = items[i];
                IReadOnlyItemInstance itemInstance = item.Item;
                if (!ItemUtils.IsValid(itemInstance) ||
                    itemInstance.GetItemDefinition() != itemDefinition)
                {
                    continue;
                }

                EventSystem.current.SetSelectedGameObject(item.gameObject);
                return true;
            }

            // Returns false when no slot of that definition is present, and the selection is left
            // as it was.
            return false;
        }

        private static List<PlayerInventoryItemBhv> GetOrderedPlayerInventoryItems(
            ItemInventory inventory)
        {
            var ordered = new List<PlayerInventoryItemBhv>();
            if (inventory == null)
            {
                return ordered;
            }

            // Both owners are searched because the target inventory may be shown under either one.
            // This List of PlayerInventoryItemBhv picks the overload that skips duplicates by
            // item, and the combined list is sorted once at the end.
            CollectAvailableItems(announcedInstance, inventory, ordered);
            CollectAvailableItems(
                GetActivePlayerInventoryUi(),
                inventory,
                ordered);
            ordered.Sort((left, right) => left.ItemIndex.CompareTo(
                right.ItemIndex));
            return ordered;
        }

        /// <summary>
        /// Uses the same filter as the Selectable overload but keeps the item behaviours themselves
        /// and does no sorting.
        /// </summary>
        private static void CollectAvailableItems(
            Component owner,
            ItemInventory inventory,
            List<PlayerInventoryItemBhv> selectableItems)
        {
            if (owner == null || inventory == null || selectableItems == null)
            {
                return;
            }

            foreach (PlayerInventoryItemBhv item
                     in owner.GetComponentsInChildren<
                         PlayerInventoryItemBhv>(false))
            {
                if (item == null ||
                    item.ItemContainer == null ||
                    item.ItemContainer.Inventory != inventory ||
                    !ItemUtils.IsValid(item.Item) ||
                    !IsEnabledKeyboardSelectable(item.Selectable) ||
                    selectableItems.Contains(item))
                {
                    continue;
                }

                selectableItems.Add(item);
            }
        }

        /// <summary>
        /// Returns null when the common UI has no instance or no inventory screen is active;
        /// callers treat null as having no player inventory view.
        /// </summary>
        private static InventoryUiBhv GetActivePlayerInventoryUi()
        {
            if (!CommonUiBhv.HasInstance(false))
            {
                return null;
            }

            UiScreenBhv activeInventory = CommonUiBhv.Instance
                .GetActiveInventoryInstance(true);
            return activeInventory == null ?
                null :
                activeInventory.GetWidget<InventoryUiBhv>();
        }

        private static bool IsEnabledKeyboardSelectable(
            Selectable selectable)
        {
            // Unity's IsInteractable also returns false when a parent CanvasGroup blocks
            // interaction.
            return selectable != null &&
                   selectable.gameObject.activeInHierarchy &&
                   selectable.enabled &&
                   selectable.IsInteractable();
        }

        /// <summary>
        /// Moves focus to the first item of the active player inventory screen. If the player
        /// inventory is missing or has no filled slots, it only logs fallbackStatus with a
        /// suppressed note. A missing common UI or inventory screen is recorded as an unresolved
        /// lookup.
        /// </summary>
        private static void AnnounceKingdomMapCellValueAndChoices(
            string fallbackStatus)
        {
            if (!GameTypeMgr.HasInstance() ||
                GameTypeMgr.Instance.PlayerInventory == null ||
                ((ItemInventory)GameTypeMgr.Instance.PlayerInventory)
                    .GetNumberOfFilledSlots() == 0)
            {
                ModLog.LogNotice(
                    StringTable.InnStorageLog() +
                    fallbackStatus +
                    StringTable.InnStoragePromptSuppressedDebug());
                return;
            }

            if (!CommonUiBhv.HasInstance(false))
            {
                RecordUnresolvedLookup(StringTable.InnStorageCommonUiUnavailable());
                return;
            }

            InventoryUiBhv inventoryUi = GetActivePlayerInventoryUi();
            if (inventoryUi == null)
            {
                RecordUnresolvedLookup(StringTable.InnStorageInventoryUiUnavailable());
                return;
            }

            inventoryUi.SelectFirstItem(true);
            ModLog.LogNotice(StringTable.InnStoragePlayerInventoryFocused() + fallbackStatus);
        }

        private static bool IsKeyboardInputDevice()
        {
            // A missing input system is recorded, which may speak the access-unavailable message,
            // and counts as not keyboard.
            if (!InputSystemBhv.HasInstance(false))
            {
                RecordUnresolvedLookup(StringTable.InnStorageInputSystemUnavailable());
                return false;
            }

            // Any active device other than Gamepad counts as keyboard.
            return InputSystemBhv.Instance.ActiveInputDevice !=
                   InputSystemBhv.InputDevice.Gamepad;
        }

        private static void Announce(string cue)
        {
            // The localized cue is spoken, or recorded as unresolved with the cue appended when no
            // translation exists.
            string announcement = ResolveActiveUiText(cue);
            if (string.IsNullOrWhiteSpace(announcement))
            {
                RecordUnresolvedLookup(StringTable.InnStorageAnnouncementUnavailable() + cue);
                return;
            }

            ScreenReaderService.Say(announcement);
        }

        private static void AnnounceKingdomMapCellValueAndChoices()
        {
            // Used when a deposit finds storage full. Both the HUD prompt and the
            // InnStorageInventoryFull text must resolve, or only the unresolved-lookup path runs.
            string value = ResolveActiveUiText(StringTable.InventoryHudPrompt());
            string choices = ResolveActiveUiText(StringTable.InnStorageInventoryFull());
            if (string.IsNullOrWhiteSpace(value) ||
                string.IsNullOrWhiteSpace(choices))
            {
                RecordUnresolvedLookup(StringTable.InnStorageTransferFeedbackUnavailable());
                return;
            }

            string separator = Singleton<GameLocalization>
                .TryGetInstance(out GameLocalization localization) ?
                localization.GetString(StringTable.Text734(), true) :
                StringTable.CachedText184();
            ScreenReaderService.Say(
                KingdomMapCellSpeechContent.Build(
                    new[] { value, choices },
                    separator));
        }

        private static string ResolveActiveUiText(string key)
        {
            // Without the game's localization, the missing key is logged and an empty string is
            // returned.
            if (!Singleton<GameLocalization>.TryGetInstance(out GameLocalization localization))
            {
                ModLog.LogError2(StringTable.InnStorageLocalizedValueMissing() + key);
                return string.Empty;
            }

            string value = TextSanitizer.ForLog(localization.GetString(key, true));
            // If GetString returns the key unchanged, the entry is taken as missing and callers
            // get an empty string. The comparison is made after TextSanitizer.ForLog.
            return value != key ? value : string.Empty;
        }

        private static void RecordUnresolvedLookup(string message)
        {
            // Every failure is logged with the storage marker, but only the first one since the
            // last open or close is spoken.
            ModLog.LogError2(StringTable.InnStorageMarker() + message);
            if (unresolvedLookupAnnounced)
            {
                return;
            }

            unresolvedLookupAnnounced = true;
            ScreenReaderService.Say(Loc.Get(StringTable.InnStorageAccessUnavailable()));
        }
    }

    /// <summary>
    /// An immutable snapshot that BuildTransfer takes before a move and ReportTransferBlock reads
    /// back. The widget reference lets the report be matched against the storage that is still
    /// open.
    /// </summary>
    internal sealed class ItemTransfer
    {
        private readonly InnStorageBhv widget;
        private readonly ItemInventory sourceInventory;
        private readonly ItemInventory destinationInventory;
        private readonly ItemDefinition itemDefinition;
        private readonly int initialSourceQuantity;
        private readonly int initialDestinationQuantity;
        private readonly TransferDirection direction;
        /// <summary>
        /// True only when item rules allow the move but the destination lacks room, so it is never
        /// true together with blockedByItemRule.
        /// </summary>
        private readonly bool blockedByCapacity;
        private readonly bool blockedByItemRule;

        internal ItemTransfer(
            InnStorageBhv widget,
            ItemInventory sourceInventory,
            ItemInventory destinationInventory,
            ItemDefinition itemDefinition,
            int initialSourceQuantity,
            int initialDestinationQuantity,
            TransferDirection direction,
            bool blockedByCapacity,
            bool blockedByItemRule)
        {
            this.widget = widget;
            this.sourceInventory = sourceInventory;
            this.destinationInventory = destinationInventory;
            this.itemDefinition = itemDefinition;
            this.initialSourceQuantity = initialSourceQuantity;
            this.initialDestinationQuantity = initialDestinationQuantity;
            this.direction = direction;
            this.blockedByCapacity = blockedByCapacity;
            this.blockedByItemRule = blockedByItemRule;
        }

        internal InnStorageBhv Widget
        {
            get { return widget; }
        }

        internal ItemInventory SourceInventory
        {
            get { return sourceInventory; }
        }

        internal ItemInventory DestinationInventory
        {
            get { return destinationInventory; }
        }

        internal ItemDefinition ItemDefinition
        {
            get { return itemDefinition; }
        }

        internal int InitialSourceQuantity
        {
            get { return initialSourceQuantity; }
        }

        internal int InitialDestinationQuantity
        {
            get { return initialDestinationQuantity; }
        }

        internal TransferDirection Direction
        {
            get { return direction; }
        }

        internal bool BlockedByCapacity
        {
            get { return blockedByCapacity; }
        }

        internal bool BlockedByItemRule
        {
            get { return blockedByItemRule; }
        }
    }
}
