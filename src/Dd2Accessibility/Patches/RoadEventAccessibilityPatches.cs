/*
 * Feeds bark popups, display-text changes and run value changes to speech. The two Populate
 * overloads are told apart by their parameter type arrays: the actor-GUID form goes to
 * BarkSpeechRouter.RouteActor and the follow-transform form to RouteFollow. Every UiDisplayTextBhv
 * change is passed both to the bark router and to the tutorial archive handler. Each run value
 * change goes to the stage coach and torch announcers.
 */
using Accessibility.ScreenNavigation;
using AccessibilityAnnouncements;
using AltarAccessibility;
using Assets.Code.Bark;
using Assets.Code.Data;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.Source;
using Assets.Code.UI.DataContext;
using HarmonyLib;
using UnityEngine;

namespace Dd2Accessibility.Patches
{
    internal static class RoadEventAccessibilityPatches
    {
        /// <summary>
        /// The type array pins the overload whose first parameter is a uint actor GUID; without it
        /// Harmony could not choose between the two Populate methods.
        /// </summary>
        [HarmonyPatch(
            typeof(BarkInstanceBhv),
            nameof(BarkInstanceBhv.Populate),
            new[]
            {
                typeof(uint),
                typeof(string),
                typeof(BarkDisplayType),
                typeof(SourceType),
                typeof(string)
            })]
        internal static class DrivingRouteBarkPopulatePatch
        {
            // Postfix parameters bind by name to a subset of the original's, so Populate's second
            // string parameter is simply not taken.
            private static void Postfix(
                BarkInstanceBhv __instance,
                uint actorGuid,
                BarkDisplayType barkDisplayType,
                SourceType sourceType,
                string sourceId)
            {
                BarkSpeechRouter.RouteActor(
                    __instance,
                    actorGuid,
                    barkDisplayType,
                    sourceType,
                    sourceId);
            }
        }

        /// <summary>
        /// Selects the overload that follows a Transform, with a bool before its strings.
        /// </summary>
        [HarmonyPatch(
            typeof(BarkInstanceBhv),
            nameof(BarkInstanceBhv.Populate),
            new[]
            {
                typeof(Transform),
                typeof(bool),
                typeof(string),
                typeof(BarkDisplayType),
                typeof(SourceType),
                typeof(string)
            })]
        internal static class TransformBarkPopulatePatch
        {
            private static void Postfix(
                BarkInstanceBhv __instance,
                Transform followTransform,
                BarkDisplayType barkDisplayType,
                SourceType sourceType,
                string sourceId)
            {
                BarkSpeechRouter.RouteFollow(
                    __instance,
                    followTransform,
                    barkDisplayType,
                    sourceType,
                    sourceId);
            }
        }

        [HarmonyPatch(typeof(UiDisplayTextBhv), nameof(UiDisplayTextBhv.OnChange))]
        internal static class BarkTextRenderedPatch
        {
            /// <summary>
            /// Runs for every UiDisplayTextBhv change, not only remark text; the bark router and the
            /// tutorial archive reader (which acts only on its description key) must ignore
            /// unrelated ones.
            /// </summary>
            private static void Postfix(UiDisplayTextBhv __instance, IReadDataContextValue value)
            {
                BarkSpeechRouter.OnDisplayTextChanged(__instance, value);
                // value?.Key passes a null key when the change has no value.
                Dd2Accessibility.UI.TutorialArchiveAccessibilityHandler.HandleTutorialArchiveDataContextChanged(__instance.DataContext, value?.Key);
            }
        }

        [HarmonyPatch(typeof(EventRunValueChanged), nameof(EventRunValueChanged.Trigger))]
        internal static class StageCoachRunValueChangedPatch
        {
            /// <summary>
            /// Both announcers get the same arguments, and the stage coach announcer speaks first
            /// because it is called first.
            /// </summary>
            private static void Postfix(
                RunValueType campaignValueType,
                float previousValue,
                float currentValue,
                bool isReset)
            {
                GameEventSpeech.AnnounceStageCoachValue(
                    campaignValueType,
                    previousValue,
                    currentValue,
                    isReset);
                BarkAnnouncer.AnnounceTorchChange(
                    campaignValueType,
                    previousValue,
                    currentValue,
                    isReset);
            }
        }
    }
}
