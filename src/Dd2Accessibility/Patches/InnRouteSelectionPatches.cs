/*
 * Announces the selected route whenever the biome choice sub-screen changes its selection, and
 * moves focus to the first biome choice once that screen finishes opening.
 */
using Assets.Code.Game;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using HarmonyLib;
using UnityEngine;
using KingdomAccessibility;

namespace Dd2Accessibility.Patches
{
    [HarmonyPatch]
    internal static class InnRouteSelectionPatches
    {
        /// <summary>
        /// Runs after every SetSelectedBiome call, including repeated selections of the same biome,
        /// because nothing here compares the old and new values.
        /// </summary>
        [HarmonyPatch(typeof(SubScreenBiomeChoiceBhv), "SetSelectedBiome")]
        internal static class SubScreenBiomeChoiceSetSelectedBiomePatch
        {
            private static void Postfix(SubScreenBiomeChoiceBhv __instance)
            {
                SelectedRouteAnnouncer.AnnounceSelectedRoute(__instance);
            }
        }

        [HarmonyPatch(typeof(SubScreenBiomeChoiceBhv), "OnFinishedOpening")]
        internal static class SubScreenBiomeChoiceFinishedOpeningPatch
        {
            private static void Postfix(SubScreenBiomeChoiceBhv __instance)
            {
                BiomeChoiceFocus.FocusFirstBiomeChoice(__instance);
            }
        }
    }
}
