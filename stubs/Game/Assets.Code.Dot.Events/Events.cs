// Stand-in for the game's Assets.Code.Dot.Events types, written from the add-on's callers.
using Assets.Code.Actor;
using Assets.Code.Dot;
using Assets.Code.Effect;
using Assets.Code.Events;
using Assets.Code.Source;

namespace Assets.Code.Dot.Events
{
    /// <summary>
    /// Stand-in for the game's EventDotAdded.
    /// </summary>
    public class EventDotAdded
    {
        public ActorInstance m_Actor;
        public DotDefinition m_DotDefinition;
        public SourceType m_SourceType;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(ActorInstance actor, DotDefinition dotDefinition, SourceType sourceType)
        {
            EventDotAdded evt = new EventDotAdded();
            evt.m_Actor = actor;
            evt.m_DotDefinition = dotDefinition;
            evt.m_SourceType = sourceType;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventDotApplied.
    /// </summary>
    public class EventDotApplied
    {
        public uint m_actorGuid;
        public string m_dotType;
        public EffectApplyCombinedResult m_effectApplyCombinedResult;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(uint actorGuid, string dotType, EffectApplyCombinedResult effectApplyCombinedResult)
        {
            EventDotApplied evt = new EventDotApplied();
            evt.m_actorGuid = actorGuid;
            evt.m_dotType = dotType;
            evt.m_effectApplyCombinedResult = effectApplyCombinedResult;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventDotRemoved.
    /// </summary>
    public class EventDotRemoved
    {
        public ActorInstance Actor;
        public DotDefinition Dot;
        public SourceType Source;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(ActorInstance actor, DotDefinition dot, SourceType source)
        {
            EventDotRemoved evt = new EventDotRemoved();
            evt.Actor = actor;
            evt.Dot = dot;
            evt.Source = source;
            EventManager.Trigger(evt);
        }
    }
}
