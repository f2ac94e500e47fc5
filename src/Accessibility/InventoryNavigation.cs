/*
 * Keeps keyboard focus usable in the inventory opened from hero select under mouse input.
 * SelectInventoryItem acts only on the inventory widget of the active inventory screen. It sets
 * navigation in the item container to automatic, then links the player item selectables in a
 * circle. It moves focus to the first valid item, unless an item in this inventory is already
 * selected, in which case focus stays where it is.
 */
using System.Collections.Generic;
using App.Text;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.UI.Dragging;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Utility;
using Assets.Code.Utils;
using Diagnostics;
using KingdomAccessibility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Accessibility
{
    internal static class InventoryNavigation
    {
        public static void SelectInventoryItem(InventoryUiBhv inventory)
        {
            if (!IsActiveHeroSelectInventory(inventory))
            {
                return;
            }

            EventSystem current = EventSystem.current;
            if (current == null)
            {
                ModLog.LogWarning2(StringTable.SD());
                return;
            }

            // An existing item selection is kept, so focus does not jump back to the first item;
            // navigation is still reapplied with the same two calls.
            if (IsInventoryItemSelected(current.currentSelectedGameObject, inventory.gameObject))
            {
                // Automatic navigation runs first and the circular links second, the same order as
                // in the branch below. The two branches differ only in the label string passed.
                SelectableNavigation.SetAutomaticNavigationInChildren(inventory.ItemContainerBhv.gameObject, StringTable.Sd(), false);
                SelectableNavigation.SetCircularNavigation(GetPlayerItemSelectables(inventory), StringTable.Sd(), false);
                return;
            }

            PlayerInventoryItemBhv playerItem = FindFirstPlayerItem(inventory);
            if (playerItem == null)
            {
                ModLog.LogNotice(StringTable.SE());
                return;
            }

            SelectableNavigation.SetAutomaticNavigationInChildren(inventory.ItemContainerBhv.gameObject, StringTable.Se(), false);
            SelectableNavigation.SetCircularNavigation(GetPlayerItemSelectables(inventory), StringTable.Se(), false);
            current.SetSelectedGameObject(playerItem.gameObject);
            ModLog.LogNotice(StringTable.SF() + DescribePath(playerItem.transform));
        }

        /// <summary>
        /// True only when the given widget is the InventoryUiBhv of the active inventory screen, so
        /// any other inventory instance is ignored. It also requires hero select mode, the mouse as
        /// active device and a non-null item container.
        /// </summary>
        private static bool IsActiveHeroSelectInventory(InventoryUiBhv inventory)
        {
            if (inventory == null || inventory.ItemContainerBhv == null || GameModeMgr.CurrentMode != GameModeType.HERO_SELECT)
            {
                return false;
            }

            if (!SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false)
                || SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.MOUSE)
            {
                return false;
            }

            if (!SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false))
            {
                return false;
            }

            UiScreenBhv activeInventory = SingletonMonoBehaviour<CommonUiBhv>.Instance.GetActiveInventoryInstance(true);
            if (activeInventory == null)
            {
                return false;
            }

            return activeInventory.GetWidget<InventoryUiBhv>() == inventory;
        }

        private static PlayerInventoryItemBhv FindFirstPlayerItem(InventoryUiBhv inventory)
        {
            // Walks the container by element index. An element qualifies when it is an active
            // PlayerInventoryItemBhv holding an item that ItemUtils.IsValid accepts, with an
            // enabled, interactable Selectable.
            int count = inventory.ItemContainerBhv.GetElementCount();
            for (int i = 0; i < count; i++)
            {
                PlayerInventoryItemBhv candidate = inventory.ItemContainerBhv.GetElement(i) as PlayerInventoryItemBhv;
                if (candidate == null
                    || !candidate.gameObject.activeInHierarchy
                    || !ItemUtils.IsValid(candidate.Item))
                {
                    continue;
                }

                Selectable selectable = candidate.GetComponent<Selectable>();
                if (selectable != null && selectable.enabled && selectable.IsInteractable())
                {
                    return candidate;
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the same filter as FindFirstPlayerItem, so the item that gets focus is the first
        /// entry of the circular list. An empty container yields an empty list.
        /// </summary>
        private static List<Selectable> GetPlayerItemSelectables(InventoryUiBhv inventory)
        {
            List<Selectable> result = new List<Selectable>();
            int count = inventory.ItemContainerBhv.GetElementCount();
            for (int i = 0; i < count; i++)
            {
                PlayerInventoryItemBhv candidate = inventory.ItemContainerBhv.GetElement(i) as PlayerInventoryItemBhv;
                if (candidate == null
                    || !candidate.gameObject.activeInHierarchy
                    || !ItemUtils.IsValid(candidate.Item))
                {
                    continue;
                }

                Selectable selectable = candidate.GetComponent<Selectable>();
                if (selectable != null && selectable.enabled && selectable.IsInteractable())
                {
                    result.Add(selectable);
                }
            }

            return result;
        }

        /// <summary>
        /// Requires the selection to be inside this inventory's hierarchy and to be, or sit under,
        /// a PlayerInventoryItemBhv. includeInactive true lets the parent search reach inactive
        /// ancestors.
        /// </summary>
        private static bool IsInventoryItemSelected(GameObject selected, GameObject inventoryObject)
        {
            if (selected == null || inventoryObject == null || !IsSameOrChild(selected.transform, inventoryObject.transform))
            {
                return false;
            }

            return selected.GetComponentInParent<PlayerInventoryItemBhv>(true) != null;
        }

        private static bool IsSameOrChild(Transform child, Transform parent)
        {
            return child != null && parent != null && (child == parent || child.IsChildOf(parent));
        }

        /// <summary>
        /// Root-first hierarchy path for the log line, with a placeholder for null.
        /// </summary>
        private static string DescribePath(Transform target)
        {
            if (target == null)
            {
                return StringTable.CachedText289();
            }

            string text = target.name;
            Transform parent = target.parent;
            while (parent != null)
            {
                text = parent.name + StringTable.CachedText75() + text;
                parent = parent.parent;
            }

            return text;
        }
    }
}
