// Stand-in for the game's Assets.Code.Kingdom.Events types, written from the add-on's callers.
using System.Runtime.CompilerServices;
using UnityEngine;
using Assets.Code.Events;
using Assets.Code.Kingdom.Presentation;

namespace Assets.Code.Kingdom.Events
{
    /// <summary>
    /// Stand-in for the game's EventKingdomActorTransferApplied.
    /// </summary>
    public class EventKingdomActorTransferApplied
    {
        public uint m_ActorGuid;
        public Vector2Int m_DestinationCoordinates;
        public Vector2Int m_SourceCoordinates;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(uint actorGuid, Vector2Int destinationCoordinates, Vector2Int sourceCoordinates)
        {
            EventKingdomActorTransferApplied evt = new EventKingdomActorTransferApplied();
            evt.m_ActorGuid = actorGuid;
            evt.m_DestinationCoordinates = destinationCoordinates;
            evt.m_SourceCoordinates = sourceCoordinates;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventKingdomActorTransfersChanged.
    /// </summary>
    public class EventKingdomActorTransfersChanged
    {
        public bool m_isCancelled;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(bool isCancelled)
        {
            EventKingdomActorTransfersChanged evt = new EventKingdomActorTransfersChanged();
            evt.m_isCancelled = isCancelled;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventKingdomChangedSelectedTransferActor.
    /// </summary>
    public class EventKingdomChangedSelectedTransferActor
    {
        public uint m_actorGuid;
        public bool m_selected;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(uint actorGuid, bool selected)
        {
            EventKingdomChangedSelectedTransferActor evt = new EventKingdomChangedSelectedTransferActor();
            evt.m_actorGuid = actorGuid;
            evt.m_selected = selected;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventKingdomDayChanged.
    /// </summary>
    public class EventKingdomDayChanged
    {
        public int m_CurrentDay;
        public int m_PreviousDay;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(int currentDay, int previousDay)
        {
            EventKingdomDayChanged evt = new EventKingdomDayChanged();
            evt.m_CurrentDay = currentDay;
            evt.m_PreviousDay = previousDay;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventKingdomMapOpenChange.
    /// </summary>
    public class EventKingdomMapOpenChange
    {
        public bool IsMapOpen;
        public KingdomPresentationBhv KingdomPresentation;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Trigger(bool isMapOpen, KingdomPresentationBhv kingdomPresentation)
        {
            EventKingdomMapOpenChange evt = new EventKingdomMapOpenChange();
            evt.IsMapOpen = isMapOpen;
            evt.KingdomPresentation = kingdomPresentation;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventKingdomStageCoachCoordinatesChanged.
    /// </summary>
    public class EventKingdomStageCoachCoordinatesChanged
    {
        public Vector2Int m_NewStageCoachCoordinates;
        public Vector2Int m_PreviousStageCoachCoordinates;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(Vector2Int newStageCoachCoordinates, Vector2Int previousStageCoachCoordinates)
        {
            EventKingdomStageCoachCoordinatesChanged evt = new EventKingdomStageCoachCoordinatesChanged();
            evt.m_NewStageCoachCoordinates = newStageCoachCoordinates;
            evt.m_PreviousStageCoachCoordinates = previousStageCoachCoordinates;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventKingdomStageCoachTravelScheduled.
    /// </summary>
    public class EventKingdomStageCoachTravelScheduled
    {
        public Vector2Int m_coordinates;
        public bool m_isFastTravel;

        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger(Vector2Int coordinates, bool isFastTravel)
        {
            EventKingdomStageCoachTravelScheduled evt = new EventKingdomStageCoachTravelScheduled();
            evt.m_coordinates = coordinates;
            evt.m_isFastTravel = isFastTravel;
            EventManager.Trigger(evt);
        }
    }

    /// <summary>
    /// Stand-in for the game's EventKingdomTreasureCollected.
    /// </summary>
    public class EventKingdomTreasureCollected
    {
        /// <summary>
        /// Raises the event to every listener registered with EventManager.
        /// </summary>
        public static void Trigger()
        {
            EventKingdomTreasureCollected evt = new EventKingdomTreasureCollected();
            EventManager.Trigger(evt);
        }
    }
}
