/*
 * Pairs each bark instance with the request that created it. When that bark's display text binding
 * fires for the bark's own data context value, it hands the rendered text to logging and speech.
 * RouteActor or RouteFollow must run before the text change arrives: they store a request keyed
 * weakly on the bark. OnDisplayTextChanged then removes that request, so each stored request is
 * used at most once. Actor requests go through AnnounceActorBark to several announcers, while
 * transform-following requests are only logged.
 */
using App.Text;
using Assets.Code.Bark;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.Code.Source;
using Assets.Code.Utils;
using AccessibilityAnnouncements;
using AltarAccessibility;
using Diagnostics;
using KingdomAccessibility;

namespace Accessibility.ScreenNavigation
{
    internal static class BarkSpeechRouter
    {
        /// <summary>
        /// Keyed weakly on the bark, so a bark destroyed before its text arrives does not keep its
        /// request alive. A second route call for the same bark replaces the earlier request.
        /// </summary>
        private static readonly WeakPairTable<BarkInstanceBhv, BarkRequest> pendingRequests = new WeakPairTable<BarkInstanceBhv, BarkRequest>();

        public static void RouteActor(BarkInstanceBhv bark, uint actorGuid, BarkDisplayType displayType, SourceType sourceType, string sourceId)
        {
            Remember(bark, new BarkRequest(actorGuid, displayType, sourceType, sourceId));
        }

        public static void RouteFollow(BarkInstanceBhv bark, Transform followTransform, BarkDisplayType displayType, SourceType sourceType, string sourceId)
        {
            Remember(bark, new BarkRequest(followTransform, displayType, sourceType, sourceId));
        }

        public static void OnDisplayTextChanged(Assets.Code.UI.DataContext.UiDisplayTextBhv displayText, Assets.Code.Data.IReadDataContextValue value)
        {
            if (displayText == null || value == null)
            {
                return;
            }

            // The true argument makes the search include inactive ancestors, because the text
            // component sits below the bark it belongs to.
            BarkInstanceBhv barkInstanceBhv = displayText.GetComponentInParent<BarkInstanceBhv>(true);
            BarkRequest saoElement;
            // Goes on only when the text shares the bark's data context and the changed value is
            // the one the bark's context returns for this key. Any other binding change on the
            // same bark is ignored and leaves the request stored for the matching change.
            // TryRemove is the last check, so a non-matching change never uses up the request.
            if (barkInstanceBhv == null || barkInstanceBhv.DataContext == null || displayText.DataContext != barkInstanceBhv.DataContext || value != barkInstanceBhv.DataContext.GetValue(StringTable.JI()) || !pendingRequests.TryRemove(barkInstanceBhv, out saoElement))
            {
                return;
            }

            TMP_Text component = displayText.GetComponent<TMP_Text>();
            // A missing TMP_Text gives an empty string instead of null.
            string text = TextSanitizer.ForLog((component == null) ? string.Empty : component.text);
            if (saoElement.IsActor)
            {
                AnnounceActorBark(barkInstanceBhv, saoElement, text);
                return;
            }

            BarkLogger.LogBarkByTransform(barkInstanceBhv, saoElement.FollowTransform, saoElement.DisplayType, saoElement.SourceType, saoElement.SourceId, text);
        }

        private static void Remember(BarkInstanceBhv bark, BarkRequest request)
        {
            if (bark == null)
            {
                return;
            }

            pendingRequests.Store(bark, request);
        }

        private static void AnnounceActorBark(BarkInstanceBhv bark, BarkRequest request, string text)
        {
            BarkLogger.LogBarkById(bark, request.ActorGuid, request.DisplayType, request.SourceType, request.SourceId, text);
            bool handledByEvent = GameEventSpeech.AnnounceBark(bark, request.ActorGuid, request.SourceType, request.SourceId, text);
            bool handledByAltar = BarkAnnouncer.AnnounceBark(bark, request.ActorGuid, request.SourceType, text);
            InnRestAnnouncer.OnBarkPlayed(bark, request.ActorGuid, request.SourceType, text);
            // The last argument is true when either the event announcer or the altar announcer
            // reported handling the bark, so this announcer can stay quiet. Both were already
            // called on the lines above, whatever their results.
            BarkTextAnnouncer.AnnounceBarkText(bark, request.ActorGuid, request.SourceType, request.SourceId, text, handledByEvent | handledByAltar);
        }

        /// <summary>
        /// Holds either an actor guid or a follow transform, depending on which constructor was
        /// used. IsActor is true only for the guid constructor. The transform constructor leaves
        /// ActorGuid at 0, and the guid constructor leaves FollowTransform null.
        /// </summary>
        private sealed class BarkRequest
        {
            private readonly bool isActor;
            private readonly uint actorGuid;
            private readonly Transform followTransform;
            private readonly BarkDisplayType displayType;
            private readonly SourceType sourceType;
            private readonly string sourceId;

            internal BarkRequest(uint actorGuid, BarkDisplayType displayType, SourceType sourceType, string sourceId)
            {
                this.isActor = true;
                this.actorGuid = actorGuid;
                this.displayType = displayType;
                this.sourceType = sourceType;
                this.sourceId = sourceId;
            }

            internal BarkRequest(Transform followTransform, BarkDisplayType displayType, SourceType sourceType, string sourceId)
            {
                this.followTransform = followTransform;
                this.displayType = displayType;
                this.sourceType = sourceType;
                this.sourceId = sourceId;
            }

            internal bool IsActor => isActor;

            internal uint ActorGuid => actorGuid;

            internal Transform FollowTransform => followTransform;

            internal BarkDisplayType DisplayType => displayType;

            internal SourceType SourceType => sourceType;

            internal string SourceId => sourceId;
        }
    }
}
