// Stand-in for the game's Assets.Code.Roster.Events types, written from the add-on's callers.
using Assets.Code.Events;
using Assets.Code.Roster;

namespace Assets.Code.Roster.Events
{
    /// <summary>
    /// Stand-in for the game's EventRosterConfirmParty.
    /// </summary>
    public class EventRosterConfirmParty
    {
        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger()
        {
            EventRosterConfirmParty evt = new EventRosterConfirmParty();
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventRosterEntryStatusChanged.
    /// </summary>
    public class EventRosterEntryStatusChanged
    {
        public uint m_ActorGuid;
        public RosterStatusType m_FromRosterStatus;
        public RosterStatusType m_ToRosterStatus;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(uint actorGuid, RosterStatusType fromRosterStatus, RosterStatusType toRosterStatus)
        {
            EventRosterEntryStatusChanged evt = new EventRosterEntryStatusChanged();
            evt.m_ActorGuid = actorGuid;
            evt.m_FromRosterStatus = fromRosterStatus;
            evt.m_ToRosterStatus = toRosterStatus;
            EventManager.Trigger(evt);
        }
    }
}
