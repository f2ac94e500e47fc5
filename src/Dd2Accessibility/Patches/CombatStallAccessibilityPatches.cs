/*
 * Silences BarkAnnouncer while the game's battle stall handler runs.
 */
using System;
using AltarAccessibility;
using Assets.Code.Combat;
using HarmonyLib;

namespace Dd2Accessibility.Patches
{
    internal static class CombatStallAccessibilityPatches
    {
        [HarmonyPatch(typeof(BattleStateMachine), "HandleEventBattleStall")]
        internal static class BattleStateMachineHandleEventBattleStallPatch
        {
            private static void Prefix()
            {
                BarkAnnouncer.Suppress();
            }

            /// <summary>
            /// Announcements resume even if the handler throws; the exception is returned
            /// unchanged.
            /// </summary>
            private static Exception Finalizer(Exception __exception)
            {
                BarkAnnouncer.Resume();
                return __exception;
            }
        }
    }
}
