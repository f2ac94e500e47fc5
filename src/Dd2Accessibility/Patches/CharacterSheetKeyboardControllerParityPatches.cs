/*
 * Keeps character sheet keyboard focus in step with the game's sheet and blocks the game's own
 * left/right actor switching while keyboard input is active. Opening, tab changes and repopulation
 * each ask CharacterSheetFocus to refocus, passing a reason label and a flag that only the
 * open-completed case sets. Item slot selection is forwarded as well. The two select handlers
 * share one prefix gate.
 */
using AltarAccessibility;
using Assets.Code.Inputs;
using Assets.Code.UI.Items;
using Assets.Code.UI.Widgets;
using Diagnostics;
using HarmonyLib;

namespace Dd2Accessibility.Patches
{
    internal static class CharacterSheetKeyboardControllerParityPatches
    {
        [HarmonyPatch(typeof(CharacterSheetUiBhv), "OnScreenOpenCompleted")]
        internal static class CharacterSheetOnScreenOpenCompletedPatch
        {
            private static void Postfix(CharacterSheetUiBhv __instance)
            {
                // Only this call passes true; the tab-selected and populated calls pass false.
                CharacterSheetFocus.FocusSheet(__instance, "screen-open-completed", true);
            }
        }

        [HarmonyPatch(typeof(CharacterSheetUiBhv), "SelectTab")]
        internal static class CharacterSheetSelectTabPatch
        {
            private static void Postfix(CharacterSheetUiBhv __instance)
            {
                CharacterSheetFocus.FocusSheet(__instance, "tab-selected", false);
            }
        }

        [HarmonyPatch(typeof(CharacterSheetUiBhv), "Populate")]
        internal static class CharacterSheetPopulatePatch
        {
            private static void Postfix(CharacterSheetUiBhv __instance)
            {
                CharacterSheetFocus.FocusSheet(__instance, "populated", false);
            }
        }

        [HarmonyPatch(typeof(CharacterSheetUiBhv), "HandleInputSelectLeftPressed")]
        internal static class CharacterSheetHandleInputSelectLeftPressedPatch
        {
            private static bool Prefix(string action, InputActionDelegateValues values)
            {
                // Returning false makes Harmony skip the game's handler; true lets it run as
                // normal.
                return ShouldAllowNativeKeyboardActorCycling(action, values);
            }
        }

        [HarmonyPatch(typeof(CharacterSheetUiBhv), "HandleInputSelectRightPressed")]
        internal static class CharacterSheetHandleInputSelectRightPressedPatch
        {
            private static bool Prefix(string action, InputActionDelegateValues values)
            {
                return ShouldAllowNativeKeyboardActorCycling(action, values);
            }
        }

        [HarmonyPatch(typeof(InventoryItemContainerBhv), "HandleBeginInventoryItemSlotSelect")]
        internal static class InventoryItemContainerHandleBeginInventoryItemSlotSelectPatch
        {
            private static void Postfix(
                InventoryItemContainerBhv __instance,
                Assets.Code.Item.Events.EventBeginInventoryItemSlotSelect evt)
            {
                CharacterSheetFocus.OnBeginItemSlotSelect(__instance, evt);
            }
        }

        /// <summary>
        /// Returns true when values.m_performed is false or keyboard input is not active. Only a
        /// performed press made while keyboard input is active is logged under the action name and
        /// blocked. For example, m_performed true with the keyboard active gives false, and the
        /// original never runs.
        /// </summary>
        private static bool ShouldAllowNativeKeyboardActorCycling(
            string action,
            InputActionDelegateValues values)
        {
            if (!values.m_performed ||
                !CharacterSheetFocus.IsKeyboardInputActive())
            {
                return true;
            }

            ModLog.LogLabeled(
                action,
                "character_sheet_keyboard_actor_cycle_suppressed");
            return false;
        }
    }
}
