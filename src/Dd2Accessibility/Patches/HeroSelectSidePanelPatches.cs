/*
 * Announces items and rewards on screens beside hero select. When an inventory screen finishes
 * opening, an item is selected for navigation. This runs alongside the inventory postfix on the
 * same method in DrivingPlayerInventoryAccessibilityPatches. The torch completion widget is
 * announced before its opening starts and read once opening completes. Each reward item that gains
 * selection is announced.
 */
using Assets.Code.Inputs;
using Assets.Code.UI;
using Assets.Code.UI.Items;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using HarmonyLib;

namespace Dd2Accessibility.Patches
{
    internal static class HeroSelectSidePanelPatches
    {
        [HarmonyPatch(
            typeof(InventoryUiBhv),
            nameof(InventoryUiBhv.OnScreenOpenCompleted)
        )]
        internal static class HeroSelectInventoryOpenCompletedPatch
        {
            private static void Postfix(InventoryUiBhv __instance)
            {
                global::Accessibility.InventoryNavigation.SelectInventoryItem(
                    __instance
                );
            }
        }

        [HarmonyPatch(
            typeof(TorchCompletionWidgetBhv),
            nameof(TorchCompletionWidgetBhv.OnScreenOpenStart)
        )]
        internal static class TorchCompletionOpenStartPatch
        {
            private static void Prefix(TorchCompletionWidgetBhv __instance)
            {
                // This is a prefix, so it fires before the native open-start code. The full read
                // waits for the completed hook below.
                global::AccessibilityAnnouncements.TorchCompletionAccessibility.AnnounceTorchCompletion(
                    __instance
                );
            }
        }

        [HarmonyPatch(
            typeof(TorchCompletionWidgetBhv),
            nameof(TorchCompletionWidgetBhv.OnScreenOpenCompleted)
        )]
        internal static class TorchCompletionOpenCompletedPatch
        {
            private static void Postfix(TorchCompletionWidgetBhv __instance)
            {
                // This runs after the native open has completed, as the second of the two torch
                // completion calls.
                global::AccessibilityAnnouncements.TorchCompletionAccessibility.ReadTorchCompletion(
                    __instance
                );
            }
        }

        [HarmonyPatch(
            typeof(UninteractableRewardItemBhv),
            nameof(UninteractableRewardItemBhv.OnSelect)
        )]
        internal static class TorchCompletionRewardItemSelectPatch
        {
            private static void Postfix(UninteractableRewardItemBhv __instance)
            {
                // This runs after the native OnSelect for the reward item.
                global::AccessibilityAnnouncements.TorchCompletionAccessibility.AnnounceFocusedRewardItem(
                    __instance
                );
            }
        }
    }
}
