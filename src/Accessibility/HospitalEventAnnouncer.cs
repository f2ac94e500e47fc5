/*
 * Speaks short localized messages when the hospital heals an actor, treats a disease or changes a
 * quirk, but only while the hospital screen is open. Each handler resolves the actor from the
 * actor library and, where needed, the quirk name from the quirk library. It drops the event if
 * either comes out blank, then passes a key and a message to Announce. Announce skips a key equal
 * to the one spoken just before, so lastAnnouncement is the only shared state. Register must run
 * before events arrive, and Unregister removes the same three handlers and clears that key.
 */
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Events;
using Assets.Code.Game.Events;
using Assets.Code.Library;
using Assets.Code.Quirk;
using Assets.Code.Utils;
using Diagnostics;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;

namespace Accessibility
{
    internal static class HospitalEventAnnouncer
    {
        public static void Register()
        {
            EventManager.AddListener<EventHospitalHealActor>(OnHospitalHealActor, false, 0);
            EventManager.AddListener<EventHospitalDiseaseTreated>(OnHospitalDiseaseTreated, false, 0);
            EventManager.AddListener<EventHospitalQuirkTreated>(OnHospitalQuirkTreated, false, 0);
        }

        public static void Unregister()
        {
            EventManager.RemoveListener<EventHospitalHealActor>(OnHospitalHealActor);
            EventManager.RemoveListener<EventHospitalDiseaseTreated>(OnHospitalDiseaseTreated);
            EventManager.RemoveListener<EventHospitalQuirkTreated>(OnHospitalQuirkTreated);
            // Resetting the key means that after a later Register, the first event is spoken even
            // if it repeats the last one announced before Unregister.
            lastAnnouncement = null;
        }

        private static void OnHospitalHealActor(EventHospitalHealActor eventData)
        {
            // Events that arrive while the hospital screen is closed are dropped, not saved for
            // later.
            if (!ShouldAnnounceHospitalMessages() || eventData == null)
            {
                return;
            }

            string name = GetActorName(eventData.m_actorGuid, "hospital.healed");
            if (string.IsNullOrWhiteSpace(name))
            {
                return;
            }

            // The key carries the full-heal flag although the text does not. A partial heal
            // followed by a full heal of the same actor gives two keys, and both are spoken. Two
            // identical heals in a row give one key and are spoken once.
            Announce(
                "hospital-heal:" + eventData.m_actorGuid + ":" + eventData.m_isFullHeal,
                Loc.Get("hospital.healed", name));
        }

        private static void OnHospitalDiseaseTreated(EventHospitalDiseaseTreated eventData)
        {
            if (!ShouldAnnounceHospitalMessages() || eventData == null)
            {
                return;
            }

            // A null actor is not rejected here; GetActorLabel returns an empty string for it, and
            // the blank check below stops the message.
            ActorInstance actor = ResolveActor(eventData.m_ActorGuid, "hospital disease");
            string actorClass = ActorDescriber.GetActorLabel(actor);
            string diseaseName = GetQuirkName(eventData.m_diseaseId, actor, "hospital.disease_treated");
            if (string.IsNullOrWhiteSpace(actorClass) || string.IsNullOrWhiteSpace(diseaseName))
            {
                return;
            }

            Announce(
                "hospital-disease-treated:" + eventData.m_ActorGuid + ":" + eventData.m_diseaseId,
                Loc.Get("hospital.disease_treated", actorClass, diseaseName));
        }

        private static void OnHospitalQuirkTreated(EventHospitalQuirkTreated eventData)
        {
            if (!ShouldAnnounceHospitalMessages() || eventData == null)
            {
                return;
            }

            ActorInstance actor = ResolveActor(eventData.m_ActorGuid, "hospital quirk");
            string actorClass = ActorDescriber.GetActorLabel(actor);
            string quirkName = GetQuirkName(eventData.m_QuirkId, actor, "hospital quirk");
            if (string.IsNullOrWhiteSpace(actorClass) || string.IsNullOrWhiteSpace(quirkName))
            {
                return;
            }

            // The lock flag chooses between the two texts and is also part of the key, so each
            // change of the flag on the same quirk is announced.
            string message = eventData.m_IsLock
                ? Loc.Get("hospital.quirk_lock_status", actorClass, quirkName)
                : Loc.Get("hospital.quirk_status", actorClass, quirkName);

            Announce(
                "hospital-quirk-status:" + eventData.m_ActorGuid + ":" + eventData.m_QuirkId + ":" + eventData.m_IsLock,
                message);
        }

        private static bool ShouldAnnounceHospitalMessages()
        {
            return HospitalScreenLocator.IsHospitalScreenOpen();
        }

        private static string GetActorName(uint actorGuid, string context)
        {
            return ActorDescriber.GetActorLabel(ResolveActor(actorGuid, context));
        }

        /// <summary>
        /// Looks the actor up by guid in the singleton actor library. A missing library or an
        /// unknown guid logs a warning tagged with context and yields null instead of throwing.
        /// </summary>
        private static ActorInstance ResolveActor(uint actorGuid, string context)
        {
            Library<uint, ActorInstance> actors = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance;
            if (actors == null)
            {
                ModLog.LogWarning2($"{context}: library is unavailable for actor {actorGuid}.");
                return null;
            }

            ActorInstance actor = actors.GetLibraryElement(actorGuid);
            if (actor == null)
            {
                ModLog.LogWarning2($"{context}: actor {actorGuid} was not found in the library.");
            }

            return actor;
        }

        /// <summary>
        /// Returns an empty string for a blank id, a missing quirk library or an unknown quirk,
        /// which makes the caller skip its message. Otherwise the name is formatted for the given
        /// actor, which may be null, and passed through TextSanitizer.ForLog.
        /// </summary>
        private static string GetQuirkName(string quirkId, ActorInstance actor, string context)
        {
            if (string.IsNullOrWhiteSpace(quirkId))
            {
                return string.Empty;
            }

            Library<string, QuirkDefinition> quirks = SingletonMonoBehaviour<Library<string, QuirkDefinition>>.Instance;
            if (quirks == null)
            {
                ModLog.LogWarning2("Quirk library is unavailable in " + context + "; quirk " + quirkId);
                return string.Empty;
            }

            QuirkDefinition quirk = quirks.GetLibraryElement(quirkId);
            if (quirk == null)
            {
                ModLog.LogWarning2("Quirk was not found in the quirk library in " + context + "; quirk " + quirkId);
                return string.Empty;
            }

            string name = QuirkDescription.GetNameString(quirk, actor, false);
            return TextSanitizer.ForLog(name);
        }

        private static void Announce(string eventKey, string message)
        {
            // Only the immediately previous key is remembered: the sequence A, A speaks once, but
            // A, B, A speaks three times. A blank message returns before the key is stored. A null
            // lastAnnouncement compares unequal to any key, so the first event passes.
            if (string.IsNullOrWhiteSpace(message) ||
                string.CompareOrdinal(lastAnnouncement, eventKey) == 0)
            {
                return;
            }

            lastAnnouncement = eventKey;
            ModLog.LogNotice(
                "HospitalMessagePatches: announced " + eventKey + ": '" + message + "'.");
            ScreenReaderService.Say(message);
        }

        /// <summary>
        /// Key of the last spoken event, shared by all three handlers. Their key prefixes differ,
        /// so one event kind never blocks another.
        /// </summary>
        private static string lastAnnouncement;
    }
}
