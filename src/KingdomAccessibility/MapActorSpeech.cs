/*
 * Builds the spoken label for an actor header button on the kingdom map. DescribeActorHeader finds
 * the header component above the given object and looks the actor up by its guid in the actor
 * library. It forms a subject from the actor's name and class, then wraps it in one of two
 * localized templates depending on party membership. Each failure path logs, speaks a generic
 * localized error and returns an empty string, so the caller has nothing further to announce.
 */
using App.Text;
using Assets.Code.Actor;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.UI.Kingdom;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Diagnostics;
using UnityEngine;

namespace KingdomAccessibility
{
    internal static class MapActorSpeech
    {
        public static bool CanDescribeActorHeader(GameObject gameObject)
        {
            return AltViewAnnouncer.IsInsideActorHeader(gameObject);
        }

        public static string DescribeActorHeader(GameObject gameObject)
        {
            if (!CanDescribeActorHeader(gameObject))
            {
                return string.Empty;
            }

            // The search includes inactive components, and a zero guid is treated the same as a
            // missing header.
            KingdomMapActorHeaderButtonBhv header = gameObject.GetComponentInParent<KingdomMapActorHeaderButtonBhv>(true);
            Library<uint, ActorInstance> actorLibrary;
            if (header == null ||
                header.ActorGuid == 0U ||
                !SingletonMonoBehaviour<Library<uint, ActorInstance>>.TryGetInstance(out actorLibrary))
            {
                ModLog.LogWarning2(StringTable.Text2534());
                ScreenReaderService.Say(Loc.Get(StringTable.Text2535()));
                return string.Empty;
            }

            ActorInstance actor = actorLibrary.GetLibraryElement(header.ActorGuid);
            if (actor == null)
            {
                ModLog.LogWarning2(string.Format(StringTable.Text2536(), header.ActorGuid));
                ScreenReaderService.Say(Loc.Get(StringTable.Text2535()));
                return string.Empty;
            }

            string actorName = TextSanitizer.ForLog(actor.ActorName);
            string className = TextSanitizer.ForLog(ActorDescription.GetClassName(actor));
            string subject;
            // Subject rules: a blank name uses the class alone. A blank class, or a class equal to
            // the name ignoring case, uses the name alone, so name "Alpha" with class "ALPHA"
            // gives "Alpha". Otherwise the name and class are joined with a fixed separator.
            if (string.IsNullOrWhiteSpace(actorName))
            {
                subject = className;
            }
            else if (string.IsNullOrWhiteSpace(className) || string.Equals(actorName, className, System.StringComparison.OrdinalIgnoreCase))
            {
                subject = actorName;
            }
            else
            {
                subject = actorName + StringTable.CachedText133() + className;
            }

            // The roster is checked only after the subject is built; its party test picks which of
            // the two localized templates receives the subject.
            if (!Singleton<GameTypeMgr>.HasInstance() ||
                Singleton<GameTypeMgr>.Instance.RosterManager == null)
            {
                ModLog.LogError2(StringTable.Text2537());
                ScreenReaderService.Say(Loc.Get(StringTable.Text2535()));
                return string.Empty;
            }

            return Singleton<GameTypeMgr>.Instance.RosterManager.GetIsActorInParty(header.ActorGuid)
                ? Loc.Get(StringTable.Text1824(), subject)
                : Loc.Get(StringTable.Text2538(), subject);
        }
    }
}
