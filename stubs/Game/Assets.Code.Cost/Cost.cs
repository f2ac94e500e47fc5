// Stand-in for the game's Assets.Code.Cost types, written from the add-on's callers.
using System;

namespace Assets.Code.Cost
{
    /// <summary>
    /// Stand-in for the game's CostDefinition.
    /// </summary>
    public class CostDefinition
    {
        public int m_itemQty;

        public bool HasItemCost { get; set; }
        public string ItemId { get; set; }

        public int GetItemQty(float multiplier)
        {
            return (int)System.Math.Round(m_itemQty * multiplier);
        }
    }

    /// <summary>
    /// Stand-in for the game's CostDescription.
    /// </summary>
    public class CostDescription
    {
        public static string GetStoreBuyDescription(CostDefinition costDefinition, float multiplier, bool includeIcon = false)
        {
            return costDefinition == null ? string.Empty : costDefinition.GetItemQty(multiplier) + " " + costDefinition.ItemId;
        }
    }
}
