/*
 * Hooks the paths that open or switch the character sheet from hero select, driving and the common
 * UI so that selection handling can mirror them. Two prefixes only notify and always let the game
 * run. Two others skip the game's method when their handler reports it has dealt with the input.
 * Toggling the sheet resets the suppression afterwards.
 */
using AltarAccessibility;
using Assets.Code.Campaign;
using Assets.Code.Inputs;
using Assets.Code.UI.Managers;
using HarmonyLib;

namespace Dd2Accessibility.Patches
{
    internal static class CharacterSheetKeyboardOpenMirroredPatches
    {
        [HarmonyPatch(typeof(HeroSelectBhv), "HandleInputCharacterSheetUi")]
        internal static class HeroSelectHandleInputCharacterSheetUiPatch
        {
            private static void Prefix(InputActionDelegateValues values)
            {
                CommonUiSelectionPatch.OnSuppressFocusPerformed(values);
            }
        }

        [HarmonyPatch(typeof(DrivingUiBhv), "HandleInputCharacterSheetUi")]
        internal static class DrivingHandleInputCharacterSheetUiPatch
        {
            private static void Prefix(InputActionDelegateValues values)
            {
                CommonUiSelectionPatch.OnSuppressFocusPerformedAlt(values);
            }
        }

        [HarmonyPatch(typeof(DrivingUiBhv), "HandleInputToggleBiomePanel")]
        internal static class DrivingHandleInputToggleBiomePanelPatch
        {
            private static bool Prefix(InputActionDelegateValues values)
            {
                // The result is negated: when OnTooltipPerformed returns true, the game's biome
                // panel toggle is skipped.
                return !CharacterSheetFocusPatch.OnTooltipPerformed(values);
            }
        }

        [HarmonyPatch(typeof(CommonUiBhv), "SetActiveCharacterSheetPrefabForControlScheme")]
        internal static class CommonUiSetActiveCharacterSheetPrefabForControlSchemePatch
        {
            private static bool Prefix(CommonUiBhv __instance)
            {
                // The game swaps the sheet prefab only when TryRememberCommonUi returns false.
                return !CommonUiSelectionPatch.TryRememberCommonUi(__instance);
            }
        }

        [HarmonyPatch(typeof(CommonUiBhv), "ToggleCharacterSheet")]
        internal static class CommonUiToggleCharacterSheetPatch
        {
            private static void Postfix()
            {
                // Suppression is reset after the game's ToggleCharacterSheet has finished.
                CommonUiSelectionPatch.ResetSuppression();
            }
        }
    }
}
