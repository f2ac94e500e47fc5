/*
 * Ties keyboard input for the battle info UI to the game's listener lifecycle. Input is attached
 * after AddInitListeners and detached before RemoveListeners runs.
 */
using AltarAccessibility;
using Assets.Code.UI;
using HarmonyLib;

namespace Dd2Accessibility.Patches
{
    internal static class CombatRetreatKeyboardPatches
    {
        [HarmonyPatch(typeof(BattleInfoUiBhv), "AddInitListeners")]
        internal static class BattleInfoUiAddInitListenersPatch
        {
            private static void Postfix(BattleInfoUiBhv __instance)
            {
                BattleInfoInput.Attach(__instance);
            }
        }

        [HarmonyPatch(typeof(BattleInfoUiBhv), "RemoveListeners")]
        internal static class BattleInfoUiRemoveListenersPatch
        {
            private static void Prefix(BattleInfoUiBhv __instance)
            {
                BattleInfoInput.Detach(__instance);
            }
        }
    }
}
