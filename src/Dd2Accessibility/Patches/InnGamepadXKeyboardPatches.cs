/*
 * Hooks Harmony postfixes onto the embark UI and the inn's end-run sub-screen and forwards each
 * event to accessibility helpers. Embark initialisation feeds EmbarkUiHook and then
 * EmbarkNavigator2, and leaving a game mode notifies both, in the same order, with the exiting
 * mode. The end-run sub-screen sets its input target when it is pushed and sets it again when
 * opening finishes, just before the score gets focus.
 */
using Assets.Code.UI;
using Assets.Code.Game;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Accessibility;
using KingdomAccessibility;

namespace Dd2Accessibility.Patches
{
    internal static class InnGamepadXKeyboardPatches
    {
        [HarmonyPatch(typeof(EmbarkUiBhv), "Init")]
        internal static class EmbarkUiInitPatch
        {
            private static void Postfix(EmbarkUiBhv __instance)
            {
                EmbarkUiHook.Attach(__instance);
                EmbarkNavigator2.Initialize(__instance);
            }
        }

        [HarmonyPatch(typeof(EmbarkUiBhv), "OnGameModeExitStart")]
        internal static class EmbarkUiOnGameModeExitStartPatch
        {
            /// <summary>
            /// Harmony binds exitingGameMode by name to the original method's parameter, so this
            /// parameter must keep that exact name.
            /// </summary>
            private static void Postfix(EmbarkUiBhv __instance, GameModeType exitingGameMode)
            {
                EmbarkUiHook.ClearOnModeExit(__instance, exitingGameMode);
                EmbarkNavigator2.OnGameModeChanged(__instance, exitingGameMode);
            }
        }

        [HarmonyPatch(typeof(SubScreenInnEndRunBhv), "OnScreenPushed")]
        internal static class SubScreenInnEndRunOnScreenPushedPatch
        {
            private static void Postfix(SubScreenInnEndRunBhv __instance, UiScreenPushParams pushParams)
            {
                InnInputDriver.SetEndRunTarget(__instance);
            }
        }

        [HarmonyPatch(typeof(SubScreenInnEndRunBhv), "OnFinishedOpening")]
        internal static class SubScreenInnEndRunOnFinishedOpeningPatch
        {
            private static void Postfix(SubScreenInnEndRunBhv __instance)
            {
                InnInputDriver.SetEndRunTarget(__instance);
                KingdomAccessibility.InventoryNavigator.FocusEndRunScore(__instance);
            }
        }
    }
}
