// Stand-in for the game's Assets.Code.Affinity.Events types, written from the add-on's callers.
using System.Collections.Generic;
using Assets.Code.Affinity;
using Assets.Code.Events;
using Assets.Code.Source;

namespace Assets.Code.Affinity.Events
{
    /// <summary>
    /// Stand-in for the game's EventAffinityConnectionLeaningChange.
    /// </summary>
    public class EventAffinityConnectionLeaningChange
    {
        public AffinityConnection m_Connection;
        public int m_LeaningChange;
        public uint? m_SouceActorGuid;
        public SourceType m_SourceType;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(AffinityConnection connection, int leaningChange, uint? souceActorGuid, SourceType sourceType)
        {
            EventAffinityConnectionLeaningChange evt = new EventAffinityConnectionLeaningChange();
            evt.m_Connection = connection;
            evt.m_LeaningChange = leaningChange;
            evt.m_SouceActorGuid = souceActorGuid;
            evt.m_SourceType = sourceType;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventAffinityRelationshipApplied.
    /// </summary>
    public class EventAffinityRelationshipApplied
    {
        public IReadOnlyList<uint> m_ActorGuids = new List<uint>();
        public string m_AffinityRelationshipId;
        public bool m_IsLoad;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(IReadOnlyList<uint> actorGuids, string affinityRelationshipId, bool isLoad)
        {
            EventAffinityRelationshipApplied evt = new EventAffinityRelationshipApplied();
            evt.m_ActorGuids = actorGuids;
            evt.m_AffinityRelationshipId = affinityRelationshipId;
            evt.m_IsLoad = isLoad;
            EventManager.Trigger(evt);
        }
    }
}
