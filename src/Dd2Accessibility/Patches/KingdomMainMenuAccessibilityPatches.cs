/*
 * Harmony postfixes restore keyboard focus in the kingdom main menu, the kingdom name-entry step,
 * and the base main menu when it is returned to from the kingdom menu. Each hook first logs a
 * labelled UI hierarchy snapshot, except the one after name editing. MenuFocusHelper chooses the
 * control to focus. The name step uses separate calls for first entry, for return, and for after
 * editing completes.
 */
using Assets.Code.Gang;
using Assets.Code.GameDataConfig;
using Assets.Code.Kingdom;
using Assets.Code.Kingdom.UI;
using Assets.Code.UI.Events;
using Assets.Code.UI.Kingdom;
using Assets.Code.UI.Screens;
using Diagnostics;
using HarmonyLib;
using KingdomAccessibility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dd2Accessibility.Patches;

internal static class KingdomMainMenuAccessibilityPatches
{
    [HarmonyPatch(typeof(KingdomMainMenuUIBhv), nameof(KingdomMainMenuUIBhv.Show))]
    internal static class KingdomMainMenuShowPatch
    {
        private static void Postfix(KingdomMainMenuUIBhv __instance)
        {
            ScreenTextSnapshot.LogHierarchy("kingdom_main_menu_ready", __instance == null ? null : __instance.gameObject);
            MenuFocusHelper.FocusMainMenu(__instance);
        }
    }

    [HarmonyPatch(typeof(KingdomMainMenuUIBhv), "HandleEventShowKingdomSaveCreate")]
    internal static class KingdomCreationVisibilityChangedPatch
    {
        private static void Postfix(KingdomMainMenuUIBhv __instance, EventShowKingdomSaveCreate evt)
        {
            // Only the hide case refocuses the menu; a null event or one with m_IsShowing true
            // returns at once, so opening kingdom creation does nothing here.
            if (evt == null || evt.m_IsShowing)
            {
                return;
            }

            ScreenTextSnapshot.LogHierarchy(
                "kingdom_main_menu_return_from_creation",
                __instance == null ? null : __instance.gameObject);
            // Because of the guard above, evt.m_IsShowing is always false when this overload is
            // reached.
            MenuFocusHelper.FocusMainMenu(__instance, evt.m_IsShowing);
        }
    }

    [HarmonyPatch(typeof(KingdomSelectNameInputBhv), "OnEnterComplete")]
    internal static class KingdomSelectNameInputOnEnterCompletePatch
    {
        private static void Postfix(KingdomSelectNameInputBhv __instance)
        {
            ScreenTextSnapshot.LogHierarchy("kingdom_creation_name_ready", __instance == null ? null : __instance.gameObject);
            MenuFocusHelper.FocusNameInput(__instance);
        }
    }

    [HarmonyPatch(typeof(KingdomSelectNameInputBhv), "OnReturnComplete")]
    internal static class KingdomSelectNameInputOnReturnCompletePatch
    {
        private static void Postfix(KingdomSelectNameInputBhv __instance)
        {
            ScreenTextSnapshot.LogHierarchy("kingdom_creation_name_return_ready", __instance == null ? null : __instance.gameObject);
            // Return uses RefocusNameInput rather than FocusNameInput, so re-entry can be handled
            // apart from the first entry.
            MenuFocusHelper.RefocusNameInput(__instance);
        }
    }

    [HarmonyPatch(typeof(KingdomSelectNameInputBhv), "OnEditNameComplete")]
    internal static class KingdomSelectNameInputOnEditNameCompletePatch
    {
        private static void Postfix(KingdomSelectNameInputBhv __instance)
        {
            // Once name editing completes, focus moves to the confirm control; no snapshot is
            // logged on this path.
            MenuFocusHelper.FocusNameInputConfirm(__instance);
        }
    }

    [HarmonyPatch(typeof(MainMenuUiScreenBhv), "OnReturnFromKingdomMainMenu")]
    internal static class BaseMainMenuReturnFromKingdomPatch
    {
        private static void Postfix(MainMenuUiScreenBhv __instance)
        {
            ScreenTextSnapshot.LogHierarchy("base_main_menu_return_from_kingdom", __instance == null ? null : __instance.gameObject);
            // Fires after the base main menu's own return handler, so focus is set on the screen
            // as that handler left it.
            MenuFocusHelper.FocusMainMenuScreen(__instance);
        }
    }
}
