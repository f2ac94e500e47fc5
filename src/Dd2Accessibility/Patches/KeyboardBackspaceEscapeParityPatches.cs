/*
 * Adds keyboard parity for Backspace and Escape. It binds an action when the input system
 * initializes with no input source, and hooks rebinding when an action is selected. It also lets
 * text focus mark the Unity input source as being in text entry mode.
 */
using Assets.Code.UI.Widgets;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Assets.Code.Inputs;
using Assets.Code.UI.Options;
using Assets.Code.UI.Screens;
using Diagnostics;

namespace Dd2Accessibility.Patches
{
    internal static class KeyboardBackspaceEscapeParityPatches
    {
        [HarmonyPatch(typeof(InputSystemBhv), "Initialize", new[] { typeof(InputSourceBase) })]
        internal static class InputSystemBhvInitializePatch
        {
            private static void Postfix(InputSystemBhv __instance, InputSourceBase inputSource)
            {
                // Only the Initialize call with a null source binds the action; calls with a real
                // source leave the bindings unchanged.
                if (inputSource == null)
                {
                    BackspaceEscapeBinding.BindAction(__instance);
                }
            }
        }

        [HarmonyPatch(typeof(InputSource_Unity), "InTextEntryMode", MethodType.Getter)]
        internal static class InputSourceUnityInTextEntryModePatch
        {
            /// <summary>
            /// The property getter is patched, and ref __result lets MarkIfTextFocused replace the
            /// value that callers read.
            /// </summary>
            private static void Postfix(ref bool __result)
            {
                TextInputFocus.MarkIfTextFocused(ref __result);
            }
        }

        [HarmonyPatch(typeof(RebindInputActionBhv), "OnInputActionSelected", new[] { typeof(int) })]
        internal static class RebindInputActionBhvOnInputActionSelectedPatch
        {
            private static void Postfix(RebindInputActionBhv __instance)
            {
                BackspaceEscapeBinding.HookRebindOperation(__instance);
            }
        }
    }
}
