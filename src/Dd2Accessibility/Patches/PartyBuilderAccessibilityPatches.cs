/*
 * Tracks focus around the debug party builder screen. The options-menu button prefix captures the
 * current selection before the builder opens. Opening the builder, pushing and popping its party
 * config panel, and screen pops all go to PartyBuilderFocusController. Export results are reported
 * either way: a postfix handles success, and a finalizer passes any thrown exception to the
 * controller.
 */
using System;
using UnityEngine;
using Accessibility.ScreenNavigation;
using Assets.Code.UI.Screens;
using HarmonyLib;

namespace Dd2Accessibility.Patches
{
    /// <summary>
    /// The class-level attribute lets Harmony apply the attributed methods below, each of which
    /// names its own target and patch kind.
    /// </summary>
    [HarmonyPatch]
    internal static class PartyBuilderAccessibilityPatches
    {
        [HarmonyPatch(typeof(OptionsMenuUiBhv), "OnEditorPrefPartyBuilderButton")]
        [HarmonyPrefix]
        private static void CaptureEntryFocus()
        {
            PartyBuilderFocusController.CaptureSelection();
        }

        [HarmonyPatch(typeof(DebugEditorPrefPartyBuilder), "OnScreenOpenStart")]
        [HarmonyPostfix]
        private static void HandleOpened(DebugEditorPrefPartyBuilder __instance)
        {
            PartyBuilderFocusController.Attach(__instance);
        }

        [HarmonyPatch(typeof(DebugEditorPrefPartyBuilder), "PushPartyConfigPanel")]
        [HarmonyPostfix]
        private static void HandlePartyConfigOpened(DebugEditorPrefPartyBuilder __instance)
        {
            PartyBuilderFocusController.OnPartyConfigOpened(__instance);
        }

        [HarmonyPatch(typeof(DebugEditorPrefPartyBuilder), "PopPartyConfigPanel")]
        [HarmonyPostfix]
        private static void HandlePartyConfigClosed(DebugEditorPrefPartyBuilder __instance)
        {
            PartyBuilderFocusController.OnPartyRemoved(__instance);
        }

        /// <summary>
        /// Patches the UiScreenBhv base method, so the controller receives pops from other screens
        /// as well, not only from the party builder.
        /// </summary>
        [HarmonyPatch(typeof(UiScreenBhv), "OnScreenPopped")]
        [HarmonyPostfix]
        private static void HandleScreenPopped(UiScreenBhv __instance)
        {
            PartyBuilderFocusController.OnScreenClosed(__instance);
        }

        [HarmonyPatch(typeof(DebugEditorPrefPartyBuilder), "ExportParty")]
        internal static class ExportResultPatch
        {
            [HarmonyPostfix]
            private static void AnnounceSuccess(DebugEditorPrefPartyBuilder __instance)
            {
                PartyBuilderFocusController.OnPartyExported(__instance);
            }

            /// <summary>
            /// Returning __exception unchanged keeps the game's behaviour: a reported exception is
            /// still rethrown, and null means none occurred.
            /// </summary>
            [HarmonyFinalizer]
            private static Exception AnnounceFailure(
                DebugEditorPrefPartyBuilder __instance,
                Exception __exception)
            {
                if (__exception != null)
                {
                    PartyBuilderFocusController.ReportPartyError(__instance, __exception);
                }

                return __exception;
            }
        }
    }
}
