/*
 * Turns a loot slot or item into one spoken line. GetItemTextFromObject walks up from any UI
 * object to its loot slot and passes the checked item to DescribeItem, which formats name and
 * quantity and can append skill notes. Every failed check returns an empty string rather than
 * null.
 */
using Assets.Code.Item;
using Assets.Code.UI.Items;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Text;
using UnityEngine;

namespace KingdomAccessibility
{
    internal static class LootItemSpeech
    {
        public static string GetItemTextFromObject(GameObject source)
        {
            if (source == null)
            {
                return string.Empty;
            }

            // The parent search with includeInactive true lets a child graphic of a slot resolve
            // to that slot even while inactive. A negative ItemIndex is rejected like a missing
            // container.
            LootInventoryItemBhv loot = source.GetComponentInParent<LootInventoryItemBhv>(true);
            if (loot == null || loot.ItemContainer == null || loot.ItemIndex < 0)
            {
                return string.Empty;
            }

            IReadOnlyItemInstance item = loot.Item;
            if (!ItemUtils.IsValid(item))
            {
                return string.Empty;
            }

            return DescribeItem(item, true);
        }

        public static string DescribeItem(IReadOnlyItemInstance item, bool includeDetails)
        {
            if (!ItemUtils.IsValid(item))
            {
                return string.Empty;
            }

            string name = DescribeName(item);
            if (string.IsNullOrWhiteSpace(name))
            {
                return string.Empty;
            }

            if (includeDetails)
            {
                string notes = ExtractUsefulNotes(item);
                if (!string.IsNullOrWhiteSpace(notes))
                {
                    // The detailed text has three arguments (name, quantity, notes). If the notes
                    // come back blank, the plain two-argument slot text below is used instead.
                    return Loc.Get("UIAccessibility.SiegeResults.SlotWithDetails", name, item.GetQty(), notes);
                }
            }

            return Loc.Get("UIAccessibility.SiegeResults.Slot", name, item.GetQty());
        }

        private static string DescribeName(IReadOnlyItemInstance item)
        {
            string name = item.GetName();
            if (string.IsNullOrWhiteSpace(name))
            {
                // When the instance has no name, the item definition's title is used instead.
                name = ItemDescription.GetTitle(item.GetItemDefinition(), 0);
            }

            return TextSanitizer.ForLog(name);
        }

        private static string ExtractUsefulNotes(IReadOnlyItemInstance item)
        {
            string notes = ItemDescription.GetDescription(item, true, false, false, true);
            // The raw description and the item definition both go to ItemSkillSpeech, and its
            // result is what DescribeItem treats as the notes.
            return ItemSkillSpeech.GetItemSpeech(item.GetItemDefinition(), notes);
        }
    }
}
