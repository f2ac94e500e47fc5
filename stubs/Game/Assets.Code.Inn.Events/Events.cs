// Stand-in for the game's Assets.Code.Inn.Events types, written from the add-on's callers.
using Assets.Code.Events;
using Assets.Code.Source;

namespace Assets.Code.Inn.Events
{
    /// <summary>
    /// Stand-in for the game's EventRestItemApplied.
    /// </summary>
    public class EventRestItemApplied
    {
        public uint m_ActorGuid;
        public string m_RestItemId;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(uint actorGuid, string restItemId)
        {
            EventRestItemApplied evt = new EventRestItemApplied();
            evt.m_ActorGuid = actorGuid;
            evt.m_RestItemId = restItemId;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventRestItemBlocked.
    /// </summary>
    public class EventRestItemBlocked
    {
        public uint m_ActorGuid;
        public string m_sourceId;
        public SourceType m_SourceType;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(uint actorGuid, string sourceId, SourceType sourceType)
        {
            EventRestItemBlocked evt = new EventRestItemBlocked();
            evt.m_ActorGuid = actorGuid;
            evt.m_sourceId = sourceId;
            evt.m_SourceType = sourceType;
            EventManager.Trigger(evt);
        }
    }
}
