// Stand-in for the game's combat queries, written from the add-on's callers.
using System.Collections.Generic;
using Assets.Code.Events;

namespace Assets.Code.Combat.Queries
{
    /// <summary>
    /// Asks the combat for the actors still to act this round, the acting one first.
    /// </summary>
    public class QueryTurnOrder
    {
        public bool m_IncludeCurrentActor;
        public readonly List<uint> m_RemainingTurnOrder = new List<uint>();

        public static QueryTurnOrder Trigger(bool includeCurrentActor)
        {
            QueryTurnOrder query = new QueryTurnOrder { m_IncludeCurrentActor = includeCurrentActor };
            EventManager.Trigger(query);
            return query;
        }
    }
}
