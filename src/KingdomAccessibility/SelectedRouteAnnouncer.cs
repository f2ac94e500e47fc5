/*
 * Speaks the name of the route card currently selected in the EventSystem. The screen argument
 * serves only as a null check. A null screen or empty speech logs a notice and nothing is spoken.
 */
using Assets.Code.Inn.Presentation;
using Assets.Code.UI.Widgets;
using Dd2Accessibility.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace KingdomAccessibility
{
    internal static class SelectedRouteAnnouncer
    {
        public static void AnnounceSelectedRoute(SubScreenBiomeChoiceBhv screen)
        {
            if (screen == null)
            {
                global::Diagnostics.ModLog.LogNotice("inn_route_choice_speech_skipped_selected_no_source");
                return;
            }

            // With no EventSystem, null is passed in; DescribeBiome returns an empty string for
            // that, so this reaches the empty-speech branch.
            string speech = InnRouteChoiceSpeech.BuildSelectedRouteSpeech(BiomeChoiceSpeech.DescribeBiome(EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject));
            if (string.IsNullOrWhiteSpace(speech))
            {
                global::Diagnostics.ModLog.LogNotice("inn_route_choice_speech_skipped_selected_empty");
                return;
            }

            Dd2Accessibility.Services.ScreenReaderService.Say(speech);
        }
    }
}
