/*
 * Logs the doom reset screen and spoken narration for diagnosis. The widget hierarchy is logged as
 * opening starts and its selectables once opening completes. Every narration queued through the
 * two-argument Queue overload is logged before the game handles it. The open-completed hook runs
 * alongside the announcing postfix on the same method in DoomResetAccessibilityPatches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Accessibility;
using Assets.Code.Audio.Narration;
using Assets.Code.Game;
using Assets.Code.UI;
using Assets.Code.UI.Widgets;
using HarmonyLib;

namespace Dd2Accessibility.Patches
{
    internal static class DoomResetRuntimeDiagnosticPatches
    {
        [HarmonyPatch(typeof(DoomResetScreenWidgetBhv), nameof(DoomResetScreenWidgetBhv.OnScreenOpenStart))]
        internal static class DoomResetOpenStartPatch
        {
            /// <summary>
            /// This is a prefix, so the hierarchy is captured before the native open-start code
            /// runs.
            /// </summary>
            private static void Prefix(DoomResetScreenWidgetBhv __instance)
            {
                DoomResetDebugLog.LogWidgetHierarchy(__instance);
            }
        }

        [HarmonyPatch(typeof(DoomResetScreenWidgetBhv), nameof(DoomResetScreenWidgetBhv.OnScreenOpenCompleted))]
        internal static class DoomResetOpenCompletedPatch
        {
            private static void Postfix(DoomResetScreenWidgetBhv __instance)
            {
                DoomResetDebugLog.LogScreenSelectables(__instance);
            }
        }

        /// <summary>
        /// The argument types select the Queue overload that takes a NarrationType and a tag list,
        /// and other overloads stay unpatched. This hook is not limited to the doom reset screen:
        /// it fires on every call to that overload.
        /// </summary>
        [HarmonyPatch(
            typeof(NarrationMgr),
            nameof(NarrationMgr.Queue),
            new Type[] { typeof(NarrationType), typeof(IReadOnlyList<string>) }
        )]
        internal static class NativeNarrationQueuePatch
        {
            private static void Prefix(NarrationType narrationType, IReadOnlyList<string> queueTags)
            {
                DoomResetDebugLog.LogNarration(narrationType, queueTags);
            }
        }
    }
}
