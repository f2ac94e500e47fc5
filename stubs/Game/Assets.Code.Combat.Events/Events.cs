// Stand-in for the game's Assets.Code.Combat.Events types, written from the add-on's callers.
using Assets.Code.Combat.Presentation;
using Assets.Code.Events;
using Assets.Code.UI;

namespace Assets.Code.Combat.Events
{
    /// <summary>
    /// Stand-in for the game's EventCombatInputStateChanged.
    /// </summary>
    public class EventCombatInputStateChanged
    {
        public SkillSelectionBhv.InputState InputState;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(SkillSelectionBhv.InputState inputState)
        {
            EventCombatInputStateChanged evt = new EventCombatInputStateChanged();
            evt.InputState = inputState;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventCombatPresentationStateChanged.
    /// </summary>
    public class EventCombatPresentationStateChanged
    {
        public CombatPresentationState m_ToState;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(CombatPresentationState toState)
        {
            EventCombatPresentationStateChanged evt = new EventCombatPresentationStateChanged();
            evt.m_ToState = toState;
            EventManager.Trigger(evt);
        }
    }
}
