/*
 * Harmony postfixes on AcademicViewUiBhv: after Populate, the view instance, actor id and
 * transition flag go to AcademicViewAnnouncer.Announce, and after SetInactive the announcer's
 * duplicate suppression is reset.
 */
using System;
using AltarAccessibility;
using Assets.Code.UI.Canvases;
using Diagnostics;
using HarmonyLib;

namespace Dd2Accessibility.Patches;

internal static class AcademicViewPatches
{
    [HarmonyPatch(typeof(AcademicViewUiBhv), nameof(AcademicViewUiBhv.Populate))]
    private static class AcademicViewPopulatePatch
    {
        private static void Postfix(AcademicViewUiBhv __instance, uint actorGuid, bool transitionToActor)
        {
            // Any exception from the announcer is logged as a warning and not rethrown, so it
            // never escapes into the game's Populate call.
            try
            {
                AcademicViewAnnouncer.Announce(__instance, actorGuid, transitionToActor);
            }
            catch (Exception exception)
            {
                ModLog.LogWarning2("Academic View announcement failed: " + exception);
            }
        }
    }

    [HarmonyPatch(typeof(AcademicViewUiBhv), nameof(AcademicViewUiBhv.SetInactive))]
    private static class AcademicViewSetInactivePatch
    {
        private static void Postfix()
        {
            AcademicViewAnnouncer.ResetDuplicateSuppression();
        }
    }
}
