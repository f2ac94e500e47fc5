// Stand-in for the game's Assets.Code.Actor.Queries types, written from the add-on's callers.
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Events;

namespace Assets.Code.Actor.Queries
{
    /// <summary>
    /// Stand-in for the game's QueryTeamActors.
    /// </summary>
    public class QueryTeamActors
    {
        public ActorTeamType m_TeamType;
        public bool m_IsLivingOnly;
        public readonly List<uint> m_TeamActorGuids = new List<uint>();

        public static QueryTeamActors Trigger(ActorTeamType teamType, bool isLivingOnly)
        {
            QueryTeamActors query = new QueryTeamActors { m_TeamType = teamType, m_IsLivingOnly = isLivingOnly };
            EventManager.Trigger(query);
            return query;
        }
    }
}
