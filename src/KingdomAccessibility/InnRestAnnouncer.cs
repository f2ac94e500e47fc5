/*
 * Speaks rest events in the inn for a screen reader: inventory item selection, a rest item applied
 * to a hero, a blocked rest item, affinity leaning changes caused by rest items, and barks whose
 * key starts with a fixed prefix. The four event listeners are added and removed together, and
 * removing them also forgets the two remembered strings. The item name saved on selection is the
 * only name used for blocked events and the fallback name for applied ones. Announce builds a key
 * from each event's fields and stays silent when the key equals the previous one. CanAnnounceHover
 * is a separate gate that decides whether hover speech may run here.
 */
using System;
using App.Text;
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Affinity.Events;
using Assets.Code.Bark;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inn.Events;
using Assets.Code.Inn.Presentation;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Library;
using Assets.Code.Source;
using Assets.Code.UI;
using Assets.Code.UI.Items;
using Assets.Code.Utils;
using AltarAccessibility;
using Diagnostics;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Dd2Accessibility.UI;
using UnityEngine;

namespace KingdomAccessibility
{
    internal static class InnRestAnnouncer
    {
        private const string BarkTextKey = "bark_text";
        private const string BarkItemPrefix = "bark_item_";

        /// <summary>
        /// Only the most recent key is kept. The sequence A, A is spoken once, but A, B, A is
        /// spoken three times.
        /// </summary>
        private static string lastAnnouncementKey;
        private static string lastSelectedItemName;

        public static void SubscribeListeners()
        {
            EventManager.AddListener<EventInventoryItemSelected>(OnInventoryItemSelected, false);
            EventManager.AddListener<EventRestItemApplied>(OnRestItemApplied, false);
            EventManager.AddListener<EventRestItemBlocked>(OnRestItemBlocked, false);
            EventManager.AddListener<EventAffinityConnectionLeaningChange>(OnLeaningChanged, false);
        }

        public static void UnsubscribeListeners()
        {
            EventManager.RemoveListener<EventInventoryItemSelected>(OnInventoryItemSelected);
            EventManager.RemoveListener<EventRestItemApplied>(OnRestItemApplied);
            EventManager.RemoveListener<EventRestItemBlocked>(OnRestItemBlocked);
            EventManager.RemoveListener<EventAffinityConnectionLeaningChange>(OnLeaningChanged);
            lastAnnouncementKey = null;
            lastSelectedItemName = null;
        }

        /// <summary>
        /// Refuses while a confirmation dialog or an inn sub-screen is open. Otherwise it allows
        /// targets in inn mode that are inside a rest slot or an inventory element.
        /// </summary>
        public static bool CanAnnounceHover(GameObject target)
        {
            if (ConfirmationDialogTracker.HasActiveDialog)
            {
                return false;
            }

            if (HasActiveSubScreens())
            {
                return false;
            }

            return IsInInn() && (SlotSpeech.IsInsideRestSlot(target) || IsInventoryElement(target));
        }

        /// <summary>
        /// Runs only in the inn, for bark-sourced barks whose data-context key starts with the
        /// prefix. It speaks directly rather than through Announce, so repeated barks are never
        /// deduplicated. Blank bark text or a blank actor name speaks a failure instead.
        /// </summary>
        public static void OnBarkPlayed(BarkInstanceBhv bark, uint actorGuid, SourceType sourceType, string text)
        {
            if (!IsInInn() || sourceType != SourceType.BARK || bark == null || bark.DataContext == null)
            {
                return;
            }

            string barkKey = bark.DataContext.GetStringValue(StringTable.JI());
            if (string.IsNullOrWhiteSpace(barkKey) || !barkKey.StartsWith(StringTable.vM(), StringComparison.Ordinal))
            {
                return;
            }

            string barkText = TextSanitizer.ForLog(text);
            string actorName = ActorNameFormatter.GetActorDescriptionById(actorGuid, StringTable.vm());
            if (string.IsNullOrWhiteSpace(barkText) || string.IsNullOrWhiteSpace(actorName))
            {
                ReportFailure(string.Format(StringTable.vN(), actorGuid, barkKey), StringTable.vn());
                return;
            }

            string message = Loc.Get(StringTable.vO(), actorName, barkText);
            ModLog.LogNotice(string.Format(StringTable.vo(), actorGuid, barkKey, TextSanitizer.ForLog(message)));
            ScreenReaderService.Say(message);
        }

        private static bool HasActiveSubScreens()
        {
            return InnPresentationBhv.HasInstance(false) && InnPresentationBhv.Instance.HasSubScreensActive();
        }

        private static bool IsInventoryElement(GameObject target)
        {
            if (target == null)
            {
                return false;
            }

            // Inactive parents are searched too, so elements under hidden containers still count.
            return target.GetComponentInParent<PlayerInventoryItemBhv>(true) != null || target.GetComponentInParent<InventoryFilterBhv>(true) != null;
        }

        private static void OnInventoryItemSelected(EventInventoryItemSelected evt)
        {
            if (!IsInInn() || evt == null)
            {
                return;
            }

            PlayerInventoryItemBhv itemBhv = evt.m_itemBhv as PlayerInventoryItemBhv;
            if (itemBhv == null)
            {
                return;
            }

            IReadOnlyItemInstance item = itemBhv.Item;
            // Only valid items whose definition is marked as used in the inn are announced.
            if (!ItemUtils.IsValid(item) || !item.GetItemDefinition().m_usedInInn)
            {
                return;
            }

            string itemName = SlotSpeech.GetItemName(item);
            if (string.IsNullOrWhiteSpace(itemName))
            {
                return;
            }

            // The name is remembered even when Announce later suppresses a repeat. The key uses
            // the definition ID, so selecting the same item twice in a row is spoken once.
            lastSelectedItemName = itemName;
            Announce(StringTable.vP() + item.GetItemDefinition().m_id, Loc.Get(StringTable.vp(), itemName));
        }

        private static void OnRestItemApplied(EventRestItemApplied evt)
        {
            if (!IsInInn() || evt == null)
            {
                return;
            }

            // Both names are required. If either is missing, the resolvers log a warning and
            // nothing is spoken.
            string actorName = ResolveActorName(evt.m_ActorGuid, StringTable.vQ());
            string itemName = ResolveRestItemName(evt.m_RestItemId);
            if (string.IsNullOrWhiteSpace(actorName) || string.IsNullOrWhiteSpace(itemName))
            {
                return;
            }

            // The key pairs the actor GUID with the item ID, so applying the same item to the same
            // hero twice in a row is spoken once.
            Announce(StringTable.vq() + evt.m_ActorGuid + StringTable.Text676() + evt.m_RestItemId, Loc.Get(StringTable.vQ(), itemName, actorName));
        }

        private static void OnRestItemBlocked(EventRestItemBlocked evt)
        {
            if (!IsInInn() || evt == null)
            {
                return;
            }

            string actorName = ResolveActorName(evt.m_ActorGuid, StringTable.vR());
            // Blocked events supply no item name here, so the last selected name is used. If
            // nothing has been selected since subscribing, the event stays silent.
            string itemName = lastSelectedItemName;
            if (string.IsNullOrWhiteSpace(actorName) || string.IsNullOrWhiteSpace(itemName))
            {
                return;
            }

            Announce(StringTable.vr() + evt.m_ActorGuid + StringTable.Text676() + itemName + StringTable.Text676() + evt.m_SourceType + StringTable.Text676() + evt.m_sourceId, Loc.Get(StringTable.vR(), actorName, itemName));
        }

        private static void OnLeaningChanged(EventAffinityConnectionLeaningChange evt)
        {
            // Only changes that come from rest items and are nonzero are announced.
            if (!IsInInn() || evt == null || evt.m_SourceType != SourceType.REST_ITEM || evt.m_LeaningChange == 0)
            {
                return;
            }

            // The connection must have exactly two actors. Any other count speaks a failure.
            if (evt.m_Connection == null || evt.m_Connection.ActorGuids.Count != 2)
            {
                ReportFailure(StringTable.vS(), StringTable.vs());
                return;
            }

            uint firstGuid = evt.m_Connection.ActorGuids[0];
            uint secondGuid = evt.m_Connection.ActorGuids[1];
            string firstName = ActorNameFormatter.GetActorDescriptionById(firstGuid, StringTable.vT());
            string secondName = ActorNameFormatter.GetActorDescriptionById(secondGuid, StringTable.vt());
            int leaning = evt.m_Connection.GetLeaning();
            int leaningMax = evt.m_Connection.GetLeaningMax();
            // A blank name or a maximum leaning of zero or less is rejected with a spoken failure.
            if (string.IsNullOrWhiteSpace(firstName) || string.IsNullOrWhiteSpace(secondName) || leaningMax <= 0)
            {
                ReportFailure(string.Format(StringTable.vU(), firstGuid, secondGuid, leaningMax), StringTable.vs());
                return;
            }

            string pairLabel = Loc.Get(StringTable.vu(), firstName, secondName);
            // The same result builder used for story-choice relationships receives a single pair
            // here.
            string message = StoryChoiceRelationshipSpeechContent.BuildResult(new[] { new StoryChoiceRelationshipResultItem(pairLabel, evt.m_LeaningChange, leaning, leaningMax) });
            // The key includes the current leaning, so an equal change that leaves the leaning at
            // a new value is still spoken.
            Announce(StringTable.vV() + firstGuid + StringTable.Text676() + secondGuid + StringTable.Text676() + evt.m_LeaningChange + StringTable.Text676() + leaning + StringTable.Text676() + leaningMax, message);
        }

        private static bool IsInInn()
        {
            return GameModeMgr.CurrentMode == GameModeType.INN;
        }

        /// <summary>
        /// Uses Instance directly. A missing library, or an actor whose name resolves to blank,
        /// logs a warning with the context and returns empty.
        /// </summary>
        private static string ResolveActorName(uint actorGuid, string context)
        {
            Assets.Code.Library.Library<uint, ActorInstance> actorLibrary = SingletonMonoBehaviour<Assets.Code.Library.Library<uint, ActorInstance>>.Instance;
            if (actorLibrary == null)
            {
                ModLog.LogWarning2(string.Format(StringTable.vv(), context, actorGuid));
                return string.Empty;
            }

            string actorName = SlotSpeech.GetActorName(actorLibrary.GetLibraryElement(actorGuid));
            if (string.IsNullOrWhiteSpace(actorName))
            {
                ModLog.LogWarning2(string.Format(StringTable.vW(), context, actorGuid));
            }

            return actorName;
        }

        /// <summary>
        /// Falls back to the last selected name when the ID is blank, the item library is missing
        /// or the definition is not found. Otherwise it names a temporary ItemInstance built from
        /// the definition.
        /// </summary>
        private static string ResolveRestItemName(string itemId)
        {
            if (string.IsNullOrWhiteSpace(itemId))
            {
                return lastSelectedItemName ?? string.Empty;
            }

            Assets.Code.Library.Library<string, ItemDefinition> itemLibrary = SingletonMonoBehaviour<Assets.Code.Library.Library<string, ItemDefinition>>.Instance;
            if (itemLibrary == null)
            {
                ModLog.LogWarning2(StringTable.vw() + itemId);
                return lastSelectedItemName ?? string.Empty;
            }

            ItemDefinition definition = itemLibrary.GetLibraryElement(itemId);
            if (definition == null)
            {
                ModLog.LogWarning2(StringTable.vX() + itemId);
                return lastSelectedItemName ?? string.Empty;
            }

            return SlotSpeech.GetItemName(new ItemInstance(definition, 1, 0, true));
        }

        /// <summary>
        /// Unlike the replacement announcer, this speaks every failure, with no once-only limit.
        /// </summary>
        private static void ReportFailure(string reason, string messageKey)
        {
            ModLog.LogWarning2(StringTable.vx() + reason);
            ScreenReaderService.Say(Loc.Get(messageKey));
        }

        /// <summary>
        /// Blank messages are dropped silently. A key equal to the previous one is only logged, and
        /// any new key replaces the remembered key before the message is spoken.
        /// </summary>
        private static void Announce(string key, string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }

            if (lastAnnouncementKey == key)
            {
                ModLog.LogNotice(StringTable.vY() + key);
                return;
            }

            lastAnnouncementKey = key;
            ModLog.LogNotice(StringTable.vy() + key + StringTable.CachedText251() + message + StringTable.CachedText252());
            ScreenReaderService.Say(message);
        }
    }
}
