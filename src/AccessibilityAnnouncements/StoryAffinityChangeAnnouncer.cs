/*
 * Speaks the affinity shift that a story choice causes between the chosen button's actor and
 * another actor, once for each distinct outcome. AnnounceLeaningChange filters the event, resolves
 * the source actor's description, and builds the speech through
 * StoryChoiceRelationshipSpeechContent.BuildResult before passing it to ScreenReaderService. The
 * shared field lastAnnouncementKey suppresses repeated announcements until ResetAnnouncement
 * clears it.
 */
using AltarAccessibility;
using App.Text;
using Assets.Code.Affinity.Events;
using Assets.Code.UI.Story;
using Diagnostics;
using Dd2Accessibility.Services;
using Dd2Accessibility.UI;

namespace AccessibilityAnnouncements
{
    internal static class StoryAffinityChangeAnnouncer
    {
        /// <summary>
        /// Holds the key of the last spoken result. It is empty after a reset, so the next key
        /// always differs from it.
        /// </summary>
        private static string lastAnnouncementKey = string.Empty;

        public static void AnnounceLeaningChange(StoryChoiceButtonBhv button, EventAffinityConnectionLeaningChange change)
        {
            if (!StoryChoiceAnnouncer.IsStoryActive || button == null || change == null || change.m_Connection == null)
            {
                return;
            }

            // A zero change has nothing to say, and a change with no source actor cannot be named.
            if (change.m_LeaningChange == 0 || !change.m_SouceActorGuid.HasValue)
            {
                return;
            }

            uint actorGuid = button.ActorGuid;
            // Skips changes that come from the button's own actor and changes on a connection that
            // does not list that actor. Only the other side of a connection involving the chosen
            // actor is spoken.
            if (change.m_SouceActorGuid.Value == actorGuid || !ConnectionIncludes(change, actorGuid))
            {
                return;
            }

            string actorIdentity = ActorNameFormatter.GetActorDescriptionById(change.m_SouceActorGuid.Value, "Story.Choice.RelationshipResult.UnknownActor");
            // When the actor cannot be described, the event is logged and nothing is spoken,
            // rather than saying a blank name.
            if (string.IsNullOrWhiteSpace(actorIdentity))
            {
                ModLog.LogWarning2(string.Format("Story choice affinity result: actor name not found for {0}", change.m_SouceActorGuid.Value));
                return;
            }

            int currentLeaning = change.m_Connection.GetLeaning();
            int maxLeaning = change.m_Connection.GetLeaningMax();
            string speech = StoryChoiceRelationshipSpeechContent.BuildResult(new[]
            {
                new StoryChoiceRelationshipResultItem(actorIdentity, change.m_LeaningChange, currentLeaning, maxLeaning)
            });
            if (string.IsNullOrWhiteSpace(speech))
            {
                return;
            }

            // The key joins the button actor, the change, the current leaning and the max leaning.
            // For example, actor 7 with a change of +2 at leaning 3 of 5 gives the same key when
            // the event repeats, and the repeat is dropped below.
            string announcementKey =
                actorGuid.ToString() + StringTable.Text676() +
                change.m_LeaningChange.ToString() + StringTable.Text676() +
                currentLeaning.ToString() + StringTable.Text676() +
                maxLeaning.ToString();
            if (announcementKey == lastAnnouncementKey)
            {
                return;
            }

            lastAnnouncementKey = announcementKey;
            ModLog.LogNotice("speech-intent kind=story-choice-affinity-result text=" + speech);
            ScreenReaderService.Say(speech);
        }

        public static void ResetAnnouncement()
        {
            lastAnnouncementKey = string.Empty;
        }

        private static bool ConnectionIncludes(EventAffinityConnectionLeaningChange change, uint actorGuid)
        {
            // A linear scan over the connection's actor list; an empty list gives false.
            for (int index = 0; index < change.m_Connection.ActorGuids.Count; index++)
            {
                if (change.m_Connection.ActorGuids[index] == actorGuid)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
