/*
 * Mirrors inn store, inventory and rest-slot events into InventoryNavigator so that keyboard focus
 * follows what a controller would select. Filtering, removing from, opening and closing the store
 * move or reset store focus, and opening the inventory or updating a player item's display
 * refocuses the inventory. Rest slots are tracked from Initialize until OnDestroy, and rest
 * widgets report targeting, staging, apply results and cleared slots. Leaving the INN game mode
 * resets the rest state. Several patches sit on shared base types and filter with type tests, and
 * some pair a Prefix with a Postfix through __state to compare values from before and after the
 * original call.
 */
using Assets.Code.Game;
using Assets.Code.Inn.Presentation;
using Assets.Code.Item.Events;
using Assets.Code.UI.Dragging;
using Assets.Code.UI.Items;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using KingdomAccessibility;

namespace Dd2Accessibility.Patches
{
    internal static class InnKeyboardControllerParityPatches
    {
        [HarmonyPatch(typeof(StoreInventoryItemContainerBhv), "ApplyFilter")]
        internal static class StoreInventoryItemContainerApplyFilterPatch
        {
            private static void Postfix(StoreInventoryItemContainerBhv __instance)
            {
                InventoryNavigator.FocusStoreContainer(__instance);
            }
        }

        /// <summary>
        /// Patches the closed generic base type, so it fires for every
        /// DragElementContainerBhv&lt;InventoryItemBhv&gt;. The type test below limits the reaction
        /// to store containers, and index is the position that was passed to RemoveElement.
        /// </summary>
        [HarmonyPatch(typeof(DragElementContainerBhv<InventoryItemBhv>), "RemoveElement")]
        internal static class StoreInventoryItemContainerRemoveElementPatch
        {
            private static void Postfix(DragElementContainerBhv<InventoryItemBhv> __instance, int index)
            {
                if (__instance is StoreInventoryItemContainerBhv container)
                    InventoryNavigator.MoveStoreContainerSelection(container, index);
            }
        }

        [HarmonyPatch(typeof(InnStoreUiBhv), "OnScreenPopped")]
        internal static class InnStoreOnScreenPoppedPatch
        {
            /// <summary>
            /// A Prefix, so OnStoreClosed runs before the game's own pop logic for the store.
            /// </summary>
            private static void Prefix(InnStoreUiBhv __instance)
            {
                InventoryNavigator.OnStoreClosed(__instance);
            }
        }

        /// <summary>
        /// Patched on the base class, so it fires wherever this base implementation runs; only
        /// store screens go on to FocusStoreItems.
        /// </summary>
        [HarmonyPatch(typeof(SubScreenElementBhv), "OnFinishedOpening")]
        internal static class InnSubScreenOnFinishedOpeningPatch
        {
            private static void Postfix(SubScreenElementBhv __instance)
            {
                if (__instance is InnStoreUiBhv store)
                    InventoryNavigator.FocusStoreItems(store);
            }
        }

        [HarmonyPatch(typeof(UiScreenBhv), "OnFinishedClosing")]
        internal static class InnSubScreenOnFinishedClosingPatch
        {
            /// <summary>
            /// Uses the same filtering: UiScreenBhv closings that are not sub-screen elements are
            /// ignored.
            /// </summary>
            private static void Postfix(UiScreenBhv __instance)
            {
                if (__instance is SubScreenElementBhv element)
                    InventoryNavigator.HandleSubScreenElement(element);
            }
        }

        [HarmonyPatch(typeof(InnPresentationBhv), "OnSubScreenPop")]
        internal static class InnPresentationOnSubScreenPopPatch
        {
            private static void Postfix(ISubscreenContent subScreen)
            {
                InventoryNavigator.HandleBiomeChoice(subScreen);
            }
        }

        [HarmonyPatch(typeof(InventoryUiBhv), "OnScreenOpenCompleted")]
        internal static class InventoryUiOnScreenOpenCompletedPatch
        {
            private static void Postfix(InventoryUiBhv __instance)
            {
                InventoryNavigator.FocusInventory(__instance);
            }
        }

        [HarmonyPatch(typeof(InventoryItemBhv), "UpdateDisplay")]
        internal static class InventoryItemUpdateDisplayPatch
        {
            /// <summary>
            /// Captures the readiness flag before UpdateDisplay runs and hands it to the Postfix
            /// through __state. For example, a player item that was ready beforehand notifies
            /// OnPlayerItemSelected afterwards, while any other item type, or a player item that
            /// was not ready, does nothing.
            /// </summary>
            private static void Prefix(InventoryItemBhv __instance, out bool __state)
            {
                __state = __instance is PlayerInventoryItemBhv && __instance.IsReadyToUpdateDisplay;
            }

            private static void Postfix(InventoryItemBhv __instance, bool __state)
            {
                if (__state && __instance is PlayerInventoryItemBhv item)
                    InventoryNavigator.OnPlayerItemSelected(item);
            }
        }

        /// <summary>
        /// The type array picks the Initialize overload that takes a single int.
        /// </summary>
        [HarmonyPatch(typeof(RestItemSlotBhv), "Initialize", new[] { typeof(int) })]
        internal static class RestItemSlotInitializePatch
        {
            private static void Postfix(RestItemSlotBhv __instance)
            {
                InventoryNavigator.TrackSlot(__instance);
            }
        }

        [HarmonyPatch(typeof(RestItemSlotBhv), "OnDestroy")]
        internal static class RestItemSlotOnDestroyPatch
        {
            /// <summary>
            /// A Prefix, so the slot is untracked before OnDestroy's own body runs.
            /// </summary>
            private static void Prefix(RestItemSlotBhv __instance)
            {
                InventoryNavigator.UntrackSlot(__instance);
            }
        }

        [HarmonyPatch(typeof(RestItemSlotBhv), "RefreshRosterAddition")]
        internal static class RestItemSlotRefreshRosterAdditionPatch
        {
            private static void Postfix()
            {
                InventoryNavigator.RefocusInventory();
            }
        }

        [HarmonyPatch(typeof(RestItemSlotBhv), "OnSubmit")]
        internal static class RestItemSlotOnSubmitPatch
        {
            /// <summary>
            /// The triple underscore injects the private field m_restPhaseBhv. The slot is selected
            /// just before OnSubmit and cleared in the Postfix, so the selection lasts only for the
            /// original call.
            /// </summary>
            private static void Prefix(RestItemSlotBhv __instance, RestWidgetBhv ___m_restPhaseBhv)
            {
                InventoryNavigator.SelectSlotForWidget(__instance, ___m_restPhaseBhv);
            }

            private static void Postfix(RestItemSlotBhv __instance)
            {
                InventoryNavigator.ClearSelectedSlot(__instance);
            }
        }

        [HarmonyPatch(typeof(RestWidgetBhv), "SetTarget")]
        internal static class RestWidgetSetTargetPatch
        {
            /// <summary>
            /// __state records whether the target was already targeted before SetTarget ran. The
            /// Postfix pairs only on a change from not targeted to targeted. Calling SetTarget
            /// again on a slot that is already targeted gives __state true, so no new pairing is
            /// made.
            /// </summary>
            private static void Prefix(RestWidgetBhv __instance, RestItemSlotBhv target, out bool __state)
            {
                __state = __instance != null && target != null && __instance.IsTargetted(target);
            }

            private static void Postfix(RestWidgetBhv __instance, RestItemSlotBhv target, bool __state)
            {
                if (!__state && __instance != null && target != null && __instance.IsTargetted(target))
                    InventoryNavigator.PairWidgetWithSlot(__instance, target);
            }
        }

        [HarmonyPatch(typeof(RestWidgetBhv), "AttemptApplyItem")]
        internal static class RestWidgetAttemptApplyItemPatch
        {
            /// <summary>
            /// __result is AttemptApplyItem's return value, and it is passed on whether the apply
            /// succeeded or failed.
            /// </summary>
            private static void Postfix(RestWidgetBhv __instance, bool __result)
            {
                InventoryNavigator.TryApplyStagedItem(__instance, __result);
            }
        }

        [HarmonyPatch(typeof(RestWidgetBhv), "LockStagedItem")]
        internal static class RestWidgetLockStagedItemPatch
        {
            private static void Postfix(RestWidgetBhv __instance)
            {
                InventoryNavigator.BeginPendingSelection(__instance);
            }
        }

        [HarmonyPatch(typeof(RestWidgetBhv), "HandleEventInventoryItemSelected")]
        internal static class RestWidgetHandleEventInventoryItemSelectedPatch
        {
            /// <summary>
            /// evt is unused but must keep the original parameter name. The widget is made active
            /// before the inventory is refocused.
            /// </summary>
            private static void Postfix(RestWidgetBhv __instance, EventInventoryItemSelected evt)
            {
                InventoryNavigator.SetActiveWidget(__instance);
                InventoryNavigator.RefocusInventory();
            }
        }

        [HarmonyPatch(typeof(RestWidgetBhv), "ClearSlots")]
        internal static class RestWidgetClearSlotsPatch
        {
            private static void Postfix()
            {
                InventoryNavigator.RefocusInventory();
            }
        }

        [HarmonyPatch(typeof(InnPresentationBhv), "OnGameModeExitComplete")]
        internal static class InnPresentationOnGameModeExitCompletePatch
        {
            /// <summary>
            /// Only an exit from the INN mode resets the rest state; exits from other modes pass
            /// through.
            /// </summary>
            private static void Postfix(GameModeType exitingGameMode)
            {
                if (exitingGameMode == GameModeType.INN)
                    InventoryNavigator.ResetRestState();
            }
        }
    }
}
