// Stand-in for the game's Assets.Code.UI.Items types, written from the add-on's callers.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Code.Actor;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.UI.Dragging;
using Assets.Code.UI.Widgets;

namespace Assets.Code.UI.Items
{
    /// <summary>
    /// Stand-in for the game's InventoryItemBhv: one item slot.
    /// </summary>
    public class InventoryItemBhv : MonoBehaviour
    {
        public bool IsReadyToUpdateDisplay { get; set; }
        public IReadOnlyItemInstance Item { get; set; }
        public int ItemIndex { get; set; }
        public Selectable Selectable { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateDisplay()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's PlayerInventoryItemContainerBhv.
    /// </summary>
    public class PlayerInventoryItemContainerBhv : DragElementContainerBhv<InventoryItemBhv>
    {
        public float DiscardTargetSeconds { get; set; }
        public ItemInventory Inventory { get; set; }

        public new PlayerInventoryItemBhv GetElement(int index)
        {
            return base.GetElement(index) as PlayerInventoryItemBhv;
        }

        public void OnSortButtonPressed()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's PlayerInventoryItemBhv.
    /// </summary>
    public class PlayerInventoryItemBhv : InventoryItemBhv
    {
        public PlayerInventoryItemContainerBhv ItemContainer { get; set; }
        public bool Selected { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSelect()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Refresh()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSubmit()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnDragStarted()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnDragStopped()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's InventoryItemContainerBhv.
    /// </summary>
    public class InventoryItemContainerBhv : PlayerInventoryItemContainerBhv
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleBeginInventoryItemSlotSelect(EventBeginInventoryItemSlotSelect evt)
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's CombatInventoryItemBhv.
    /// </summary>
    public class CombatInventoryItemBhv : InventoryItemBhv
    {
        public bool AcceptsItem(ItemDefinition itemDefinition)
        {
            return itemDefinition != null && itemDefinition.m_type == ItemType.COMBAT;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSelect(BaseEventData eventData)
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's TrinketInventoryItemBhv.
    /// </summary>
    public class TrinketInventoryItemBhv : InventoryItemBhv
    {
        public bool AcceptsItem(ItemDefinition itemDefinition)
        {
            return itemDefinition != null && itemDefinition.m_type == ItemType.TRINKET;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSelect(BaseEventData eventData)
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's TrinketInventoryItemContainerBhv.
    /// </summary>
    public class TrinketInventoryItemContainerBhv : DragElementContainerBhv<InventoryItemBhv>
    {
    }

    /// <summary>
    /// Stand-in for the game's InventoryItemStageCoachUpgradeBhv.
    /// </summary>
    public class InventoryItemStageCoachUpgradeBhv : InventoryItemBhv
    {
        public ItemSlotType SlotType { get; set; }

        public bool AcceptsItem(ItemDefinition itemDefinition)
        {
            return itemDefinition != null && itemDefinition.m_slot == SlotType;
        }
    }

    /// <summary>
    /// Stand-in for the game's InventoryItemContainerStageCoachUpgradeBhv.
    /// </summary>
    public class InventoryItemContainerStageCoachUpgradeBhv : DragElementContainerBhv<InventoryItemBhv>
    {
        public ItemSlotType SlotType { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleBeginInventoryItemSlotSelect(EventBeginInventoryItemSlotSelect evt)
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's LootInventoryItemContainerBhv.
    /// </summary>
    public class LootInventoryItemContainerBhv : DragElementContainerBhv<InventoryItemBhv>
    {
    }

    /// <summary>
    /// Stand-in for the game's LootInventoryItemBhv.
    /// </summary>
    public class LootInventoryItemBhv : InventoryItemBhv
    {
        public LootInventoryItemContainerBhv ItemContainer { get; set; }
    }

    /// <summary>
    /// Stand-in for the game's StoreInventoryItemContainerBhv.
    /// </summary>
    public class StoreInventoryItemContainerBhv : DragElementContainerBhv<InventoryItemBhv>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ApplyFilter()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's StoreInventoryItemBhv.
    /// </summary>
    public class StoreInventoryItemBhv : InventoryItemBhv
    {
        public StoreInventoryItemContainerBhv ItemContainer { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSelect()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's UninteractableRewardItemBhv.
    /// </summary>
    public class UninteractableRewardItemBhv : MonoBehaviour
    {
        private ItemDefinition m_item;

        public IReadOnlyItemInstance Item { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSelect()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's InnStorageBhv.
    /// </summary>
    public class InnStorageBhv : MonoBehaviour
    {
        public ItemInventory StorageInventory { get; set; }

        public void SelectFirstItem()
        {
            PlayerInventoryItemBhv first = GetComponentInChildren<PlayerInventoryItemBhv>();
            if (first != null)
            {
                EventSystem.current?.SetSelectedGameObject(first.gameObject);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenOpenCompleted()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnScreenCloseCompleted()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's RestItemSlotBhv.
    /// </summary>
    public class RestItemSlotBhv : MonoBehaviour
    {
        private RestWidgetBhv m_restPhaseBhv;
        public ActorInstance m_targetActor;
        public bool m_isBlockedOrInactive;

        public bool ApplyingItem { get; set; }
        public bool HasItem { get; set; }
        public bool IsActive { get; set; }

        public ActorInstance GetTargetActor()
        {
            return m_targetActor;
        }

        public bool IsBlockedOrInactive()
        {
            return m_isBlockedOrInactive;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(int index)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnDestroy()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RefreshRosterAddition()
        {
        }

        /// <summary>
        /// Targets this slot with the staged item and tries to apply it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSubmit()
        {
            if (m_restPhaseBhv != null)
            {
                m_restPhaseBhv.SetTarget(this);
                m_restPhaseBhv.AttemptApplyItem();
            }
        }
    }
}
