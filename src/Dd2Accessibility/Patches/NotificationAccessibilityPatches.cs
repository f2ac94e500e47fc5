/*
 * Reports loot and objective toasts to the item announcer. ShowLootToast is bracketed: the prefix
 * opens a batch and the postfix closes it, so items set on loot toast entries while it runs join
 * that batch. A single presented loot item is announced in a prefix before the event's Trigger
 * runs. Objective toasts are queued with their actor, goal and rewards at Init, and announced both
 * when played and when enabled.
 */
using Accessibility.ScreenNavigation;
using Assets.Code.Item;
using Assets.Code.Run;
using Assets.Code.UI;
using Assets.Code.UI.Events;
using HarmonyLib;
using System.Collections.Generic;

namespace Dd2Accessibility.Patches
{
    internal static class NotificationAccessibilityPatches
    {
        [HarmonyPatch(typeof(ToastManager), nameof(ToastManager.ShowLootToast))]
        internal static class ShowLootToastPatch
        {
            /// <summary>
            /// isTrashed binds by name to the original parameter and sets the kind of batch; each
            /// item added later also passes its own flag.
            /// </summary>
            private static void Prefix(bool isTrashed)
            {
                ItemAnnouncer.BeginBatch(isTrashed);
            }

            private static void Postfix()
            {
                ItemAnnouncer.EndBatch();
            }
        }

        [HarmonyPatch(typeof(LootToastItemBhv), nameof(LootToastItemBhv.SetItem))]
        internal static class LootToastSetItemPatch
        {
            private static void Postfix(ItemInstance lootItem, bool isTrashed)
            {
                ItemAnnouncer.AddItemToBatch(lootItem, isTrashed);
            }
        }

        [HarmonyPatch(typeof(EventLootToastPresented), nameof(EventLootToastPresented.Trigger))]
        internal static class LootToastPresentedPatch
        {
            /// <summary>
            /// A prefix, so the item is announced before the game's Trigger body runs.
            /// </summary>
            private static void Prefix(IReadOnlyItemInstance item)
            {
                ItemAnnouncer.AnnounceItem(item);
            }
        }

        [HarmonyPatch(typeof(ObjectiveCompleteToastBhv), nameof(ObjectiveCompleteToastBhv.Init))]
        internal static class ObjectiveToastInitPatch
        {
            private static void Postfix(
                ObjectiveCompleteToastBhv __instance,
                uint actorGuid,
                RunGoalDefinition runGoalDef,
                List<ItemInstance> itemRewards)
            {
                // Only queues the toast; the PlayToast and OnEnable postfixes below do the
                // speaking.
                ItemAnnouncer.QueueObjectiveToast(
                    __instance,
                    actorGuid,
                    runGoalDef,
                    itemRewards);
            }
        }

        [HarmonyPatch(typeof(ObjectiveCompleteToastBhv), nameof(ObjectiveCompleteToastBhv.PlayToast))]
        internal static class ObjectiveToastPlayPatch
        {
            private static void Postfix(ObjectiveCompleteToastBhv __instance)
            {
                ItemAnnouncer.AnnounceObjectiveToast(__instance);
            }
        }

        [HarmonyPatch(typeof(ObjectiveCompleteToastBhv), "OnEnable")]
        internal static class ObjectiveToastEnablePatch
        {
            private static void Postfix(ObjectiveCompleteToastBhv __instance)
            {
                ItemAnnouncer.AnnounceObjectiveToast(__instance);
            }
        }
    }
}
