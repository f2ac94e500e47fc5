/*
 * Harmony hooks on both EventSystem.SetSelectedGameObject overloads and on Selectable.OnSelect
 * pass newly selected objects to FocusSpeaker.SpeakElement. Selectable.OnMove logs navigation
 * state before a move is handled. The two-argument overload also logs the change from the previous
 * selection to the new one through InventoryNavigator. One selection change can reach SpeakElement
 * from more than one of these hooks.
 */
using Accessibility.ScreenNavigation;
using HarmonyLib;
using Assets.Code.Gear;
using Assets.Code.Gang;
using Assets.Code.UI.Rewards;
using KingdomAccessibility;
using TMPro;
using Assets.Code.UI.Screens;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dd2Accessibility.Patches;

internal static class MainMenuFocusPatches
{
    [HarmonyPatch(typeof(EventSystem), nameof(EventSystem.SetSelectedGameObject), new[]
    {
        typeof(GameObject),
        typeof(BaseEventData)
    })]
    internal static class EventSystemSetSelectedGameObjectPatch
    {
        private static void Prefix(EventSystem __instance, out GameObject __state)
        {
            // The previous selection must be read in the prefix, because once the original has run
            // currentSelectedGameObject already holds the new one.
            __state = __instance == null ? null : __instance.currentSelectedGameObject;
        }

        private static void Postfix(EventSystem __instance, GameObject selected, GameObject __state)
        {
            FocusSpeaker.SpeakElement(selected);
            // The new side is read back from the EventSystem, so it logs what the EventSystem
            // actually holds after the call, next to the object captured before.
            InventoryNavigator.LogFocusChange(__state, __instance.currentSelectedGameObject);
        }
    }

    [HarmonyPatch(typeof(EventSystem), nameof(EventSystem.SetSelectedGameObject), new[] { typeof(GameObject) })]
    internal static class EventSystemSetSelectedGameObjectSimplePatch
    {
        private static void Postfix(GameObject selected)
        {
            FocusSpeaker.SpeakElement(selected);
        }
    }

    [HarmonyPatch(typeof(Selectable), nameof(Selectable.OnSelect))]
    internal static class SelectableOnSelectPatch
    {
        private static void Postfix(Selectable __instance)
        {
            FocusSpeaker.SpeakElement(__instance == null ? null : __instance.gameObject);
        }
    }

    [HarmonyPatch(typeof(Selectable), nameof(Selectable.OnMove))]
    internal static class SelectableOnMovePatch
    {
        private static void Prefix(Selectable __instance, AxisEventData eventData)
        {
            // Prefix, so the state is logged before OnMove moves the selection.
            FocusSpeaker.LogNavigationState(__instance, eventData);
        }
    }
}
