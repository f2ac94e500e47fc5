// Stand-in for the game's Assets.Code.Player types, written from the add-on's callers.
using Assets.Code.Item;

namespace Assets.Code.Player
{
    /// <summary>
    /// Stand-in for the game's PlayerItemInventory.
    /// </summary>
    public class PlayerItemInventory : ItemInventory
    {
        public bool m_isSellingActive;

        public void AddItemsWithOverflow(ItemDefinition itemDefinition, int qty, bool showOverflowToast)
        {
            AddItems(itemDefinition, qty);
        }

        public bool GetIsSellingActive()
        {
            return m_isSellingActive;
        }

        public bool TryRemoveItem(ItemDefinition itemDefinition, int qty)
        {
            if (GetItemQty(itemDefinition) < qty)
            {
                return false;
            }

            for (int slot = 0; slot < m_slots.Count && qty > 0; slot++)
            {
                if (m_slots[slot] != null && m_slots[slot].Is(itemDefinition))
                {
                    qty -= TakeItemQty(slot, qty).m_qty;
                }
            }

            return true;
        }
    }
}
