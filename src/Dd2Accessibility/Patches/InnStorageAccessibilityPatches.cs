/*
 * Follows inn storage opening and closing through InnStorageNavigator and wraps item submission. A
 * transfer is built before PlayerInventoryItemBhv.OnSubmit runs and reported after it.
 */
using Assets.Code.Inn.Presentation;
using Assets.Code.Inputs;
using Assets.Code.UI;
using Assets.Code.UI.Dragging;
using Assets.Code.UI.Items;
using Assets.Code.UI.Widgets;
using HarmonyLib;
using UnityEngine;
using Assets.Code.UI.Options;
using Assets.Code.UI.Screens;
using KingdomAccessibility;

namespace Dd2Accessibility.Patches
{
    internal static class InnStorageAccessibilityPatches
    {
        [HarmonyPatch(typeof(InnStorageBhv), "OnScreenOpenCompleted")]
        internal static class InnStorageOpenCompletedPatch
        {
            private static void Postfix(InnStorageBhv __instance)
            {
                InnStorageNavigator.OnStorageOpened(__instance);
            }
        }

        [HarmonyPatch(typeof(InnStorageBhv), "OnScreenCloseCompleted")]
        internal static class InnStorageCloseCompletedPatch
        {
            private static void Postfix(InnStorageBhv __instance)
            {
                InnStorageNavigator.OnStorageClosed(__instance);
            }
        }

        [HarmonyPatch(typeof(PlayerInventoryItemBhv), "OnSubmit")]
        internal static class PlayerInventoryItemSubmitPatch
        {
            /// <summary>
            /// __state carries the ItemTransfer from this Prefix to the Postfix, so the report
            /// concerns the transfer as it was built before OnSubmit acted. The Postfix needs no
            /// other argument.
            /// </summary>
            private static void Prefix(PlayerInventoryItemBhv __instance, out ItemTransfer __state)
            {
                __state = InnStorageNavigator.BuildTransfer(__instance);
            }

            private static void Postfix(ItemTransfer __state)
            {
                InnStorageNavigator.ReportTransferBlock(__state);
            }
        }
    }
}
