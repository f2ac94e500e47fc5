/*
 * Lets CombatInputGuard see back and cancel presses made around target selection.
 */
using AltarAccessibility;
using Assets.Code.UI;
using Assets.Code.UI.Managers;
using HarmonyLib;

namespace Dd2Accessibility.Patches
{
    internal static class CombatTargetSelectionBackPatches
    {
        [HarmonyPatch(typeof(CommonUiBhv), "GoBack")]
        internal static class CommonUiBhvGoBackPatch
        {
            private static void Prefix(bool usedEscStartButton, out bool __state)
            {
                // BeginCapture's result is carried through __state to EndCapture, which gets
                // GoBack's return value by ref and can replace it.
                __state = CombatInputGuard.BeginCapture(usedEscStartButton);
            }

            private static void Postfix(bool __state, ref bool __result)
            {
                CombatInputGuard.EndCapture(__state, ref __result);
            }
        }

        [HarmonyPatch(typeof(SkillSelectionBhv), "CancelTargetSelection")]
        internal static class SkillSelectionBhvCancelTargetSelectionPatch
        {
            private static void Prefix(SkillSelectionBhv __instance, out bool __state)
            {
                // Records whether target selection was active before the cancel.
                __state = __instance.CurrentInputState == SkillSelectionBhv.InputState.TARGET_SELECTION;
            }

            private static void Postfix(SkillSelectionBhv __instance, bool __state)
            {
                // This is true only when target selection was active before and SKILL_SELECTION is
                // active after. TARGET_SELECTION to SKILL_SELECTION gives true, while a cancel
                // that starts in SKILL_SELECTION gives false.
                CombatInputGuard.RecordInput(__state && __instance.CurrentInputState == SkillSelectionBhv.InputState.SKILL_SELECTION);
            }
        }
    }
}
