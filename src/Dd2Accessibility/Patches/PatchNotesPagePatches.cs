using Accessibility.ScreenNavigation;
using Assets.Code.UI.Widgets;
using HarmonyLib;

namespace Dd2Accessibility.Patches
{
    /// <summary>
    /// Tells the patch-notes reader when the widget has turned a page, so it rebuilds the lines and
    /// reads from the top of the new page.
    /// </summary>
    internal static class PatchNotesPagePatches
    {
        [HarmonyPatch(typeof(PatchNotesWidgetBhv), nameof(PatchNotesWidgetBhv.TryPreviousPage))]
        internal static class PatchNotesTryPreviousPagePatch
        {
            private static void Postfix(PatchNotesWidgetBhv __instance)
            {
                PatchNotesAccessibility.OnWidgetReleased(__instance);
            }
        }
    }
}
