/*
 * Hooks input handlers on several screens for logging and drives the hero ribbon navigator. Panel
 * presses and subscreen toggles on SubScreenCollectionBhv, character sheet presses and two store
 * hotkeys go to InputActionLogger after the native handler runs, each tagged with a direction or
 * handler label. Hero ribbon next and previous input is both logged and forwarded to the
 * navigator. AddListeners and RemoveListeners attach and detach the navigator, so it follows the
 * ribbon's own listener lifetime. The same SubScreenCollectionBhv methods are also patched in
 * InnEndRunGamepadDiagnosticPatches, so both postfixes run.
 */
using Accessibility;
using Assets.Code.Inputs;
using Assets.Code.Inn;
using Assets.Code.Inn.Presentation;
using Assets.Code.Map.Generation;
using Assets.Code.UI;
using Assets.Code.UI.Banter;
using Assets.Code.UI.Inn.Presentation;
using Assets.Code.UI.Items;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using HarmonyLib;
using UnityEngine;

namespace Dd2Accessibility.Patches
{
    internal static class DrivingControllerTriggerDiagnosticPatches
    {
        /// <summary>
        /// The last argument tags the direction, because the right and left handlers share one
        /// logger call and would otherwise be indistinguishable in the log.
        /// </summary>
        [HarmonyPatch(typeof(SubScreenCollectionBhv), nameof(SubScreenCollectionBhv.HandleInputPanelRight))]
        internal static class SubScreenCollectionHandleInputPanelRightPatch
        {
            private static void Postfix(
                SubScreenCollectionBhv __instance,
                string actionName,
                InputActionDelegateValues values
            )
            {
                InputActionLogger.LogSubScreenAction(__instance, actionName, values, "right");
            }
        }

        [HarmonyPatch(typeof(SubScreenCollectionBhv), nameof(SubScreenCollectionBhv.HandleInputPanelLeft))]
        internal static class SubScreenCollectionHandleInputPanelLeftPatch
        {
            private static void Postfix(
                SubScreenCollectionBhv __instance,
                string actionName,
                InputActionDelegateValues values
            )
            {
                InputActionLogger.LogSubScreenAction(__instance, actionName, values, "left");
            }
        }

        /// <summary>
        /// This method is named by string rather than nameof, so if the game has no method of that
        /// name, patching fails.
        /// </summary>
        [HarmonyPatch(typeof(SubScreenCollectionBhv), "ToggleSubScreenElement")]
        internal static class SubScreenCollectionToggleSubScreenElementPatch
        {
            private static void Postfix(
                SubScreenCollectionBhv __instance,
                ISubscreenContent element,
                bool __result
            )
            {
                // __result is the value the native toggle returned. It is passed on unchanged with
                // the element that was toggled.
                InputActionLogger.LogSubScreenState(__instance, element, __result);
            }
        }

        /// <summary>
        /// This handler's parameter is named action, not actionName. Harmony binds arguments by
        /// name, so each patch must use the patched method's own parameter names.
        /// </summary>
        [HarmonyPatch(typeof(CharacterSheetUiBhv), nameof(CharacterSheetUiBhv.HandleInputRightPressed))]
        internal static class CharacterSheetHandleInputRightPressedPatch
        {
            private static void Postfix(
                CharacterSheetUiBhv __instance,
                string action,
                InputActionDelegateValues values
            )
            {
                InputActionLogger.LogCharacterSheetAction(__instance, action, values, "right");
            }
        }

        [HarmonyPatch(typeof(CharacterSheetUiBhv), nameof(CharacterSheetUiBhv.HandleInputLeftPressed))]
        internal static class CharacterSheetHandleInputLeftPressedPatch
        {
            private static void Postfix(
                CharacterSheetUiBhv __instance,
                string action,
                InputActionDelegateValues values
            )
            {
                InputActionLogger.LogCharacterSheetAction(__instance, action, values, "left");
            }
        }

        /// <summary>
        /// The parameter is spelled actionname in lowercase to match the native handler's parameter
        /// name for Harmony's by-name binding.
        /// </summary>
        [HarmonyPatch(typeof(HeroRibbonContainerBhv), "HandleNextActor")]
        internal static class HeroRibbonHandleNextActorPatch
        {
            private static void Postfix(
                HeroRibbonContainerBhv __instance,
                string actionname,
                InputActionDelegateValues values
            )
            {
                // The input is logged first and then forwarded with a Right direction. The
                // previous-actor patch below mirrors this with Left.
                InputActionLogger.LogComponentAction(__instance, actionname, values, "right");
                global::Accessibility.HeroRibbonNavigator.HandleRibbonInput(
                    __instance,
                    values,
                    ActorNavigationDirection.Right
                );
            }
        }

        [HarmonyPatch(typeof(HeroRibbonContainerBhv), "HandlePrevActor")]
        internal static class HeroRibbonHandlePrevActorPatch
        {
            private static void Postfix(
                HeroRibbonContainerBhv __instance,
                string actionname,
                InputActionDelegateValues values
            )
            {
                InputActionLogger.LogComponentAction(__instance, actionname, values, "left");
                global::Accessibility.HeroRibbonNavigator.HandleRibbonInput(
                    __instance,
                    values,
                    ActorNavigationDirection.Left
                );
            }
        }

        [HarmonyPatch(typeof(HeroRibbonContainerBhv), "AddListeners")]
        internal static class HeroRibbonAddListenersPatch
        {
            private static void Postfix(HeroRibbonContainerBhv __instance)
            {
                // Because this is a postfix, the navigator is attached only after the ribbon has
                // registered its own listeners. Detach below mirrors this after RemoveListeners.
                global::Accessibility.HeroRibbonNavigator.Attach(__instance);
            }
        }

        [HarmonyPatch(typeof(HeroRibbonContainerBhv), "RemoveListeners")]
        internal static class HeroRibbonRemoveListenersPatch
        {
            private static void Postfix(HeroRibbonContainerBhv __instance)
            {
                global::Accessibility.HeroRibbonNavigator.Detach(__instance);
            }
        }

        [HarmonyPatch(typeof(StoreUiBhv), "HandleShowTorchTooltip")]
        internal static class StoreHandleShowTorchTooltipPatch
        {
            private static void Postfix(
                StoreUiBhv __instance,
                string actionName,
                InputActionDelegateValues values
            )
            {
                // The label names the store handler, because both store patches share one logger
                // method.
                InputActionLogger.LogStoreAction(__instance, actionName, values, "Store.HandleShowTorchTooltip");
            }
        }

        [HarmonyPatch(typeof(StoreUiBhv), "HandleInputShowMinimap")]
        internal static class StoreHandleInputShowMinimapPatch
        {
            private static void Postfix(
                StoreUiBhv __instance,
                string actionName,
                InputActionDelegateValues values
            )
            {
                InputActionLogger.LogStoreAction(__instance, actionName, values, "Store.HandleInputShowMinimap");
            }
        }
    }
}
