// Stand-in for the game's Assets.Code.Buff.Events types, written from the add-on's callers.
using Assets.Code.Buff;
using Assets.Code.Events;
using Assets.Code.Source;

namespace Assets.Code.Buff.Events
{
    /// <summary>
    /// Stand-in for the game's EventBuffAdded.
    /// </summary>
    public class EventBuffAdded
    {
        public BuffDefinition Buff;
        public uint SourceId;
        public SourceType SourceType;
        public uint TargetActorGuid;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(BuffDefinition buff, uint sourceId, SourceType sourceType, uint targetActorGuid)
        {
            EventBuffAdded evt = new EventBuffAdded();
            evt.Buff = buff;
            evt.SourceId = sourceId;
            evt.SourceType = sourceType;
            evt.TargetActorGuid = targetActorGuid;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventBuffRemoved.
    /// </summary>
    public class EventBuffRemoved
    {
        public uint ActorGuid;
        public BuffDefinition Buff;
        public SourceType Source;
        public uint SourceActorGuid;
        public string SourceId;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(uint actorGuid, BuffDefinition buff, SourceType source, uint sourceActorGuid, string sourceId)
        {
            EventBuffRemoved evt = new EventBuffRemoved();
            evt.ActorGuid = actorGuid;
            evt.Buff = buff;
            evt.Source = source;
            evt.SourceActorGuid = sourceActorGuid;
            evt.SourceId = sourceId;
            EventManager.Trigger(evt);
        }
    }
}
