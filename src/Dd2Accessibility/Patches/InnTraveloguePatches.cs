/*
 * Subscribes BiomeResultsAccessibility to the biome results sub-screen each time it is pushed;
 * pushParams is there only to match the original signature.
 */
using System;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using HarmonyLib;
using KingdomAccessibility;

namespace Dd2Accessibility.Patches
{
    internal static class InnTraveloguePatches
    {
        [HarmonyPatch(typeof(SubScreenBiomeResultsBhv), "OnScreenPushed")]
        internal static class SubScreenBiomeResultsOnScreenPushedPatch
        {
            private static void Postfix(SubScreenBiomeResultsBhv __instance, UiScreenPushParams pushParams)
            {
                BiomeResultsAccessibility.Subscribe(__instance);
            }
        }
    }
}
