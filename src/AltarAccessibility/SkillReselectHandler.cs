/*
 * Starts the controller skill reselect when combat presentation returns to waiting for player
 * input. It does so only if skill selection is visible and idle, combat mode is active, it is not
 * an enemy AI turn, and the controller is the active input device.
 */
using App.Text;
using Assets.Code.Combat;
using Assets.Code.Combat.Events;
using Assets.Code.Combat.Presentation;
using Assets.Code.Inputs;
using Assets.Code.UI;
using Assets.Code.Utils;
using Diagnostics;

namespace AltarAccessibility
{
    internal static class SkillReselectHandler
    {
        public static void HandlePresentationStateChanged(SkillSelectionBhv skillSelection, EventCombatPresentationStateChanged stateChanged)
        {
            // If any one condition fails, nothing is done, so mouse or keyboard users and enemy
            // turns are left unaffected.
            if (skillSelection == null ||
                stateChanged == null ||
                stateChanged.m_ToState != CombatPresentationState.WaitingForPlayerInput ||
                !skillSelection.gameObject.activeInHierarchy ||
                skillSelection.CurrentInputState != SkillSelectionBhv.InputState.None ||
                !CombatModeGuard.IsCombatModeActive() ||
                CommonCombatQueriesUtil.IsAnEnemyAITurn() ||
                !SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) ||
                SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.Controller)
            {
                return;
            }

            skillSelection.OnControllerSkillReselect();
            ModLog.LogNotice(StringTable.Text779());
        }
    }
}
