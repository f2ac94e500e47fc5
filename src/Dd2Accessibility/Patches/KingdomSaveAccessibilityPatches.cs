/*
 * Harmony hooks tell SaveSelectionNavigator about the kingdom save selection screen's lifecycle
 * and about each save item, so it can track the selection across refreshes, renames, deletes and
 * loads. Show enters the screen's state and Hide clears it, and an input device change calls
 * ExitSaveSelect. The pending selection is captured before RefreshSaves and applied after it. A
 * delete press defers selection, and the deferred selection is flushed when any UI screen holding
 * a ConfirmationDialogBhv finishes closing. Navigation is suppressed while LoadSave runs. Items
 * report their gang name on Init, their visibility on Init and Refresh, and are forgotten before
 * recycle.
 */
using Assets.Code.Kingdom;
using Assets.Code.Kingdom.UI;
using Assets.Code.UI.Events;
using Assets.Code.UI;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Diagnostics;
using HarmonyLib;
using KingdomAccessibility;
using UnityEngine;
using UnityEngine.UI;

namespace Dd2Accessibility.Patches;

internal static class KingdomSaveAccessibilityPatches
{
    [HarmonyPatch(typeof(KingdomSaveSelectUIBhv), nameof(KingdomSaveSelectUIBhv.Show))]
    internal static class KingdomSaveSelectShowPatch
    {
        private static void Postfix(KingdomSaveSelectUIBhv __instance)
        {
            SaveSelectionNavigator.EnterSaveSelect(__instance);
            ScreenTextSnapshot.LogHierarchy("kingdom_save_select_ready", __instance == null ? null : __instance.gameObject);
        }
    }

    [HarmonyPatch(typeof(KingdomSaveSelectUIBhv), nameof(KingdomSaveSelectUIBhv.Hide))]
    internal static class KingdomSaveSelectHidePatch
    {
        private static void Prefix(KingdomSaveSelectUIBhv __instance)
        {
            // Prefix, so ClearSaveSelect is called before Hide's own code runs.
            SaveSelectionNavigator.ClearSaveSelect(__instance);
        }
    }

    [HarmonyPatch(typeof(KingdomSaveSelectUIBhv), nameof(KingdomSaveSelectUIBhv.RefreshSaves))]
    internal static class KingdomSaveSelectRefreshPatch
    {
        private static void Prefix(KingdomSaveSelectUIBhv __instance)
        {
            // Prefix and postfix bracket RefreshSaves: the selection is captured before the method
            // runs and applied after it returns.
            SaveSelectionNavigator.CapturePendingSelection(__instance);
        }

        private static void Postfix(KingdomSaveSelectUIBhv __instance)
        {
            SaveSelectionNavigator.ApplyDeferredSelection(__instance);
        }
    }

    [HarmonyPatch(typeof(KingdomSaveSelectUIBhv), "HandleEventActiveInputDeviceChanged")]
    internal static class KingdomSaveSelectInputDeviceChangedPatch
    {
        private static void Postfix(KingdomSaveSelectUIBhv __instance)
        {
            SaveSelectionNavigator.ExitSaveSelect(__instance);
        }
    }

    [HarmonyPatch(typeof(KingdomSaveSelectUIBhv), nameof(KingdomSaveSelectUIBhv.LoadSave))]
    internal static class KingdomSaveSelectLoadPatch
    {
        private static void Prefix()
        {
            // Suppression covers only the LoadSave call itself; the postfix below resumes
            // navigation when it returns.
            SaveSelectionNavigator.SuppressNavigation();
        }

        private static void Postfix()
        {
            SaveSelectionNavigator.ResumeNavigation();
        }
    }

    [HarmonyPatch(typeof(KingdomMainMenuUIBhv), "HandleEventShowKingdomSaveSelect")]
    internal static class KingdomSaveSelectVisibilityChangedPatch
    {
        private static void Postfix(KingdomMainMenuUIBhv __instance, EventShowKingdomSaveSelect evt)
        {
            // A null event is treated the same as a hide.
            SaveSelectionNavigator.SetMainMenuActive(__instance, evt != null && evt.m_IsShowing);
        }
    }

    [HarmonyPatch(typeof(KingdomSaveItemBhv), nameof(KingdomSaveItemBhv.Init))]
    internal static class KingdomSaveItemInitPatch
    {
        private static void Postfix(KingdomSaveItemBhv __instance, KingdomSaveStats saveStats)
        {
            // The gang name comes from the saveStats passed to Init and is recorded before
            // visibility is refreshed.
            SaveSelectionNavigator.RememberGangName(__instance, saveStats);
            SaveSelectionNavigator.RefreshItemVisibility(__instance);
        }
    }

    [HarmonyPatch(typeof(KingdomSaveItemBhv), nameof(KingdomSaveItemBhv.Refresh))]
    internal static class KingdomSaveItemRefreshPatch
    {
        private static void Postfix(KingdomSaveItemBhv __instance)
        {
            SaveSelectionNavigator.RefreshItemVisibility(__instance);
        }
    }

    [HarmonyPatch(typeof(KingdomSaveItemBhv), nameof(KingdomSaveItemBhv.OnRecycle))]
    internal static class KingdomSaveItemRecyclePatch
    {
        private static void Prefix(KingdomSaveItemBhv __instance)
        {
            // Prefix, so the navigator forgets the item before OnRecycle's own code runs.
            SaveSelectionNavigator.ForgetItem(__instance);
        }
    }

    [HarmonyPatch(typeof(KingdomSaveItemBhv), "OnEditNameComplete")]
    internal static class KingdomSaveItemEditNameCompletePatch
    {
        private static void Prefix(KingdomSaveItemBhv __instance)
        {
            // Captures the item before OnEditNameComplete runs, ahead of any refresh that follows
            // the rename.
            SaveSelectionNavigator.CapturePendingItem(__instance);
        }
    }

    [HarmonyPatch(typeof(KingdomSaveItemBhv), "OnDeleteSavePressed")]
    internal static class KingdomSaveItemDeletePressedPatch
    {
        private static void Prefix(KingdomSaveItemBhv __instance)
        {
            // Selection is deferred here and released only by the confirmation-dialog close hook
            // below.
            SaveSelectionNavigator.DeferSelection(__instance);
        }
    }

    [HarmonyPatch(typeof(UiScreenBhv), "OnFinishedClosing")]
    internal static class ConfirmationDialogFinishedClosingPatch
    {
        private static void Postfix(UiScreenBhv __instance)
        {
            // The patch is on the UiScreenBhv base, so it fires for every closing screen. Only
            // screens with a ConfirmationDialogBhv child, inactive ones included through the true
            // argument, flush the deferred selection.
            if (__instance != null && __instance.GetComponentInChildren<ConfirmationDialogBhv>(true) != null)
            {
                SaveSelectionNavigator.FlushDeferredSelection();
            }
        }
    }
}
