/*
 * Speaks kingdom-map state changes by listening to six game events: map opened or closed, day
 * changed, coach travel scheduled, coach arrived, treasure collected and actor transferred. Each
 * handler builds its text through the Try helpers, which look up localized strings, format them
 * and pass them through TextSanitizer.ForLog. The handler then either hands a log message and the
 * spoken text to Announce, or calls HandleGameplayEventFailure, which logs an error and speaks a
 * generic unavailable message. Multi-part messages are joined with a localized separator, with a
 * fallback when that string is missing, and a static flag keeps Register and Unregister from
 * acting twice.
 */
using System.Collections.Generic;
using App.Text;
using Assets.Code.Actor;
using Assets.Code.Events;
using Assets.Code.Item;
using Assets.Code.Kingdom;
using Assets.Code.Kingdom.Events;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Loot;
using Assets.Code.Resource;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Diagnostics;

namespace KingdomAccessibility
{
    internal static class KingdomEventAnnouncer
    {
        /// <summary>
        /// Listener priority passed when subscribing; the same value is used for all six events.
        /// </summary>
        private const int ANNOUNCEMENT_PRIORITY = -1000;
        /// <summary>
        /// True between a completed Register and the next Unregister. It prevents double
        /// subscription and the removal of listeners that were never added.
        /// </summary>
        private static bool s_RegisteredKingdomMapStateListeners;

        public static void Register()
        {
            if (s_RegisteredKingdomMapStateListeners)
            {
                return;
            }

            EventManager.AddListener<EventKingdomMapOpenChange>(OnKingdomMapOpenChanged, false, ANNOUNCEMENT_PRIORITY);
            EventManager.AddListener<EventKingdomDayChanged>(OnKingdomDayChanged, false, ANNOUNCEMENT_PRIORITY);
            EventManager.AddListener<EventKingdomStageCoachTravelScheduled>(OnStageCoachTravelScheduled, false, ANNOUNCEMENT_PRIORITY);
            EventManager.AddListener<EventKingdomStageCoachCoordinatesChanged>(OnStageCoachCoordinatesChanged, false, ANNOUNCEMENT_PRIORITY);
            EventManager.AddListener<EventKingdomTreasureCollected>(OnTreasureCollected, false, ANNOUNCEMENT_PRIORITY);
            EventManager.AddListener<EventKingdomActorTransferApplied>(OnActorTransferApplied, false, ANNOUNCEMENT_PRIORITY);
            // Set only after all six listeners are added.
            s_RegisteredKingdomMapStateListeners = true;
            ModLog.LogNotice("kingdom_accessibility_log_state_listeners_registered");
        }

        public static void Unregister()
        {
            if (!s_RegisteredKingdomMapStateListeners)
            {
                return;
            }

            EventManager.RemoveListener<EventKingdomMapOpenChange>(OnKingdomMapOpenChanged);
            EventManager.RemoveListener<EventKingdomDayChanged>(OnKingdomDayChanged);
            EventManager.RemoveListener<EventKingdomStageCoachTravelScheduled>(OnStageCoachTravelScheduled);
            EventManager.RemoveListener<EventKingdomStageCoachCoordinatesChanged>(OnStageCoachCoordinatesChanged);
            EventManager.RemoveListener<EventKingdomTreasureCollected>(OnTreasureCollected);
            EventManager.RemoveListener<EventKingdomActorTransferApplied>(OnActorTransferApplied);
            s_RegisteredKingdomMapStateListeners = false;
            ModLog.LogNotice("kingdom_accessibility_log_state_listeners_unregistered");
        }

        /// <summary>
        /// Closing the map speaks a fixed message. Opening needs the presentation, the kingdom
        /// behaviour with its managers, the route title, the kingdom title and the formatted day.
        /// These are checked in that order with short-circuiting, so the first missing piece aborts
        /// with a failure and skips the later lookups.
        /// </summary>
        private static void OnKingdomMapOpenChanged(EventKingdomMapOpenChange change)
        {
            if (change == null)
            {
                HandleGameplayEventFailure("kingdom_accessibility_log_map_open_event_missing");
                return;
            }

            if (!change.IsMapOpen)
            {
                Announce(
                    "kingdom_accessibility_log_map_closed",
                    Loc.Get("kingdom_accessibility_route_closed"));
                return;
            }

            if (change.KingdomPresentation == null ||
                !TryGetKingdomBehaviour(out KingdomBhv kingdomBhv) ||
                !TryLookup("kingdom_accessibility_route_title", out string routeTitle) ||
                !TryGetKingdomTitle(kingdomBhv, out string kingdomTitle) ||
                !TryFormat(
                    "kingdom_accessibility_day_format",
                    kingdomBhv.KingdomManager.Day,
                    out string dayText))
            {
                HandleGameplayEventFailure("kingdom_accessibility_log_map_open_context_failed");
                return;
            }

            // Joins the route title, kingdom title and day with the separator.
            string routeAnnouncement = BuildRouteAnnouncement(
                routeTitle,
                kingdomTitle,
                dayText);
            // A blank joined result is treated as a failure.
            if (string.IsNullOrWhiteSpace(routeAnnouncement))
            {
                HandleGameplayEventFailure("kingdom_accessibility_log_map_open_context_failed");
                return;
            }

            Announce("kingdom_accessibility_route_opened", routeAnnouncement);
        }

        /// <summary>
        /// Only the current day is spoken; both the previous and the current day go into the log
        /// message.
        /// </summary>
        private static void OnKingdomDayChanged(EventKingdomDayChanged change)
        {
            if (change == null || !TryFormat("kingdom_accessibility_day_format", change.m_CurrentDay, out string currentDayText))
            {
                HandleGameplayEventFailure("kingdom_accessibility_log_day_event_failed");
                return;
            }

            Announce(
                string.Format(
                    "kingdom_accessibility_log_day_changed_format",
                    change.m_PreviousDay,
                    change.m_CurrentDay),
                currentDayText);
        }

        /// <summary>
        /// The destination cell description is formatted into the forecast text. For fast travel,
        /// the fast-travel phrase is placed before it, joined by the separator, and a missing
        /// phrase aborts the announcement.
        /// </summary>
        private static void OnStageCoachTravelScheduled(EventKingdomStageCoachTravelScheduled change)
        {
            if (change == null || !MapCellSpeech.TryDescribeCell(change.m_coordinates, out string destinationText) ||
                !TryFormat("kingdom_accessibility_coach_forecast_destination_format", destinationText, out string forecastText))
            {
                HandleGameplayEventFailure("kingdom_accessibility_log_coach_forecast_failed");
                return;
            }

            string remainder = forecastText;
            if (change.m_isFastTravel)
            {
                if (!TryLookup("kingdom_accessibility_route_fast_travel_announced", out string fastTravelText))
                {
                    HandleGameplayEventFailure("kingdom_accessibility_log_coach_fast_travel_failed");
                    return;
                }

                remainder = BuildRouteAnnouncement(fastTravelText, forecastText);
            }

            Announce(
                string.Format(
                    "kingdom_accessibility_log_coach_scheduled_format",
                    change.m_coordinates,
                    change.m_isFastTravel),
                remainder);
        }

        /// <summary>
        /// Speaks the coach's new position; both the old and the new coordinates are only logged.
        /// </summary>
        private static void OnStageCoachCoordinatesChanged(EventKingdomStageCoachCoordinatesChanged change)
        {
            if (change == null || !MapCellSpeech.TryDescribeCell(change.m_NewStageCoachCoordinates, out string newDestinationText) ||
                !TryFormat("kingdom_accessibility_coach_arrival_destination_format", newDestinationText, out string arrivalText))
            {
                HandleGameplayEventFailure("kingdom_accessibility_log_coach_arrival_failed");
                return;
            }

            Announce(
                string.Format(
                    "kingdom_accessibility_log_coach_arrived_log_format",
                    change.m_PreviousStageCoachCoordinates,
                    change.m_NewStageCoachCoordinates),
                arrivalText);
        }

        /// <summary>
        /// Needs a known actor name and a describable destination cell; the source coordinates
        /// appear only in the log.
        /// </summary>
        private static void OnActorTransferApplied(EventKingdomActorTransferApplied change)
        {
            if (change == null || !TryGetKnownActorName(change.m_ActorGuid, out string actorName) ||
                !MapCellSpeech.TryDescribeCell(change.m_DestinationCoordinates, out string destinationText))
            {
                HandleGameplayEventFailure("kingdom_accessibility_log_transfer_state_failed");
                return;
            }

            string announcement = Loc.Get(
                "kingdom_accessibility_transfer_applied_format",
                actorName, destinationText);
            Announce(
                string.Format(
                    "kingdom_accessibility_log_transfer_applied_format",
                    change.m_ActorGuid,
                    change.m_SourceCoordinates,
                    change.m_DestinationCoordinates),
                announcement);
        }

        /// <summary>
        /// Loot is read from the current map cell rather than from the event. That cell must
        /// therefore be a chest container with collect results, and an item definition library must
        /// exist.
        /// </summary>
        private static void OnTreasureCollected(EventKingdomTreasureCollected collection)
        {
            if (collection == null ||
                !TryGetKingdomBehaviour(out KingdomBhv kingdomBhv) ||
                !(kingdomBhv.KingdomMapManager.GetCurrentMapCell() is KingdomMapCellInnContainer chest) ||
                chest.TreasureInstance?.LootCollectResults == null ||
                !SingletonMonoBehaviour<Library<string, ItemDefinition>>.TryGetInstance(out Library<string, ItemDefinition> itemLibrary))
            {
                HandleGameplayEventFailure("kingdom_accessibility_log_treasure_context_failed");
                return;
            }

            var itemTitles = new List<string>();
            // A null result or an unknown item id aborts the whole announcement rather than
            // skipping that reward, so a partial list is never spoken.
            foreach (LootCollectResult lootResult in chest.TreasureInstance.LootCollectResults)
            {
                if (lootResult == null)
                {
                    HandleGameplayEventFailure("kingdom_accessibility_log_treasure_reward_missing");
                    return;
                }

                foreach (Reward<LootType> reward in lootResult.GetLootRewardsList())
                {
                    ItemDefinition item = itemLibrary.GetLibraryElement(reward.m_id);
                    if (item == null)
                    {
                        HandleGameplayEventFailure("kingdom_accessibility_log_treasure_item_missing" + reward.m_id);
                        return;
                    }

                    // Each reward adds one title built from its item definition and quantity.
                    itemTitles.Add(ItemDescription.GetTitle(item, reward.m_qty));
                }
            }

            string rewardText = Dd2Accessibility.UI.KingdomMapCellSpeechContent.Build(itemTitles, GetSeparator());
            // A blank joined reward text, or a failed format, counts as a failure.
            if (string.IsNullOrWhiteSpace(rewardText) ||
                !TryFormat("kingdom_accessibility_treasure_opened_format", rewardText, out string announcement))
            {
                HandleGameplayEventFailure("kingdom_accessibility_log_treasure_announcement_failed");
                return;
            }

            Announce(
                string.Format(
                    "kingdom_accessibility_log_treasure_announced_format",
                    chest.Coordinates),
                announcement);
        }

        /// <summary>
        /// True only when the singleton exists and its kingdom manager, map manager and map are all
        /// set; the out value can be non-null even when false is returned.
        /// </summary>
        private static bool TryGetKingdomBehaviour(out KingdomBhv kingdomBhv)
        {
            kingdomBhv = null;
            if (!SingletonMonoBehaviour<KingdomBhv>.HasInstance(false))
            {
                return false;
            }

            kingdomBhv = SingletonMonoBehaviour<KingdomBhv>.Instance;
            return kingdomBhv.KingdomManager != null &&
                kingdomBhv.KingdomMapManager != null &&
                kingdomBhv.KingdomMapManager.KingdomMap != null;
        }

        /// <summary>
        /// The cast to UnityEngine.Object makes the null test use Unity's equality, so a destroyed
        /// root counts as missing. The map root gives a kingdom id, the map resource database gives
        /// the resource, and the resource's title id is then looked up. Any missing link returns
        /// false.
        /// </summary>
        private static bool TryGetKingdomTitle(KingdomBhv kingdomBhv, out string title)
        {
            title = string.Empty;
            string kingdomId = (UnityEngine.Object)kingdomBhv.KingdomMapManager.KingdomMapRoot == null ? string.Empty :
                kingdomBhv.KingdomMapManager.KingdomMapRoot.KingdomID;
            ResourceDatabaseKingdomMap database = Singleton<ResourceDatabaseKingdomMap>.Instance;
            ResourceKingdomMap resource = string.IsNullOrWhiteSpace(kingdomId) || database == null ?
                null : database.GetResource(kingdomId);
            return resource != null && TryLookup(resource.TitleLocId, out title);
        }

        /// <summary>
        /// Falls back to the class name when the actor's own name is blank. A guid of 0, a missing
        /// library or a missing actor returns false.
        /// </summary>
        private static bool TryGetKnownActorName(uint actorGuid, out string text)
        {
            text = string.Empty;
            if (actorGuid == 0 ||
                !SingletonMonoBehaviour<Library<uint, ActorInstance>>.TryGetInstance(out Library<uint, ActorInstance> actorLibrary))
            {
                return false;
            }

            ActorInstance actor = actorLibrary.GetLibraryElement(actorGuid);
            if (actor == null)
            {
                return false;
            }

            text = TextSanitizer.ForLog(actor.ActorName);
            if (string.IsNullOrWhiteSpace(text))
            {
                text = TextSanitizer.ForLog(ActorDescription.GetClassName(actor));
            }

            return !string.IsNullOrWhiteSpace(text);
        }

        /// <summary>
        /// A blank id, no Localization instance or a blank sanitized result all return false with
        /// empty text.
        /// </summary>
        private static bool TryLookup(string stringId, out string text)
        {
            text = string.Empty;
            if (string.IsNullOrWhiteSpace(stringId) || !Singleton<Localization>.HasInstance())
            {
                return false;
            }

            text = TextSanitizer.ForLog(Singleton<Localization>.Instance.TryGetString(stringId));
            return !string.IsNullOrWhiteSpace(text);
        }

        /// <summary>
        /// Formats one value into a localized format string. Example: a format whose only
        /// placeholder is {0}, with value 3, gives that text with 3 in place of {0}.
        /// </summary>
        private static bool TryFormat(string stringId, object value, out string text)
        {
            text = string.Empty;
            if (!TryLookup(stringId, out string format))
            {
                return false;
            }

            text = TextSanitizer.ForLog(string.Format(format, value));
            return !string.IsNullOrWhiteSpace(text);
        }

        private static string BuildRouteAnnouncement(params string[] parts)
        {
            return Dd2Accessibility.UI.KingdomMapCellSpeechContent.Build(parts, GetSeparator());
        }

        /// <summary>
        /// Uses the localized separator when it exists, and otherwise the StringTable fallback.
        /// </summary>
        private static string GetSeparator()
        {
            if (!TryLookup("kingdom_map_cell_description_separator", out string separator))
            {
                return StringTable.CachedText184();
            }

            return separator;
        }

        /// <summary>
        /// Sanitizes the spoken text once. A blank result becomes a failure whose diagnostic is the
        /// log message with a suffix appended.
        /// </summary>
        private static void Announce(string logMessage, string spokenText)
        {
            string trimmedText = TextSanitizer.ForLog(spokenText);
            if (string.IsNullOrWhiteSpace(trimmedText))
            {
                HandleGameplayEventFailure(logMessage + "kingdom_accessibility_log_announcement_empty_suffix");
                return;
            }

            ModLog.LogNotice(string.Format(
                "kingdom_accessibility_log_announcement_format",
                logMessage,
                TextSanitizer.ForLog(trimmedText)));
            ScreenReaderService.Say(trimmedText);
        }

        /// <summary>
        /// Shared failure path for every handler, so the player hears a generic message instead of
        /// silence.
        /// </summary>
        private static void HandleGameplayEventFailure(string diagnostic)
        {
            ModLog.LogError2("kingdom_accessibility_log_lookup_failed" + diagnostic);
            ScreenReaderService.Say(Loc.Get("kingdom_accessibility_text_unavailable"));
        }
    }
}
