// Stand-in for the game's Assets.Code.Item types, written from the add-on's callers.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Assets.Code.Actor;
using Assets.Code.Cost;
using Assets.Code.Skill;

namespace Assets.Code.Item
{
    /// <summary>
    /// Stand-in for the game's item slot type.
    /// </summary>
    public sealed class ItemSlotType
    {
        private readonly string m_name;

        public ItemSlotType(string name)
        {
            m_name = name;
        }

        public string GetName()
        {
            return m_name;
        }
    }

    /// <summary>
    /// Stand-in for the game's ItemType.
    /// </summary>
    public sealed class ItemType
    {
        public static readonly ItemType COMBAT = new ItemType("COMBAT");
        public static readonly ItemType MEMORY = new ItemType("MEMORY");
        public static readonly ItemType STAGE_COACH_UPGRADE = new ItemType("STAGE_COACH_UPGRADE");
        public static readonly ItemType TRINKET = new ItemType("TRINKET");

        private readonly string m_name;

        private ItemType(string name)
        {
            m_name = name;
        }

        public string GetName()
        {
            return m_name;
        }
    }

    /// <summary>
    /// Stand-in for the game's IReadOnlyItemInstance.
    /// </summary>
    public interface IReadOnlyItemInstance
    {
        CostDefinition BuyCostDefinition { get; }
        bool HasSellCost { get; }
        ItemDefinition GetItemDefinition();
        ItemType GetItemType();
        string GetName();
        int GetQty();
        bool Is(ItemDefinition itemDefinition);
        bool IsMaxed(bool isRunStatModified);
    }

    /// <summary>
    /// Stand-in for the game's ItemDefinition.
    /// </summary>
    public class ItemDefinition
    {
        public bool m_canDiscard;
        public string m_id;
        public string m_description;
        public ItemSlotType m_slot;
        public string m_UnlockId;
        public bool m_hideInCollection;
        public ItemType m_type;
        public bool m_usedInInn;
        public ActorDataSkill m_actorDataSkill;

        public CostDefinition BuyCostDefinition { get; set; }
        public CostDefinition SellCostDefinition { get; set; }

        public ActorDataSkill GetActorDataSkill()
        {
            return m_actorDataSkill;
        }
    }

    /// <summary>
    /// Stand-in for the game's ItemDescription.
    /// </summary>
    public class ItemDescription
    {
        public static string GetDescription(IReadOnlyItemInstance item, bool descriptive = false, bool halved = false, bool comparingMode = false, bool filterTags = false)
        {
            return GetDescription(item?.GetItemDefinition(), item == null ? 0 : item.GetQty(), false, 0, halved, comparingMode, descriptive, false, filterTags, null);
        }

        public static string GetDescription(ItemDefinition itemDefinition, int qty, bool isStore, int level, bool halved, bool comparingMode, bool descriptive, bool showTags, bool filterTags, ActorInstance actor)
        {
            return itemDefinition?.m_description;
        }

        public static string GetTitle(ItemDefinition itemDefinition, int qty = 0)
        {
            return itemDefinition == null ? null : qty > 1 ? itemDefinition.m_id + " " + qty : itemDefinition.m_id;
        }
    }

    /// <summary>
    /// Stand-in for the game's ItemInstance.
    /// </summary>
    public class ItemInstance : IReadOnlyItemInstance
    {
        public ItemDefinition m_itemDefinition;
        public int m_qty;
        public int m_maxQty;
        public bool m_isNew;

        public ItemInstance(ItemDefinition itemDefinition, int qty, int maxQty, bool isNew)
        {
            m_itemDefinition = itemDefinition;
            m_qty = qty;
            m_maxQty = maxQty;
            m_isNew = isNew;
        }

        public CostDefinition BuyCostDefinition
        {
            get { return m_itemDefinition?.BuyCostDefinition; }
        }

        public bool HasSellCost
        {
            get { return m_itemDefinition?.SellCostDefinition != null; }
        }

        public ItemInstance Clone()
        {
            return new ItemInstance(m_itemDefinition, m_qty, m_maxQty, m_isNew);
        }

        public ItemDefinition GetItemDefinition()
        {
            return m_itemDefinition;
        }

        public ItemType GetItemType()
        {
            return m_itemDefinition?.m_type;
        }

        public string GetName()
        {
            return m_itemDefinition?.m_id;
        }

        public int GetQty()
        {
            return m_qty;
        }

        public bool Is(ItemDefinition itemDefinition)
        {
            return itemDefinition != null && m_itemDefinition == itemDefinition;
        }

        public bool IsMaxed(bool isRunStatModified)
        {
            return m_maxQty > 0 && m_qty >= m_maxQty;
        }
    }

    /// <summary>
    /// Stand-in for the game's ItemInventory.
    /// </summary>
    public class ItemInventory
    {
        /// <summary>
        /// The slots in order; an empty slot holds null.
        /// </summary>
        public readonly List<ItemInstance> m_slots = new List<ItemInstance>();
        public bool m_isRunStatModified;

        public int InventoryLimit { get; set; }

        public void AddItemToSlot(ItemInstance item, int slot)
        {
            while (m_slots.Count <= slot)
            {
                m_slots.Add(null);
            }

            m_slots[slot] = item;
        }

        public int AddItems(ItemDefinition itemDefinition, int qty)
        {
            int stack = m_slots.FindIndex(item => item != null && item.Is(itemDefinition));
            if (stack >= 0)
            {
                m_slots[stack].m_qty += qty;
                return 0;
            }

            int slot = FindFirstEmptySlot();
            if (slot < 0)
            {
                return qty;
            }

            AddItemToSlot(new ItemInstance(itemDefinition, qty, 0, false), slot);
            return 0;
        }

        public bool CanAdd(ItemDefinition itemDefinition, int qty)
        {
            return m_slots.Exists(item => item != null && item.Is(itemDefinition)) || FindFirstEmptySlot() >= 0;
        }

        public int FindFirstEmptySlot()
        {
            for (int slot = 0; slot < InventoryLimit; slot++)
            {
                if (slot >= m_slots.Count || m_slots[slot] == null)
                {
                    return slot;
                }
            }

            return -1;
        }

        public bool GetIsRunStatModified()
        {
            return m_isRunStatModified;
        }

        public IReadOnlyItemInstance GetItemOrDefault(int slot, IReadOnlyItemInstance defaultItem)
        {
            return slot >= 0 && slot < m_slots.Count && m_slots[slot] != null ? m_slots[slot] : defaultItem;
        }

        public int GetItemQty(ItemDefinition itemDefinition)
        {
            int qty = 0;
            foreach (ItemInstance item in m_slots)
            {
                if (item != null && item.Is(itemDefinition))
                {
                    qty += item.m_qty;
                }
            }

            return qty;
        }

        public int GetNumberOfFilledSlots()
        {
            return m_slots.FindAll(item => item != null).Count;
        }

        public IReadOnlyList<IReadOnlyItemInstance> GetValidItems()
        {
            return m_slots.FindAll(item => item != null);
        }

        public ItemInstance TakeItemQty(int slot, int qty)
        {
            ItemInstance item = m_slots[slot];
            int taken = System.Math.Min(qty, item.m_qty);
            item.m_qty -= taken;
            if (item.m_qty == 0)
            {
                m_slots[slot] = null;
            }

            return new ItemInstance(item.m_itemDefinition, taken, item.m_maxQty, false);
        }
    }

    /// <summary>
    /// Stand-in for the game's LootToastItemBhv.
    /// </summary>
    public class LootToastItemBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetItem(ItemInstance lootItem, bool isTrashed)
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's Reward.
    /// </summary>
    public class Reward<T>
    {
        public string m_id;
        public int m_qty;
    }
}
