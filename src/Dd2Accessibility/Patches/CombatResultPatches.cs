/*
 * Feeds combat results to CombatEventAnnouncer. Skill activations are passed on after the pop text
 * manager sees them, and battle end is wrapped in enter and exit cleanup calls.
 */
using System;
using AltarAccessibility;
using Assets.Code.Actor;
using Assets.Code.Combat.Presentation;
using Assets.Code.UI;
using Diagnostics;
using HarmonyLib;

namespace Dd2Accessibility.Patches
{
    internal static class CombatResultPatches
    {
        [HarmonyPatch(typeof(PopTextManager), "OnSkillActivated")]
        private static class PopTextManagerOnSkillActivatedPatch
        {
            private static void Postfix(SkillPresentationData skillPresentationData)
            {
                // A failing announcement is logged as a warning and caught here, so it does not
                // escape into the game's OnSkillActivated.
                try
                {
                    CombatEventAnnouncer.OnSkillPerformed(skillPresentationData);
                }
                catch (Exception e)
                {
                    ModLog.LogWarning2(
                        "Combat result skill activation announcement failed: " + e);
                }
            }
        }

        [HarmonyPatch(typeof(ActorInstance), "OnBattleEnd")]
        private static class ActorInstanceOnBattleEndPatch
        {
            private static void Prefix()
            {
                CombatEventAnnouncer.EnterBattleEndCleanup();
            }

            /// <summary>
            /// The finalizer runs whether OnBattleEnd finished or threw, so ExitBattleEndCleanup
            /// always pairs with the prefix's Enter call. Returning __exception rethrows it
            /// unchanged, and it is null when nothing was thrown.
            /// </summary>
            private static Exception Finalizer(Exception __exception)
            {
                CombatEventAnnouncer.ExitBattleEndCleanup();
                return __exception;
            }
        }
    }
}
