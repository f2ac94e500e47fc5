/*
 * Logs gamepad activity around the inn's end-run subscreen. Panel left and right input and
 * subscreen toggles on SubScreenCollectionBhv go to InnDebugLog. These run alongside the
 * InputActionLogger postfixes on the same methods in DrivingControllerTriggerDiagnosticPatches.
 * The end-run subscreen is logged when pushed and when it finishes opening. Its end-run input and
 * OnEndRun are logged before the native code runs.
 */
using Accessibility;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.UI;
using Assets.Code.UI.Widgets;
using HarmonyLib;

namespace Dd2Accessibility.Patches
{
    internal static class InnEndRunGamepadDiagnosticPatches
    {
        [HarmonyPatch(
            typeof(SubScreenCollectionBhv),
            nameof(SubScreenCollectionBhv.HandleInputPanelRight)
        )]
        internal static class SubScreenCollectionHandleInputPanelRightPatch
        {
            private static void Postfix(
                SubScreenCollectionBhv __instance,
                string actionName,
                InputActionDelegateValues values
            )
            {
                // No direction label is passed here, so left and right presses go through an
                // identical call.
                InnDebugLog.LogSubScreenInput(__instance, actionName, values);
            }
        }

        [HarmonyPatch(
            typeof(SubScreenCollectionBhv),
            nameof(SubScreenCollectionBhv.HandleInputPanelLeft)
        )]
        internal static class SubScreenCollectionHandleInputPanelLeftPatch
        {
            private static void Postfix(
                SubScreenCollectionBhv __instance,
                string actionName,
                InputActionDelegateValues values
            )
            {
                InnDebugLog.LogSubScreenInput(__instance, actionName, values);
            }
        }

        [HarmonyPatch(typeof(SubScreenCollectionBhv), "ToggleSubScreenElement")]
        internal static class SubScreenCollectionToggleSubScreenElementPatch
        {
            private static void Postfix(
                SubScreenCollectionBhv __instance,
                ISubscreenContent element,
                bool __result
            )
            {
                // __result is the native toggle's return value, logged with the element.
                InnDebugLog.LogSubScreenChange(__instance, element, __result);
            }
        }

        [HarmonyPatch(
            typeof(SubScreenInnEndRunBhv),
            nameof(SubScreenInnEndRunBhv.OnScreenPushed)
        )]
        internal static class SubScreenInnEndRunOnScreenPushedPatch
        {
            private static void Postfix(
                SubScreenInnEndRunBhv __instance,
                Assets.Code.UI.Screens.UiScreenPushParams pushParams
            )
            {
                // Only the instance reaches the log, after the native push has run.
                InnDebugLog.LogEndRunShown(__instance);
            }
        }

        [HarmonyPatch(
            typeof(SubScreenInnEndRunBhv),
            nameof(SubScreenInnEndRunBhv.OnFinishedOpening)
        )]
        internal static class SubScreenInnEndRunOnFinishedOpeningPatch
        {
            private static void Postfix(SubScreenInnEndRunBhv __instance)
            {
                // Finishing opening is logged through LogEndRunHidden.
                InnDebugLog.LogEndRunHidden(__instance);
            }
        }

        [HarmonyPatch(
            typeof(SubScreenInnEndRunBhv),
            "HandleEndRunInput"
        )]
        internal static class SubScreenInnEndRunHandleEndRunInputPatch
        {
            /// <summary>
            /// The target is named by string, so a missing method makes patching fail. This prefix
            /// logs the action before the native handler sees it.
            /// </summary>
            private static void Prefix(string actionName, InputActionDelegateValues values)
            {
                InnDebugLog.LogButtonInput(actionName, values);
            }
        }

        [HarmonyPatch(typeof(SubScreenInnEndRunBhv), "OnEndRun")]
        internal static class SubScreenInnEndRunOnEndRunPatch
        {
            private static void Prefix(SubScreenInnEndRunBhv __instance)
            {
                // This is a prefix, so the subscreen is logged before any change OnEndRun makes.
                InnDebugLog.LogEndRunUpdated(__instance);
            }
        }
    }
}
