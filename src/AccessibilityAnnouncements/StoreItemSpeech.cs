/*
 * Builds the spoken description of an item in a store: name, quantity, optional effects text and a
 * buy price. SellingHelper.AppendStorePrice then adds to that text. Items without a buy cost use a
 * template without a price. Otherwise GetPrice prices the item using the run's store buy
 * multiplier for its item type. TransformPriceNames then replaces a currency-id token in that text
 * with the currency item's title. When the price comes back empty, a localized placeholder is
 * spoken in its place.
 */
using Assets.Code.UI.Items;
using Assets.Code.Game;
using Assets.Code.Cost;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Utils;
using System;
using UnityEngine;
using Accessibility;
using App.Text;
using Diagnostics;
using KingdomAccessibility;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Text;

namespace AccessibilityAnnouncements
{
    internal static class StoreItemSpeech
    {
        public static bool IsStoreItem(GameObject gameObject)
        {
            return gameObject != null && gameObject.GetComponentInParent<StoreInventoryItemBhv>(true) != null;
        }

        public static string DescribeStoreItem(GameObject gameObject)
        {
            if (gameObject == null)
            {
                return string.Empty;
            }

            StoreInventoryItemBhv storeItem = gameObject.GetComponentInParent<StoreInventoryItemBhv>(true);
            // A missing container or a negative index means the object is not in a store slot, so
            // nothing is spoken.
            if (storeItem == null || storeItem.ItemContainer == null || storeItem.ItemIndex < 0)
            {
                return string.Empty;
            }

            IReadOnlyItemInstance item = storeItem.Item;
            if (!ItemUtils.IsValid(item))
            {
                return string.Empty;
            }

            string name = GetName(item);
            if (string.IsNullOrWhiteSpace(name))
            {
                return string.Empty;
            }

            string effects = GetEffects(item);
            // Without a buy cost, GetPrice is skipped entirely and the template without a price is
            // chosen. Its effects variant is picked the same way as in the priced case.
            if (item.BuyCostDefinition == null)
            {
                string withoutPrice = string.IsNullOrWhiteSpace(effects)
                    ? Loc.Get(StringTable.Text3585(), name, item.GetQty())
                    : Loc.Get(StringTable.Text3586(), name, item.GetQty(), effects);
                return SellingHelper.AppendStorePrice(storeItem, withoutPrice);
            }

            string price = GetPrice(item);
            if (string.IsNullOrWhiteSpace(price))
            {
                // Any failure in GetPrice or TransformPriceNames arrives here as empty text and is
                // replaced by a localized placeholder, so the name and quantity are still spoken.
                price = Loc.Get(StringTable.Text3587());
            }

            string speech = string.IsNullOrWhiteSpace(effects)
                ? Loc.Get(StringTable.Text3588(), name, item.GetQty(), price)
                : Loc.Get(StringTable.Text3589(), name, item.GetQty(), price, effects);
            return SellingHelper.AppendStorePrice(storeItem, speech);
        }

        private static string GetName(IReadOnlyItemInstance item)
        {
            string name = item.GetName();
            if (string.IsNullOrWhiteSpace(name))
            {
                name = ItemDescription.GetTitle(item.GetItemDefinition());
            }

            return TextSanitizer.ForLog(name);
        }

        private static string GetPrice(IReadOnlyItemInstance item)
        {
            if (!Singleton<GameTypeMgr>.HasInstance() || Singleton<GameTypeMgr>.Instance.RunDataManager == null)
            {
                return string.Empty;
            }

            // The multiplier is looked up per item type name, so items of different types may be
            // priced differently from the same cost definition.
            float multiplier = Singleton<GameTypeMgr>.Instance.RunDataManager.GetStatValue(
                Assets.Code.Run.RunStatType.STORE_COST_BUY_MULTIPLIER,
                item.GetItemType().GetName());
            CostDefinition cost = item.BuyCostDefinition;
            string raw = CostDescription.GetStoreBuyDescription(cost, multiplier);
            return TransformPriceNames(cost, raw);
        }

        /// <summary>
        /// Returns the sanitized price unchanged when there is no item cost, no item id, or the id
        /// equals either of two excluded ids. Otherwise it finds the currency's definition and
        /// builds a token from the id. The token must appear in the price; string.Replace then
        /// swaps every occurrence for the currency title. Any failure after the early exit returns
        /// empty text, which DescribeStoreItem turns into the placeholder.
        /// </summary>
        private static string TransformPriceNames(CostDefinition? cost, string raw)
        {
            string price = TextSanitizer.ForLog(raw);
            if (cost == null || !cost.HasItemCost || string.IsNullOrWhiteSpace(cost.ItemId) ||
                string.Equals(cost.ItemId, StringTable.Text3590(), StringComparison.Ordinal) ||
                string.Equals(cost.ItemId, StringTable.Text3591(), StringComparison.Ordinal))
            {
                return price;
            }

            if (!SingletonMonoBehaviour<Library<string, ItemDefinition>>.TryGetInstance(out var itemLibrary))
            {
                ModLog.LogWarning2(StringTable.Text3592() + cost.ItemId);
                return string.Empty;
            }

            if (!itemLibrary.TryGetLibraryElement(cost.ItemId, out ItemDefinition? currencyDefinition) || currencyDefinition == null)
            {
                ModLog.LogWarning2(StringTable.Text3593() + cost.ItemId);
                return string.Empty;
            }

            string slug = TextSanitizer.ForLog(ItemDescription.GetTitle(currencyDefinition));
            if (string.IsNullOrWhiteSpace(slug))
            {
                ModLog.LogWarning2(StringTable.Text3594() + cost.ItemId);
                return string.Empty;
            }

            // The token is sanitized the same way as the price text, so both go through the same
            // transformation before the IndexOf search.
            string token = TextSanitizer.ForLog(StringTable.Text3595() + cost.ItemId + StringTable.Text3596());
            if (string.IsNullOrWhiteSpace(token) || price.IndexOf(token, StringComparison.Ordinal) < 0)
            {
                ModLog.LogWarning2(StringTable.Text3597() + cost.ItemId);
                return string.Empty;
            }

            return price.Replace(token, slug);
        }

        /// <summary>
        /// Uses the same description pipeline as the stage coach upgrade speech: the full item
        /// description passed through ItemSkillSpeech.
        /// </summary>
        private static string GetEffects(IReadOnlyItemInstance item)
        {
            string raw = ItemDescription.GetDescription(item, true, false, false);
            return ItemSkillSpeech.GetItemSpeech(item.GetItemDefinition(), raw);
        }
    }
}
