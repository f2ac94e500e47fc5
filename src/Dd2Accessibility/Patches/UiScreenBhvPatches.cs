using Accessibility.ScreenNavigation;
using AccessibilityAnnouncements;
using AltarAccessibility;
using Assets.Code.UI.Events;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using HarmonyLib;
using KingdomAccessibility;

namespace Dd2Accessibility.Patches
{
    /// <summary>
    /// Tells the screen readers that follow one screen's life when any game screen has finished
    /// opening or closing. Each handler checks for itself whether the screen is one of its own (by
    /// the widget it carries or the screen it recorded), so every screen is passed to all of them.
    /// The problem report's reader also hears when the game enters the report state.
    /// </summary>
    internal static class UiScreenBhvPatches
    {
        [HarmonyPatch(typeof(UiScreenBhv), "OnFinishedOpening")]
        internal static class UiScreenOnFinishedOpeningPatch
        {
            private static void Postfix(UiScreenBhv __instance)
            {
                ModScreenAccessibility.OnScreenOpened(__instance);
                PatchNotesAccessibility.OnScreenOpened(__instance);
                CreditsScreenHook.OnScreenOpened(__instance);
                KingdomMapAnnouncer.Announce(__instance);

                // These two take the widget itself, so only screens that carry one are passed on.
                DebugTooltipTestScreenWidgetBhv tooltipTest = __instance.GetComponentInChildren<DebugTooltipTestScreenWidgetBhv>(true);
                if (tooltipTest != null)
                {
                    FocusNavigator.BindWidget(tooltipTest);
                }

                TokenGlossaryWidgetBhv glossary = __instance.GetComponentInChildren<TokenGlossaryWidgetBhv>(true);
                if (glossary != null)
                {
                    GlossaryFocusController.FocusGlossary(glossary);
                }

                // The profile summary and the problem report are screens of their own: each is
                // read only while its object is the top screen.
                ProfileSummaryWidgetBhv summary = __instance.GetComponent<ProfileSummaryWidgetBhv>();
                if (summary != null)
                {
                    ProfileSummaryReader.ShowSummary(summary);
                }

                UserReportingUiBhv report = __instance.GetComponent<UserReportingUiBhv>();
                if (report != null)
                {
                    UserReportScreenNavigator.BindReport(report);
                    UserReportScreenNavigator.HandleFormEnabled(report.UserReportForm);
                }
            }
        }

        [HarmonyPatch(typeof(UiScreenBhv), "OnFinishedClosing")]
        internal static class UiScreenOnFinishedClosingPatch
        {
            /// <summary>
            /// Runs before the screen finishes closing, so the tooltip test navigator can put back
            /// navigation while the screen's selectables still exist, and the profile summary is
            /// dropped before its panel goes away.
            /// </summary>
            private static void Prefix(UiScreenBhv __instance)
            {
                FocusNavigator.EnterScreen(__instance);
                ProfileSummaryWidgetBhv summary = __instance.GetComponent<ProfileSummaryWidgetBhv>();
                if (summary != null)
                {
                    ProfileSummaryReader.HideSummary(summary);
                }
            }

            /// <summary>
            /// The mod screen state is dropped before the main menu takes focus back, so the main
            /// menu button that gets focus is read as a main menu button. A closed problem report
            /// hands focus back to the screen now on top.
            /// </summary>
            private static void Postfix(UiScreenBhv __instance)
            {
                ModScreenAccessibility.OnScreenClosed(__instance);
                PatchNotesAccessibility.OnScreenClosed(__instance);
                CreditsScreenHook.OnScreenClosed(__instance);
                FocusNavigator.ExitScreen(__instance, true);

                TokenGlossaryWidgetBhv glossary = __instance.GetComponentInChildren<TokenGlossaryWidgetBhv>(true);
                if (glossary != null)
                {
                    GlossaryFocusController.ReleaseGlossary(glossary);
                }

                MainMenuAnnouncer.OnScreenChanged(__instance);
                UserReportingUiBhv report = __instance.GetComponent<UserReportingUiBhv>();
                if (report != null)
                {
                    UserReportScreenNavigator.RestoreFocus(report);
                }
            }
        }

        /// <summary>
        /// The game enters the report state before it builds the report screen, so the control the
        /// report is opened from is recorded here, for RestoreFocus to hand focus back to.
        /// </summary>
        [HarmonyPatch(typeof(UserReportingUiBhv), nameof(UserReportingUiBhv.State), MethodType.Setter)]
        internal static class UserReportingStatePatch
        {
            private static void Postfix(UserReportingUiBhv __instance)
            {
                if (UserReportScreenNavigator.IsStateActive(__instance))
                {
                    UserReportScreenNavigator.CaptureFocus();
                }
            }
        }
    }
}
