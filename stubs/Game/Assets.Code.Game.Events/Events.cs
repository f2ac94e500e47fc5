// Stand-in for the game's Assets.Code.Game.Events types, written from the add-on's callers.
using Assets.Code.Events;

namespace Assets.Code.Game.Events
{
    /// <summary>
    /// Stand-in for the game's EventHospitalDiseaseTreated.
    /// </summary>
    public class EventHospitalDiseaseTreated
    {
        public uint m_ActorGuid;
        public string m_diseaseId;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(uint actorGuid, string diseaseId)
        {
            EventHospitalDiseaseTreated evt = new EventHospitalDiseaseTreated();
            evt.m_ActorGuid = actorGuid;
            evt.m_diseaseId = diseaseId;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventHospitalQuirkTreated.
    /// </summary>
    public class EventHospitalQuirkTreated
    {
        public uint m_ActorGuid;
        public bool m_IsLock;
        public string m_QuirkId;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(uint actorGuid, bool isLock, string quirkId)
        {
            EventHospitalQuirkTreated evt = new EventHospitalQuirkTreated();
            evt.m_ActorGuid = actorGuid;
            evt.m_IsLock = isLock;
            evt.m_QuirkId = quirkId;
            EventManager.Trigger(evt);
        }
    }
}
