/*
 * After the skill selection bar handles a combat presentation state change, both the bar and the
 * event are handed to SkillReselectHandler.
 */
using AltarAccessibility;
using HarmonyLib;
using Assets.Code.UI;

namespace Dd2Accessibility.Patches
{
    internal static class CombatKeyboardFirstFocusPatches
    {
        [HarmonyPatch(typeof(SkillSelectionBhv), "HandleEventCombatPresentationStateChanged")]
        internal static class SkillSelectionPresentationStateChangedPatch
        {
            private static void Postfix(
                SkillSelectionBhv __instance,
                Assets.Code.Combat.Events.EventCombatPresentationStateChanged evt)
            {
                SkillReselectHandler.HandlePresentationStateChanged(__instance, evt);
            }
        }
    }
}
