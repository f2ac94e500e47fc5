/*
 * Builds speech for the inn's inventory UI: rest slots, filter tabs and inventory items.
 * DescribeTarget is the entry point. Outside INN mode it returns empty; otherwise it searches
 * upward from the target for a rest slot, then a filter, then an item, and uses the first kind
 * found. An empty rest slot speaks the replacement-screen title, and an occupied slot speaks its
 * actor with any staged item from the enclosing RestWidgetBhv. The shared item and actor name
 * helpers pass their results through TextSanitizer.ForLog.
 */
using Assets.Code.Actor;
using Assets.Code.Game;
using Assets.Code.Item;
using Assets.Code.Locale;
using Assets.Code.UI;
using Assets.Code.UI.Items;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Text;
using UnityEngine;
using UnityEngine.UI;

namespace KingdomAccessibility
{
    internal static class SlotSpeech
    {
        /// <summary>
        /// Game localization key whose text is spoken for an empty, selectable rest slot. It is
        /// also compared against the lookup result to detect a missing entry.
        /// </summary>
        private const string ReplacementTitleKey = "inn_replacement_screen_title";

        public static bool IsInsideRestSlot(GameObject target)
        {
            return target != null && target.GetComponentInParent<RestItemSlotBhv>(true) != null;
        }

        /// <summary>
        /// Only empty slots qualify: a slot with a target actor returns false even when its
        /// Selectable is interactable. Otherwise the slot needs a Selectable on the same object
        /// that is enabled, active in the hierarchy and interactable.
        /// </summary>
        internal static bool IsSlotSelectable(RestItemSlotBhv slot)
        {
            if (slot == null || slot.GetTargetActor() != null)
            {
                return false;
            }

            Selectable selectable = slot.GetComponent<Selectable>();
            return selectable != null && selectable.enabled && selectable.gameObject.activeInHierarchy && selectable.IsInteractable();
        }

        /// <summary>
        /// Order matters here: a target nested inside both a rest slot and an inventory item is
        /// described as the slot. When none of the three is found, DescribeInventoryItem receives
        /// null and returns empty.
        /// </summary>
        public static string DescribeTarget(GameObject target)
        {
            if (target == null)
            {
                return string.Empty;
            }

            GameModeType mode = GameModeMgr.CurrentMode;
            if (mode != GameModeType.INN)
            {
                return string.Empty;
            }

            RestItemSlotBhv slot = target.GetComponentInParent<RestItemSlotBhv>(true);
            if (slot != null)
            {
                return DescribeRestSlot(slot);
            }

            InventoryFilterBhv filter = target.GetComponentInParent<InventoryFilterBhv>(true);
            if (filter != null)
            {
                return DescribeInventoryFilter(filter);
            }

            PlayerInventoryItemBhv item = target.GetComponentInParent<PlayerInventoryItemBhv>(true);
            return DescribeInventoryItem(item);
        }

        /// <summary>
        /// Speaks the sanitized raw key when the key is blank, when no Localization instance
        /// exists, or when the lookup is blank or returns the key unchanged.
        /// </summary>
        internal static string DescribeInventoryFilter(InventoryFilterBhv filter)
        {
            if (filter == null)
            {
                return string.Empty;
            }

            string key = filter.GetTitleLocKey();
            if (string.IsNullOrWhiteSpace(key) || !Singleton<Localization>.TryGetInstance(out Localization localization))
            {
                return TextSanitizer.ForLog(key);
            }

            string localized = localization.TryGetString(key, false);
            return string.IsNullOrWhiteSpace(localized) || localized == key
                ? TextSanitizer.ForLog(key)
                : TextSanitizer.ForLog(localized);
        }

        /// <summary>
        /// Returns empty for an invalid item or a blank name. A non-blank description selects the
        /// WithBonus template. For example, a named item with quantity 3 and no description uses
        /// "inn.inventory.itemStackMain" with the name and 3.
        /// </summary>
        internal static string DescribeInventoryItem(PlayerInventoryItemBhv itemBhv)
        {
            if (itemBhv == null)
            {
                return string.Empty;
            }

            IReadOnlyItemInstance item = itemBhv.Item;
            if (!ItemUtils.IsValid(item))
            {
                return string.Empty;
            }

            string name = GetItemName(item);
            if (string.IsNullOrWhiteSpace(name))
            {
                return string.Empty;
            }

            string description = GetItemDescription(item);
            return string.IsNullOrWhiteSpace(description)
                ? Loc.Get("inn.inventory.itemStackMain", name, item.GetQty())
                : Loc.Get("inn.inventory.itemStackMainWithBonus", name, item.GetQty(), description);
        }

        /// <summary>
        /// Expects a non-null slot, since GetTargetActor is called first. An empty slot is spoken
        /// only when it is selectable. An occupied slot falls back to the actor name alone when
        /// there is no widget, no staged item, an invalid item or a blank item name. Otherwise
        /// targeted takes precedence over blocked, which takes precedence over plain. For example,
        /// a targeted slot that is also blocked gets the Targeted template.
        /// </summary>
        internal static string DescribeRestSlot(RestItemSlotBhv slot)
        {
            ActorInstance actor = slot.GetTargetActor();
            if (actor == null)
            {
                if (!IsSlotSelectable(slot))
                {
                    return string.Empty;
                }

                return DescribeEmptySlot();
            }

            string actorName = GetActorName(actor);
            if (string.IsNullOrWhiteSpace(actorName))
            {
                return string.Empty;
            }

            RestWidgetBhv widget = ((Component)slot).GetComponentInParent<RestWidgetBhv>(true);
            InventoryItemBhv stagingItem = widget == null ? null : widget.TryGetStagingItem();
            IReadOnlyItemInstance stagedItem = stagingItem == null ? null : stagingItem.Item;
            if (!ItemUtils.IsValid(stagedItem))
            {
                return actorName;
            }

            string itemName = GetItemName(stagedItem);
            if (string.IsNullOrWhiteSpace(itemName))
            {
                return actorName;
            }

            if (widget != null && widget.IsTargetted(slot))
            {
                return Loc.Get("inn.inventory.slotStagedItemTargeted", actorName, itemName);
            }

            if (slot.IsBlockedOrInactive())
            {
                return Loc.Get("inn.inventory.slotStagedItemBlocked", actorName, itemName);
            }

            return Loc.Get("inn.inventory.slotStagedItem", actorName, itemName);
        }

        /// <summary>
        /// Falls back to the mod's own "inn.inventory.emptySlot" string, with a warning, when there
        /// is no Localization instance or when the title is blank or equals its key.
        /// </summary>
        private static string DescribeEmptySlot()
        {
            if (!Singleton<Localization>.TryGetInstance(out Localization localization))
            {
                global::Diagnostics.ModLog.LogWarning2("inn_replacement_screen_title");
                return Loc.Get("inn.inventory.emptySlot");
            }

            string title = localization.TryGetString(ReplacementTitleKey, false);
            if (string.IsNullOrWhiteSpace(title) || title == ReplacementTitleKey)
            {
                global::Diagnostics.ModLog.LogWarning2("inn_replacement_screen_title");
                return Loc.Get("inn.inventory.emptySlot");
            }

            return TextSanitizer.ForLog(title);
        }

        /// <summary>
        /// When the instance name is blank, it uses the definition's title from
        /// ItemDescription.GetTitle with 0. The result is sanitized in both cases.
        /// </summary>
        internal static string GetItemName(IReadOnlyItemInstance item)
        {
            if (!ItemUtils.IsValid(item))
            {
                return string.Empty;
            }

            string name = item.GetName();
            if (string.IsNullOrWhiteSpace(name))
            {
                name = ItemDescription.GetTitle(item.GetItemDefinition(), 0);
            }

            return TextSanitizer.ForLog(name);
        }

        /// <summary>
        /// Builds a descriptive, unhalved, non-comparing, tag-filtered description. ItemSkillSpeech
        /// then turns it, together with the item definition, into the spoken form.
        /// </summary>
        internal static string GetItemDescription(IReadOnlyItemInstance item)
        {
            if (!ItemUtils.IsValid(item))
            {
                return string.Empty;
            }

            string description = ItemDescription.GetDescription(item, descriptive: true, halved: false, comparingMode: false, filterTags: true);
            return ItemSkillSpeech.GetItemSpeech(item.GetItemDefinition(), description);
        }

        /// <summary>
        /// Prefers the class name and uses the actor's own name only when the class name is blank.
        /// </summary>
        internal static string GetActorName(ActorInstance actor)
        {
            if (actor == null)
            {
                return string.Empty;
            }

            string className = ActorDescription.GetClassName(actor);
            return !string.IsNullOrWhiteSpace(className)
                ? TextSanitizer.ForLog(className)
                : TextSanitizer.ForLog(actor.ActorName);
        }
    }
}
