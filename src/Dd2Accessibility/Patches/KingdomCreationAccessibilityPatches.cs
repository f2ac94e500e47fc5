/*
 * Harmony postfixes on the kingdom creation steps pass focus to KingdomFocusHelper after the
 * patched OnEnterComplete or OnReturnComplete method has run. The steps covered are gang
 * selection, gang disclaimer, map and difficulty. Most hooks first log a UI hierarchy snapshot
 * tagged with a distinct step label and then call a focus method. The gang-selected and
 * disclaimer-enter hooks only focus. The disclaimer panel's Populate hook speaks the disclaimer
 * text instead. The gang return hook is the only one that carries state from prefix to postfix: it
 * reads the selected gang before the native method runs, so focus can be restored to it.
 */
using Assets.Code.Gang;
using Assets.Code.Kingdom;
using Assets.Code.Kingdom.UI;
using Assets.Code.UI.Events;
using Diagnostics;
using HarmonyLib;
using KingdomAccessibility;
using UnityEngine;
using UnityEngine.UI;

namespace Dd2Accessibility.Patches;

internal static class KingdomCreationAccessibilityPatches
{
    [HarmonyPatch(typeof(KingdomSelectGangStepBhv), "OnEnterComplete")]
    internal static class KingdomSelectGangEnterCompletePatch
    {
        private static void Postfix(KingdomSelectGangStepBhv __instance)
        {
            // A null instance gives null to LogHierarchy instead of dereferencing gameObject;
            // every snapshot call in these patches uses the same guard.
            ScreenTextSnapshot.LogHierarchy("kingdom_creation_gang_ready", __instance == null ? null : __instance.gameObject);
            // Passes no gang, whereas the return hook passes the gang it captured before
            // OnReturnComplete ran.
            KingdomFocusHelper.FocusGangItem(__instance, null);
        }
    }

    [HarmonyPatch(typeof(KingdomSelectGangStepBhv), "OnReturnComplete")]
    internal static class KingdomSelectGangReturnCompletePatch
    {
        /// <summary>
        /// Harmony runs this prefix before OnReturnComplete and hands the out __state value to the
        /// postfix, so the gang used for focus is the one selected before the native method ran.
        /// </summary>
        private static void Prefix(KingdomSelectGangStepBhv __instance, out ResourceGang __state)
        {
            __state = KingdomFocusHelper.GetSelectedGang(__instance);
        }

        private static void Postfix(KingdomSelectGangStepBhv __instance, ResourceGang __state)
        {
            ScreenTextSnapshot.LogHierarchy("kingdom_creation_gang_return_ready", __instance == null ? null : __instance.gameObject);
            KingdomFocusHelper.FocusGangItem(__instance, __state);
        }
    }

    [HarmonyPatch(typeof(KingdomSelectGangStepBhv), "OnGangSelected")]
    internal static class KingdomSelectGangSelectedPatch
    {
        private static void Postfix(KingdomSelectGangStepBhv __instance)
        {
            // No snapshot is logged here; focus goes to whatever FocusGangStepDefault picks rather
            // than to a particular gang item.
            KingdomFocusHelper.FocusGangStepDefault(__instance);
        }
    }

    [HarmonyPatch(typeof(KingdomGangDisclaimerStep), "OnEnterComplete")]
    internal static class KingdomGangDisclaimerEnterCompletePatch
    {
        private static void Postfix(KingdomGangDisclaimerStep __instance)
        {
            // Entering the disclaimer step only focuses its buttons; the snapshot for this step
            // comes from the Populate hook, and the return hook logs its own.
            KingdomFocusHelper.FocusDisclaimerButtons(__instance);
        }
    }

    [HarmonyPatch(typeof(KingdomGangDisclaimerStep), "OnReturnComplete")]
    internal static class KingdomGangDisclaimerReturnCompletePatch
    {
        private static void Postfix(KingdomGangDisclaimerStep __instance)
        {
            ScreenTextSnapshot.LogHierarchy(
                "kingdom_creation_gang_disclaimer_return_ready",
                __instance == null ? null : __instance.gameObject);
            KingdomFocusHelper.FocusDisclaimerButtons(__instance);
        }
    }

    [HarmonyPatch(typeof(KingdomGangDisclaimerPanelBhv), "Populate")]
    internal static class KingdomGangDisclaimerPanelPopulatePatch
    {
        private static void Postfix(KingdomGangDisclaimerPanelBhv __instance)
        {
            ScreenTextSnapshot.LogHierarchy(
                "kingdom_creation_gang_disclaimer_ready",
                __instance == null ? null : __instance.gameObject);
            // As a postfix, SayDisclaimerText reads the panel only after Populate has run on it.
            KingdomFocusHelper.SayDisclaimerText(__instance);
        }
    }

    [HarmonyPatch(typeof(KingdomSelectMapStepBhv), "OnEnterComplete")]
    internal static class KingdomSelectMapEnterCompletePatch
    {
        private static void Postfix(KingdomSelectMapStepBhv __instance)
        {
            ScreenTextSnapshot.LogHierarchy("kingdom_creation_map_ready", __instance == null ? null : __instance.gameObject);
            // Enter and return on the map step both end in FocusSelectedMap; only the snapshot
            // label differs.
            KingdomFocusHelper.FocusSelectedMap(__instance);
        }
    }

    [HarmonyPatch(typeof(KingdomSelectMapStepBhv), "OnReturnComplete")]
    internal static class KingdomSelectMapReturnCompletePatch
    {
        private static void Postfix(KingdomSelectMapStepBhv __instance)
        {
            ScreenTextSnapshot.LogHierarchy("kingdom_creation_map_return_ready", __instance == null ? null : __instance.gameObject);
            KingdomFocusHelper.FocusSelectedMap(__instance);
        }
    }

    [HarmonyPatch(typeof(KingdomSetupDifficultyStepBhv), "OnEnterComplete")]
    internal static class KingdomDifficultyEnterCompletePatch
    {
        private static void Postfix(KingdomSetupDifficultyStepBhv __instance)
        {
            ScreenTextSnapshot.LogHierarchy("kingdom_creation_difficulty_ready", __instance == null ? null : __instance.gameObject);
            // The difficulty step mirrors the map step: the same focus call on enter and on
            // return, with distinct labels.
            KingdomFocusHelper.FocusSelectedDifficulty(__instance);
        }
    }

    [HarmonyPatch(typeof(KingdomSetupDifficultyStepBhv), "OnReturnComplete")]
    internal static class KingdomDifficultyReturnCompletePatch
    {
        private static void Postfix(KingdomSetupDifficultyStepBhv __instance)
        {
            ScreenTextSnapshot.LogHierarchy(
                "kingdom_creation_difficulty_return_ready",
                __instance == null ? null : __instance.gameObject);
            KingdomFocusHelper.FocusSelectedDifficulty(__instance);
        }
    }
}
