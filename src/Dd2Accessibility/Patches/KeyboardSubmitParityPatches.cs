/*
 * Two Harmony postfixes route keyboard submit handling through SubmitKeyBinding. One binds an
 * action after InputSystemBhv.Initialize(InputSourceBase). The other runs after every
 * InputAction.WasPressedThisFrame call and lets SubmitKeyBinding change the returned flag.
 */
using Assets.Code.Inputs;
using Diagnostics;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Dd2Accessibility.Patches;

internal static class KeyboardSubmitParityPatches
{
    [HarmonyPatch(typeof(InputSystemBhv), nameof(InputSystemBhv.Initialize), new[] { typeof(InputSourceBase) })]
    internal static class InputSystemBhvInitializePatch
    {
        private static void Postfix(InputSystemBhv __instance, InputSourceBase inputSource)
        {
            // Binding happens only when Initialize was called with a null input source; any
            // non-null source leaves the instance untouched.
            if (inputSource == null)
            {
                SubmitKeyBinding.BindAction(__instance);
            }
        }
    }

    [HarmonyPatch(typeof(InputAction), nameof(InputAction.WasPressedThisFrame))]
    internal static class InputActionWasPressedThisFramePatch
    {
        private static void Postfix(InputAction __instance, ref bool __result)
        {
            // __result is passed by ref, so whatever ConsumeSubmit writes becomes the value
            // WasPressedThisFrame returns to its caller.
            SubmitKeyBinding.ConsumeSubmit(__instance, ref __result);
        }
    }
}
