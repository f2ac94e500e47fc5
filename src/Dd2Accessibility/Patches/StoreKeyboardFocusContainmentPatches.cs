/*
 * Harmony patches that keep keyboard focus inside the store and pass store lifecycle events to
 * InventoryNavigation and SellingHelper. Focus is restored when a screen with a store widget
 * finishes opening, after a store container is filtered, and after an element is removed from a
 * store container. Player item refreshes record the selected index beforehand and reselect it
 * afterwards. Closing a store notifies InventoryNavigation at the start, and the store title is
 * announced once closing completes.
 */
using Assets.Code.UI.Items;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Dragging;
using Accessibility;
using AccessibilityAnnouncements;
using HarmonyLib;
using InventoryNavigation = AccessibilityAnnouncements.InventoryNavigation;

namespace Dd2Accessibility.Patches;

internal static class StoreKeyboardFocusContainmentPatches
{
  [HarmonyPatch(typeof(UiScreenBhv), "OnFinishedOpening")]
  internal static class UiScreenOnFinishedOpeningPatch
  {
    private static void Postfix(UiScreenBhv __instance)
    {
      // This postfix runs for every UiScreenBhv. A screen without a StoreUiBhv widget skips the
      // focus restore but is still passed to SellingHelper.
      StoreUiBhv storeBhv = __instance == null ? null : __instance.GetWidget<StoreUiBhv>();
      if (storeBhv != null)
      {
        InventoryNavigation.RestoreStoreFocus(storeBhv);
      }

      SellingHelper.OnStoreScreenReady(__instance);
    }
  }

  [HarmonyPatch(typeof(StoreInventoryItemContainerBhv), "ApplyFilter")]
  internal static class StoreInventoryItemContainerApplyFilterPatch
  {
    private static void Postfix(StoreInventoryItemContainerBhv __instance)
    {
      InventoryNavigation.RestoreStoreContainerFocus(__instance);
    }
  }

  [HarmonyPatch(typeof(DragElementContainerBhv<InventoryItemBhv>), "RemoveElement")]
  internal static class StoreInventoryItemContainerRemoveElementPatch
  {
    /// <summary>
    /// The patch sits on the generic base, so it fires for every inventory item container. Only
    /// store containers are handled, using the removed index to place focus.
    /// </summary>
    private static void Postfix(
      DragElementContainerBhv<InventoryItemBhv> __instance,
      int index)
    {
      if (__instance is StoreInventoryItemContainerBhv storeContainer)
      {
        InventoryNavigation.RestoreStoreContainerFocusAt(storeContainer, index);
      }
    }
  }

  [HarmonyPatch(typeof(PlayerInventoryItemBhv), "Refresh")]
  internal static class PlayerInventoryItemRefreshPatch
  {
    /// <summary>
    /// Harmony carries __state from this prefix to the postfix of the same call, so the index read
    /// before Refresh is the one reapplied after it.
    /// </summary>
    private static void Prefix(PlayerInventoryItemBhv __instance, out int __state)
    {
      __state = InventoryNavigation.GetSelectedItemIndex(__instance);
    }

    private static void Postfix(PlayerInventoryItemBhv __instance, int __state)
    {
      InventoryNavigation.SelectPlayerItemAt(__instance, __state);
    }
  }

  [HarmonyPatch(typeof(StoreUiBhv), "OnScreenCloseStart")]
  internal static class StoreUiOnScreenCloseStartPatch
  {
    private static void Prefix(StoreUiBhv __instance)
    {
      InventoryNavigation.OnStoreDestroyed(__instance);
    }
  }

  [HarmonyPatch(typeof(StoreUiBhv), "OnScreenCloseCompleted")]
  internal static class StoreUiOnScreenCloseCompletedPatch
  {
    private static void Postfix(StoreUiBhv __instance)
    {
      SellingHelper.AnnounceStoreTitle(__instance);
    }
  }
}
