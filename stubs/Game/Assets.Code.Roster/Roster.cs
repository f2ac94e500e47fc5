// Stand-in for the game's Assets.Code.Roster types, written from the add-on's callers.
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Actor;

namespace Assets.Code.Roster
{
    /// <summary>
    /// Stand-in for the game's RosterStatusType.
    /// </summary>
    public enum RosterStatusType
    {
        HIRE,
        PARTY
    }

    /// <summary>
    /// Stand-in for the game's RosterManager.
    /// </summary>
    public class RosterManager
    {
        public IReadOnlyList<ActorInstance> m_partyActors = new List<ActorInstance>();
        public IReadOnlyList<uint> m_replacementActorGuids = new List<uint>();

        public readonly Dictionary<RosterStatusType, List<uint>> m_actorGuids = new Dictionary<RosterStatusType, List<uint>>();

        public IReadOnlyList<uint> GetActorGuids(RosterStatusType status)
        {
            return m_actorGuids.TryGetValue(status, out List<uint> guids) ? guids : new List<uint>();
        }

        public bool GetIsActorInParty(uint actorGuid)
        {
            return GetActorGuids(RosterStatusType.PARTY).Contains(actorGuid);
        }

        public IReadOnlyList<ActorInstance> GetPartyActors()
        {
            return m_partyActors;
        }

        public IReadOnlyList<uint> GetReplacementActorGuids()
        {
            return m_replacementActorGuids;
        }
    }
}
