// Stand-in for the game's Assets.Code.Combat.Presentation.Queries types, written from the add-on's callers.
using Assets.Code.Events;

namespace Assets.Code.Combat.Presentation.Queries
{
    /// <summary>
    /// Stand-in for the game's QueryIsCombatPresenting.
    /// </summary>
    public class QueryIsCombatPresenting
    {
        public bool m_IsCombatPresenting;

        public static QueryIsCombatPresenting Trigger()
        {
            QueryIsCombatPresenting query = new QueryIsCombatPresenting();
            EventManager.Trigger(query);
            return query;
        }
    }
}
