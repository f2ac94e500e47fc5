/*
 * Once the embark screen's intro has finished, the embark navigator is asked to focus the initial
 * selection, so focus is placed only after the intro.
 */
using Assets.Code.UI;
using HarmonyLib;

namespace Dd2Accessibility.Patches
{
    internal static class EmbarkRelationshipAccessibilityPatches
    {
        [HarmonyPatch(typeof(EmbarkUiBhv), nameof(EmbarkUiBhv.OnIntroFinished))]
        internal static class EmbarkUiOnIntroFinishedPatch
        {
            private static void Postfix(EmbarkUiBhv __instance)
            {
                global::Accessibility.EmbarkNavigator2.FocusInitialSelection(__instance);
            }
        }
    }
}
