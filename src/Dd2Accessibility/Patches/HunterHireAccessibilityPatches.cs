/*
 * Feeds hire screen and hunter poster events to HunterHireScreenReader. The hire widget is
 * reported when opening starts, and the reader's reset is called when closing starts. Each hero
 * selection passes its index on. Poster entry, interactability changes and hiding are reported, so
 * the reader can follow the poster's lifetime.
 */
using Assets.Code.Inn.Presentation;
using Assets.Code.UI.Inn.Presentation;
using Assets.Code.UI.Widgets;
using HarmonyLib;

namespace Dd2Accessibility.Patches
{
    internal static class HunterHireAccessibilityPatches
    {
        [HarmonyPatch(
            typeof(HunterHireScreenWidgetBhv),
            nameof(HunterHireScreenWidgetBhv.OnScreenOpenStart)
        )]
        internal static class HunterHireScreenOnScreenOpenStartPatch
        {
            private static void Postfix(HunterHireScreenWidgetBhv __instance)
            {
                global::Accessibility.HunterHireScreenReader.OnHireWidgetShown(__instance);
            }
        }

        [HarmonyPatch(
            typeof(HunterHireScreenWidgetBhv),
            nameof(HunterHireScreenWidgetBhv.OnScreenCloseStart)
        )]
        internal static class HunterHireScreenOnScreenCloseStartPatch
        {
            /// <summary>
            /// No instance is taken, so the reset is called without the closing widget.
            /// </summary>
            private static void Postfix()
            {
                global::Accessibility.HunterHireScreenReader.ResetScreenState();
            }
        }

        [HarmonyPatch(
            typeof(HunterHireScreenWidgetBhv),
            nameof(HunterHireScreenWidgetBhv.SelectHero)
        )]
        internal static class HunterHireScreenSelectHeroPatch
        {
            private static void Postfix(
                HunterHireScreenWidgetBhv __instance,
                int index
            )
            {
                // index is the native SelectHero argument, bound by name.
                global::Accessibility.HunterHireScreenReader.FocusHireCard(__instance, index);
            }
        }

        [HarmonyPatch(typeof(HunterPosterBhv), nameof(HunterPosterBhv.OnGameModeEnterStart))]
        internal static class HunterPosterOnGameModeEnterStartPatch
        {
            private static void Postfix(HunterPosterBhv __instance)
            {
                // This runs after the poster's game mode entry has started.
                global::Accessibility.HunterHireScreenReader.OnHunterPosterShown(__instance);
            }
        }

        [HarmonyPatch(typeof(HunterPosterBhv), nameof(HunterPosterBhv.SetInteractable))]
        internal static class HunterPosterSetInteractablePatch
        {
            private static void Postfix(HunterPosterBhv __instance)
            {
                // This runs after every SetInteractable call, whatever value it was given. The
                // reader receives only the poster.
                global::Accessibility.HunterHireScreenReader.OnHunterPosterDisabled(__instance);
            }
        }

        [HarmonyPatch(typeof(HunterPosterBhv), nameof(HunterPosterBhv.Hide))]
        internal static class HunterPosterHidePatch
        {
            private static void Postfix(HunterPosterBhv __instance)
            {
                // Hiding the poster is reported through OnHunterPosterDestroyed.
                global::Accessibility.HunterHireScreenReader.OnHunterPosterDestroyed(__instance);
            }
        }
    }
}
