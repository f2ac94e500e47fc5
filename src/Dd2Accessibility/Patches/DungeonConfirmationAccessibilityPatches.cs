/*
 * Speaks the dungeon confirmation dialog. Showing it announces battle progress from the next
 * battle index, and the start of closing is reported to the announcer. The confirm and decline
 * handlers announce the choice. Those two hooks are prefixes, so the announcement is made before
 * the native handler acts on the choice.
 */
using System.Collections.Generic;
using Assets.Code.Loot;
using Assets.Code.Party;
using Assets.Code.UI;
using Assets.Code.UI.Shrines;
using HarmonyLib;

namespace Dd2Accessibility.Patches
{
    internal static class DungeonConfirmationAccessibilityPatches
    {
        [HarmonyPatch(
            typeof(DungeonConfirmationDialogBhv),
            nameof(DungeonConfirmationDialogBhv.Show)
        )]
        internal static class DungeonConfirmationShowPatch
        {
            private static void Postfix(
                DungeonConfirmationDialogBhv __instance,
                int nextBattleIndex,
                IReadOnlyList<LootPreRoll> nextLootPreRolls
            )
            {
                // Only the widget and the battle index are passed to the announcer.
                global::Accessibility.DialogAnnouncer.AnnounceBattleProgress(__instance, nextBattleIndex);
            }
        }

        [HarmonyPatch(
            typeof(DungeonConfirmationDialogBhv),
            nameof(DungeonConfirmationDialogBhv.OnScreenCloseStart)
        )]
        internal static class DungeonConfirmationClosePatch
        {
            private static void Postfix(DungeonConfirmationDialogBhv __instance)
            {
                // This fires when closing starts, not when it completes.
                global::Accessibility.DialogAnnouncer.HandleDialogClosed(__instance);
            }
        }

        [HarmonyPatch(
            typeof(DungeonConfirmationDialogBhv),
            nameof(DungeonConfirmationDialogBhv.OnConfirm)
        )]
        internal static class DungeonConfirmationConfirmPatch
        {
            private static void Prefix(DungeonConfirmationDialogBhv __instance)
            {
                // true marks the confirm choice. The decline prefix below passes false to the same
                // method.
                global::Accessibility.DialogAnnouncer.AnnounceConfirmChoice(__instance, true);
            }
        }

        [HarmonyPatch(
            typeof(DungeonConfirmationDialogBhv),
            nameof(DungeonConfirmationDialogBhv.OnDecline)
        )]
        internal static class DungeonConfirmationDeclinePatch
        {
            private static void Prefix(DungeonConfirmationDialogBhv __instance)
            {
                global::Accessibility.DialogAnnouncer.AnnounceConfirmChoice(__instance, false);
            }
        }
    }
}
