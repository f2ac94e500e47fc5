/*
 * Two Harmony postfixes pass the game object of a ButtonHoverBhv or UIHoverStateBhv to
 * FocusSpeaker.SpeakElement whenever that component's OnSelect runs. A null instance passes null
 * instead of dereferencing gameObject.
 */
using Accessibility.ScreenNavigation;
using Assets.Code.UI.Screens;
using HarmonyLib;
using UnityEngine;

namespace Dd2Accessibility.Patches;

internal static class MainMenuButtonHoverFocusPatches
{
    [HarmonyPatch(typeof(Assets.Code.UI.Input.ButtonHoverBhv), nameof(Assets.Code.UI.Input.ButtonHoverBhv.OnSelect))]
    internal static class ButtonHoverBhvOnSelectPatch
    {
        private static void Postfix(Assets.Code.UI.Input.ButtonHoverBhv __instance)
        {
            FocusSpeaker.SpeakElement(__instance == null ? null : __instance.gameObject);
        }
    }

    [HarmonyPatch(typeof(UIHoverStateBhv), nameof(UIHoverStateBhv.OnSelect))]
    internal static class UIHoverStateBhvOnSelectPatch
    {
        private static void Postfix(UIHoverStateBhv __instance)
        {
            FocusSpeaker.SpeakElement(__instance == null ? null : __instance.gameObject);
        }
    }
}
