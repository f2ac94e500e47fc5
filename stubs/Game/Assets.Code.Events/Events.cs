// Stand-in for the game's Assets.Code.Events types, written from the add-on's callers.
using Assets.Code.Affinity;
using Assets.Code.Combat;
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Source;
using Assets.Code.UI;

namespace Assets.Code.Events
{
    /// <summary>
    /// Stand-in for the game's UserReportingState.
    /// </summary>
    public enum UserReportingState
    {
        UserReport
    }

    /// <summary>
    /// Stand-in for the game's EventBattleBegin.
    /// </summary>
    public class EventBattleBegin
    {
        public BattleConfigurationData m_BattleConfiguration;
        public int m_battleIndex;
        public CombatSource m_CombatSource;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(BattleConfigurationData battleConfiguration, int battleIndex, CombatSource combatSource)
        {
            EventBattleBegin evt = new EventBattleBegin();
            evt.m_BattleConfiguration = battleConfiguration;
            evt.m_battleIndex = battleIndex;
            evt.m_CombatSource = combatSource;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventBattlePass.
    /// </summary>
    public class EventBattlePass
    {
        public uint m_ActorGuid;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(uint actorGuid)
        {
            EventBattlePass evt = new EventBattlePass();
            evt.m_ActorGuid = actorGuid;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventBattleResult.
    /// </summary>
    public class EventBattleResult
    {
        public BattleResult m_BattleResult;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(BattleResult battleResult)
        {
            EventBattleResult evt = new EventBattleResult();
            evt.m_BattleResult = battleResult;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventBattleStartRound.
    /// </summary>
    public class EventBattleStartRound
    {
        public int m_Round;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(int round)
        {
            EventBattleStartRound evt = new EventBattleStartRound();
            evt.m_Round = round;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventBattleStateChanged.
    /// </summary>
    public class EventBattleStateChanged
    {
        public uint m_CurrentActorActorGuid;
        public BattleState m_ToBattleState;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(uint currentActorActorGuid, BattleState toBattleState)
        {
            EventBattleStateChanged evt = new EventBattleStateChanged();
            evt.m_CurrentActorActorGuid = currentActorActorGuid;
            evt.m_ToBattleState = toBattleState;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventRelationshipTestShowing.
    /// </summary>
    public class EventRelationshipTestShowing
    {
        /// <summary>
        /// Values the add-on reads.
        /// </summary>
        public enum State
        {
            Revealing
        }

        public AffinityConnection affinityConnection;
        public State currentState;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(AffinityConnection affinityConnection, State currentState)
        {
            EventRelationshipTestShowing evt = new EventRelationshipTestShowing();
            evt.affinityConnection = affinityConnection;
            evt.currentState = currentState;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventSkillSelectionChanged.
    /// </summary>
    public class EventSkillSelectionChanged
    {
        public uint m_ActorGuid;
        public bool m_IsSelected;
        public bool m_IsUserInput;
        public string m_SkillId;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(uint actorGuid, bool isSelected, bool isUserInput, string skillId)
        {
            EventSkillSelectionChanged evt = new EventSkillSelectionChanged();
            evt.m_ActorGuid = actorGuid;
            evt.m_IsSelected = isSelected;
            evt.m_IsUserInput = isUserInput;
            evt.m_SkillId = skillId;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventSkillSelectionHoverChanged.
    /// </summary>
    public class EventSkillSelectionHoverChanged
    {
        public uint m_actorGuid;
        public bool m_isHovered;
        public string m_skillId;
        public SourceType m_sourceType;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(uint actorGuid, bool isHovered, string skillId, SourceType sourceType)
        {
            EventSkillSelectionHoverChanged evt = new EventSkillSelectionHoverChanged();
            evt.m_actorGuid = actorGuid;
            evt.m_isHovered = isHovered;
            evt.m_skillId = skillId;
            evt.m_sourceType = sourceType;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventSkillTargetSelected.
    /// </summary>
    public class EventSkillTargetSelected
    {
        public uint m_ActorGuid;
        public string SkillId;
        public uint TargetGuid;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(uint actorGuid, string skillId, uint targetGuid)
        {
            EventSkillTargetSelected evt = new EventSkillTargetSelected();
            evt.m_ActorGuid = actorGuid;
            evt.SkillId = skillId;
            evt.TargetGuid = targetGuid;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventStressDamage.
    /// </summary>
    public class EventStressDamage
    {
        public uint m_ActorGuid;
        public float m_StressDamageAmount;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(uint actorGuid, float stressDamageAmount)
        {
            EventStressDamage evt = new EventStressDamage();
            evt.m_ActorGuid = actorGuid;
            evt.m_StressDamageAmount = stressDamageAmount;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventStressHeal.
    /// </summary>
    public class EventStressHeal
    {
        public uint m_ActorGuid;
        public SourceType m_SourceType;
        public float m_StressHealAmount;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(uint actorGuid, SourceType sourceType, float stressHealAmount)
        {
            EventStressHeal evt = new EventStressHeal();
            evt.m_ActorGuid = actorGuid;
            evt.m_SourceType = sourceType;
            evt.m_StressHealAmount = stressHealAmount;
            EventManager.Trigger(evt);
        }
    }
}
