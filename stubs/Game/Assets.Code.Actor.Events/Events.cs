// Stand-in for the game's Assets.Code.Actor.Events types, written from the add-on's callers.
using Assets.Code.Events;
using Assets.Code.Source;

namespace Assets.Code.Actor.Events
{
    /// <summary>
    /// Stand-in for the game's EventActorHealthDamage.
    /// </summary>
    public class EventActorHealthDamage
    {
        public uint m_ActorGuid;
        public bool m_HasDisplayed;
        public float m_HealthDamage;
        public SourceType m_SourceType;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(uint actorGuid, bool hasDisplayed, float healthDamage, SourceType sourceType)
        {
            EventActorHealthDamage evt = new EventActorHealthDamage();
            evt.m_ActorGuid = actorGuid;
            evt.m_HasDisplayed = hasDisplayed;
            evt.m_HealthDamage = healthDamage;
            evt.m_SourceType = sourceType;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventActorHealthHeal.
    /// </summary>
    public class EventActorHealthHeal
    {
        public uint m_ActorGuid;
        public bool m_HasDisplayed;
        public float m_HealthHeal;
        public SourceType m_SourceType;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(uint actorGuid, bool hasDisplayed, float healthHeal, SourceType sourceType)
        {
            EventActorHealthHeal evt = new EventActorHealthHeal();
            evt.m_ActorGuid = actorGuid;
            evt.m_HasDisplayed = hasDisplayed;
            evt.m_HealthHeal = healthHeal;
            evt.m_SourceType = sourceType;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventActorOverstress.
    /// </summary>
    public class EventActorOverstress
    {
        public uint m_ActorGuid;
        public OverstressDefinition m_OverstressDefinition;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(uint actorGuid, OverstressDefinition overstressDefinition)
        {
            EventActorOverstress evt = new EventActorOverstress();
            evt.m_ActorGuid = actorGuid;
            evt.m_OverstressDefinition = overstressDefinition;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventActorResist.
    /// </summary>
    public class EventActorResist
    {
        public bool m_IsAlwaysResist;
        public bool m_IsPopTextValid;
        public string m_ResistId;
        public uint m_TargetActorGuid;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(bool isAlwaysResist, bool isPopTextValid, string resistId, uint targetActorGuid)
        {
            EventActorResist evt = new EventActorResist();
            evt.m_IsAlwaysResist = isAlwaysResist;
            evt.m_IsPopTextValid = isPopTextValid;
            evt.m_ResistId = resistId;
            evt.m_TargetActorGuid = targetActorGuid;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventActorSelectionHoverChanged.
    /// </summary>
    public class EventActorSelectionHoverChanged
    {
        public ActorBhv m_ActorBhv;
        public bool m_IsHovered;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(ActorBhv actorBhv, bool isHovered)
        {
            EventActorSelectionHoverChanged evt = new EventActorSelectionHoverChanged();
            evt.m_ActorBhv = actorBhv;
            evt.m_IsHovered = isHovered;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventActorSurviveDeathsDoor.
    /// </summary>
    public class EventActorSurviveDeathsDoor
    {
        public uint m_ActorGuid;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(uint actorGuid)
        {
            EventActorSurviveDeathsDoor evt = new EventActorSurviveDeathsDoor();
            evt.m_ActorGuid = actorGuid;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventCombatActorDeath.
    /// </summary>
    public class EventCombatActorDeath
    {
        public ActorBhv m_combatActor;
        public string m_dyingActorDataId;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(ActorBhv combatActor, string dyingActorDataId)
        {
            EventCombatActorDeath evt = new EventCombatActorDeath();
            evt.m_combatActor = combatActor;
            evt.m_dyingActorDataId = dyingActorDataId;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventHospitalHealActor.
    /// </summary>
    public class EventHospitalHealActor
    {
        public uint m_actorGuid;
        public bool m_isFullHeal;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(uint actorGuid, bool isFullHeal)
        {
            EventHospitalHealActor evt = new EventHospitalHealActor();
            evt.m_actorGuid = actorGuid;
            evt.m_isFullHeal = isFullHeal;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventRosterReplacementActorAddedToParty.
    /// </summary>
    public class EventRosterReplacementActorAddedToParty
    {
        public uint m_ReplacementActorGuid;
        public uint m_ReplacingActorGuid;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(uint replacementActorGuid, uint replacingActorGuid)
        {
            EventRosterReplacementActorAddedToParty evt = new EventRosterReplacementActorAddedToParty();
            evt.m_ReplacementActorGuid = replacementActorGuid;
            evt.m_ReplacingActorGuid = replacingActorGuid;
            EventManager.Trigger(evt);
        }
    }
}
