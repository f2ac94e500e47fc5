/*
 * Harmony hooks keep MainMenuFocus in step with the base main menu screen. Show registers the
 * screen and Hide resets it if it is the current one. Opening the next section, the open timeline
 * or a skipped intro opens its focus, and backing out of either confession view reopens it.
 * Pressing either confession button closes it, refreshed new game and continue buttons are shown
 * again with a reason tag, and toggling mods rebinds the controller. Two hooks carry a flag from
 * prefix to postfix, so the postfix acts on state read before the native method ran.
 */
using Accessibility.ScreenNavigation;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Managers;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dd2Accessibility.Patches;

internal static class MainMenuAccessibilityPatches
{
    [HarmonyPatch(typeof(MainMenuUiScreenBhv), "Show")]
    internal static class MainMenuShowPatch
    {
        private static void Postfix(MainMenuUiScreenBhv __instance)
        {
            MainMenuFocus.SetScreen(__instance);
        }
    }

    [HarmonyPatch(typeof(MainMenuUiScreenBhv), "Hide")]
    internal static class MainMenuHidePatch
    {
        private static void Prefix(MainMenuUiScreenBhv __instance)
        {
            // Prefix, so ResetIfCurrent runs before Hide's own code.
            MainMenuFocus.ResetIfCurrent(__instance);
        }
    }

    [HarmonyPatch(typeof(MainMenuUiScreenBhv), "ShowNextMainMenuSection")]
    internal static class MainMenuShowNextSectionPatch
    {
        private static void Postfix(MainMenuUiScreenBhv __instance)
        {
            MainMenuFocus.OpenScreen(__instance);
        }
    }

    [HarmonyPatch(typeof(MainMenuUiScreenBhv), "OnOpenTimeline")]
    internal static class MainMenuOpenTimelineCompletedPatch
    {
        private static void Postfix(MainMenuUiScreenBhv __instance)
        {
            MainMenuFocus.OpenScreen(__instance);
        }
    }

    [HarmonyPatch(typeof(MainMenuUiScreenBhv), "OnSkipMainMenuIntro")]
    internal static class MainMenuSkipIntroCompletedPatch
    {
        private static void Prefix(MainMenuUiScreenBhv __instance, out bool __state)
        {
            // IsPlayingOpenTimeline is read before the skip runs; the postfix opens the screen
            // only if the timeline was playing at that moment.
            __state = __instance.IsPlayingOpenTimeline;
        }

        private static void Postfix(MainMenuUiScreenBhv __instance, bool __state)
        {
            if (__state)
            {
                MainMenuFocus.OpenScreen(__instance);
            }
        }
    }

    [HarmonyPatch(typeof(MainMenuUiScreenBhv), "RefreshNewGameAndContinue")]
    internal static class MainMenuRefreshGameButtonsPatch
    {
        private static void Postfix(MainMenuUiScreenBhv __instance)
        {
            MainMenuFocus.ShowScreenItems(
                __instance,
                "game-buttons-refreshed");
        }
    }

    [HarmonyPatch(typeof(MainMenuUiScreenBhv), "OnConfessionButtonPressed")]
    internal static class MainMenuConfessionOpenPatch
    {
        private static void Postfix(MainMenuUiScreenBhv __instance)
        {
            // Opening confession closes the focus screen; the back hook below reopens it with
            // ReopenScreen rather than OpenScreen.
            MainMenuFocus.CloseScreen(__instance);
        }
    }

    [HarmonyPatch(typeof(MainMenuUiScreenBhv), "OnConfessionBackPressed")]
    internal static class MainMenuConfessionBackPatch
    {
        private static void Postfix(MainMenuUiScreenBhv __instance)
        {
            MainMenuFocus.ReopenScreen(__instance);
        }
    }

    [HarmonyPatch(typeof(MainMenuUiScreenBhv), "OnModConfessionButtonPressed")]
    internal static class MainMenuModConfessionOpenPatch
    {
        private static void Postfix(MainMenuUiScreenBhv __instance)
        {
            // The mod confession view follows the same close and reopen pairing as the plain
            // confession view.
            MainMenuFocus.CloseScreen(__instance);
        }
    }

    [HarmonyPatch(typeof(MainMenuUiScreenBhv), "OnModConfessionBackPressed")]
    internal static class MainMenuModConfessionBackPatch
    {
        private static void Postfix(MainMenuUiScreenBhv __instance)
        {
            MainMenuFocus.ReopenScreen(__instance);
        }
    }

    [HarmonyPatch(typeof(MainMenuControllerBhv), nameof(MainMenuControllerBhv.ToggleModsEnabled))]
    internal static class MainMenuModSectionTogglePatch
    {
        private static void Prefix(MainMenuControllerBhv __instance, out bool __state)
        {
            // True only for a non-null controller whose director was not playing before the
            // toggle. A null instance yields false, so BindController is never reached with null.
            __state = __instance != null && !__instance.IsDirectorPlaying;
        }

        private static void Postfix(MainMenuControllerBhv __instance, bool __state)
        {
            if (__state)
            {
                MainMenuFocus.BindController(__instance);
            }
        }
    }
}
