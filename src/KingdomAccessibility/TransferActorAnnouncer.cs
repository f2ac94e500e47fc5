/*
 * Tracks the transfer actor chosen on the kingdom map and speaks the outcome when the set of actor
 * transfers changes. A selection stores its guid in a static field, but only after it is confirmed
 * to match the map manager's current selection. The next transfers-changed event reads and clears
 * that guid. It then either announces the actor, for a cancellation, or looks up the actor's
 * transfer destination and announces the actor at that cell. Register and Unregister are guarded
 * by a flag, and Unregister also clears the stored guid.
 */
using Assets.Code.Events;
using Assets.Code.Kingdom;
using Assets.Code.Kingdom.Events;
using Assets.Code.Utils;
using Diagnostics;
using UnityEngine;

namespace KingdomAccessibility
{
    internal static class TransferActorAnnouncer
    {
        private static bool s_RegisteredListeners;
        /// <summary>
        /// Guid from the last confirmed selection, or 0 when there is none; the next
        /// transfers-changed event consumes it whatever that event's outcome.
        /// </summary>
        private static uint s_CancelledTransferActorGuid;

        public static void Register()
        {
            if (s_RegisteredListeners)
            {
                return;
            }

            EventManager.AddListener<EventKingdomChangedSelectedTransferActor>(OnSelectedTransferActorChanged, false, -1000);
            EventManager.AddListener<EventKingdomActorTransfersChanged>(OnActorTransfersChanged, false, -1000);
            s_RegisteredListeners = true;
            ModLog.LogNotice("kingdom_accessibility_log_listeners_registered");
        }

        public static void Unregister()
        {
            if (!s_RegisteredListeners)
            {
                return;
            }

            EventManager.RemoveListener<EventKingdomChangedSelectedTransferActor>(OnSelectedTransferActorChanged);
            EventManager.RemoveListener<EventKingdomActorTransfersChanged>(OnActorTransfersChanged);
            s_CancelledTransferActorGuid = 0u;
            s_RegisteredListeners = false;
            ModLog.LogNotice("kingdom_accessibility_log_listeners_unregistered");
        }

        private static void OnSelectedTransferActorChanged(EventKingdomChangedSelectedTransferActor changedSelection)
        {
            if (changedSelection == null)
            {
                ModLog.LogError2("kingdom_accessibility_log_selection_event_missing");
                return;
            }

            // Deselection events are ignored and leave the stored guid as it is.
            if (changedSelection.m_selected)
            {
                // Rejects an event whose guid no longer matches the map manager's selection,
                // leaving the stored guid unchanged.
                if (!SingletonMonoBehaviour<KingdomBhv>.HasInstance(false) ||
                    SingletonMonoBehaviour<KingdomBhv>.Instance.KingdomMapManager == null ||
                    SingletonMonoBehaviour<KingdomBhv>.Instance.KingdomMapManager.GetSelectedTransferActorGuid() !=
                        changedSelection.m_actorGuid)
                {
                    MapCellSpeech.AnnounceError("kingdom_accessibility_log_stale_selection");
                    return;
                }

                s_CancelledTransferActorGuid = changedSelection.m_actorGuid;
                ModLog.LogNotice(string.Format(
                    "kingdom_accessibility_log_selection_pending_format",
                    s_CancelledTransferActorGuid));
            }
        }

        private static void OnActorTransfersChanged(EventKingdomActorTransfersChanged transfers)
        {
            if (transfers == null)
            {
                ModLog.LogError2("kingdom_accessibility_log_transfer_event_missing");
                return;
            }

            // Read and then cleared, so a guid serves at most one transfers event, even when that
            // event fails.
            uint cancelledActorGuid = s_CancelledTransferActorGuid;
            s_CancelledTransferActorGuid = 0u;

            // On cancellation the stored guid is announced as it is, including 0 when nothing was
            // selected.
            if (transfers.m_isCancelled)
            {
                MapCellSpeech.AnnounceActor(cancelledActorGuid);
                return;
            }

            Vector2Int destinationCoordinates = default;
            // With no stored guid, no map manager, or no transfer coordinates for that actor, an
            // error is announced instead.
            if (cancelledActorGuid == 0u ||
                !SingletonMonoBehaviour<KingdomBhv>.HasInstance(false) ||
                SingletonMonoBehaviour<KingdomBhv>.Instance.KingdomMapManager == null ||
                !SingletonMonoBehaviour<KingdomBhv>.Instance.KingdomMapManager.TryGetTransferCoordsForActor(
                    cancelledActorGuid,
                    ref destinationCoordinates))
            {
                MapCellSpeech.AnnounceError("kingdom_accessibility_log_transfer_not_cancelled");
                return;
            }

            MapCellSpeech.AnnounceActorAtCell(cancelledActorGuid, destinationCoordinates);
        }
    }
}
