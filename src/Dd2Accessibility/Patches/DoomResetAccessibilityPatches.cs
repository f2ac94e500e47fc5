/*
 * Ties the doom reset screen to its screen reader. Once the screen finishes opening, the widget is
 * announced. Once it finishes closing, the same widget is reported as lost. The reader therefore
 * holds the widget from the end of opening to the end of closing.
 */
using Assets.Code.UI.Widgets;
using HarmonyLib;

namespace Dd2Accessibility.Patches
{
    internal static class DoomResetAccessibilityPatches
    {
        [HarmonyPatch(typeof(DoomResetScreenWidgetBhv), nameof(DoomResetScreenWidgetBhv.OnScreenOpenCompleted))]
        internal static class DoomResetOpenCompletedPatch
        {
            private static void Postfix(DoomResetScreenWidgetBhv __instance)
            {
                global::Accessibility.DoomResetScreenReader.AnnounceResetScreen(__instance);
            }
        }

        [HarmonyPatch(typeof(DoomResetScreenWidgetBhv), nameof(DoomResetScreenWidgetBhv.OnScreenCloseCompleted))]
        internal static class DoomResetCloseCompletedPatch
        {
            private static void Postfix(DoomResetScreenWidgetBhv __instance)
            {
                global::Accessibility.DoomResetScreenReader.ReportWidgetLost(__instance);
            }
        }
    }
}
