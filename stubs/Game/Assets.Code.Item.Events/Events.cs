// Stand-in for the game's Assets.Code.Item.Events types, written from the add-on's callers.
using Assets.Code.Events;
using Assets.Code.Item;
using Assets.Code.UI.Items;

namespace Assets.Code.Item.Events
{
    /// <summary>
    /// Stand-in for the game's EventBeginInventoryItemSlotSelect.
    /// </summary>
    public class EventBeginInventoryItemSlotSelect
    {
        public PlayerInventoryItemBhv m_inventoryItem;
        public ItemType m_itemType;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(PlayerInventoryItemBhv inventoryItem, ItemType itemType)
        {
            EventBeginInventoryItemSlotSelect evt = new EventBeginInventoryItemSlotSelect();
            evt.m_inventoryItem = inventoryItem;
            evt.m_itemType = itemType;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventInventoryItemSelected.
    /// </summary>
    public class EventInventoryItemSelected
    {
        public PlayerInventoryItemBhv m_itemBhv;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(PlayerInventoryItemBhv itemBhv)
        {
            EventInventoryItemSelected evt = new EventInventoryItemSelected();
            evt.m_itemBhv = itemBhv;
            EventManager.Trigger(evt);
        }
    }

}
