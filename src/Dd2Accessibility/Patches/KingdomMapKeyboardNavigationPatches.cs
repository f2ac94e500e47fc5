/*
 * Harmony hooks keep KingdomMapFocus and AltViewAnnouncer in step with the kingdom map. They
 * report map open and close, map input enabling, input device changes, UI widget toggles, map cell
 * interaction changes, and the kingdom panel being shown or closed. Map open and close and input
 * enabling update both helpers with the same arguments, while cell and panel events go only to
 * KingdomMapFocus. The more-info input can be intercepted: when AltViewAnnouncer handles it, the
 * game's handler is skipped. Timeline, siege sidebar and gang escalation tooltip hooks pass their
 * widgets to AltViewAnnouncer for announcement.
 */
using Assets.Code.Game.Locations;
using Assets.Code.Inputs;
using Assets.Code.Kingdom;
using Assets.Code.Kingdom.Events;
using Assets.Code.Kingdom.Presentation;
using Assets.Code.UI.Events;
using Assets.Code.UI.Kingdom;
using Dd2Accessibility.Patches;
using HarmonyLib;
using KingdomAccessibility;
using UnityEngine;
using UnityEngine.UI;

namespace Dd2Accessibility.Patches;

internal static class KingdomMapKeyboardNavigationPatches
{
    [HarmonyPatch(typeof(EventKingdomMapOpenChange), nameof(EventKingdomMapOpenChange.Trigger))]
    internal static class KingdomMapOpenChangePatch
    {
        /// <summary>
        /// No __instance is taken; Harmony binds isMapOpen and kingdomPresentation by matching the
        /// patched method's parameter names, so both helpers receive the values Trigger was called
        /// with.
        /// </summary>
        private static void Postfix(bool isMapOpen, KingdomPresentationBhv kingdomPresentation)
        {
            KingdomMapFocus.SetPresentation(isMapOpen, kingdomPresentation);
            AltViewAnnouncer.SetPresentation(isMapOpen, kingdomPresentation);
        }
    }

    [HarmonyPatch(typeof(KingdomPresentationBhv), nameof(KingdomPresentationBhv.EnableMapInput))]
    internal static class KingdomMapInputChangedPatch
    {
        private static void Postfix(KingdomPresentationBhv __instance, bool enable)
        {
            // enable is the same flag EnableMapInput received, forwarded unchanged to both
            // helpers.
            KingdomMapFocus.UpdateMapOpenState(__instance, enable);
            AltViewAnnouncer.SetMapOpen(__instance, enable);
        }
    }

    [HarmonyPatch(typeof(KingdomPresentationBhv), "HandleEventActiveInputDeviceChanged")]
    internal static class KingdomMapInputDeviceChangedPatch
    {
        private static void Postfix(KingdomPresentationBhv __instance, EventActiveInputDeviceChanged changed)
        {
            KingdomMapFocus.OnInputDeviceChanged(__instance, changed);
        }
    }

    [HarmonyPatch(typeof(KingdomPresentationBhv), "HandleUiWidgetToggled")]
    internal static class KingdomMapUiWidgetToggledPatch
    {
        private static void Postfix(KingdomPresentationBhv __instance, EventOnUiScreenWidgetToggle evt)
        {
            KingdomMapFocus.OnScreenWidgetToggled(__instance, evt);
        }
    }

    [HarmonyPatch(typeof(KingdomMapCellBhv), "SetInteraction")]
    internal static class KingdomMapCellInteractionChangedPatch
    {
        private static void Postfix(KingdomMapCellBhv __instance)
        {
            // Runs after every SetInteraction call on a cell, whatever its arguments;
            // KingdomMapFocus decides what to change on the cell.
            KingdomMapFocus.DisableCellNavigation(__instance);
        }
    }

    [HarmonyPatch(typeof(KingdomMapCellBhv), "HandleEventActiveInputDeviceChanged")]
    internal static class KingdomMapCellInputDeviceChangedPatch
    {
        private static void Postfix(KingdomMapCellBhv __instance)
        {
            KingdomMapFocus.DisableCellNavigationOnPointer(__instance);
        }
    }

    [HarmonyPatch(typeof(KingdomUiBhv), "HandleEventKingdomActivateMapCell")]
    internal static class KingdomMapCellActivationPatch
    {
        /// <summary>
        /// Prefix, so KingdomMapFocus hears that the panel is shown before the game's
        /// cell-activation handler runs.
        /// </summary>
        private static void Prefix(KingdomUiBhv __instance)
        {
            KingdomMapFocus.OnUiShown(__instance);
        }
    }

    [HarmonyPatch(typeof(KingdomUiBhv), "HandleOnScreenClosed")]
    internal static class KingdomMapPanelClosedPatch
    {
        private static void Postfix(KingdomUiBhv __instance)
        {
            KingdomMapFocus.OnUiHidden(__instance);
        }
    }

    [HarmonyPatch(typeof(KingdomUiBhv), "HandleInputMoreInfo")]
    internal static class KingdomMapMoreInfoKeyboardPatch
    {
        private static bool Prefix(
            KingdomUiBhv __instance,
            InputActionDelegateValues values)
        {
            // A Harmony prefix returning false skips the original method. When TryToggleAltView
            // reports that it handled the input, HandleInputMoreInfo does not run; otherwise it
            // runs as usual.
            return !AltViewAnnouncer.TryToggleAltView(__instance, values);
        }
    }

    [HarmonyPatch(typeof(KingdomUiBhv), nameof(KingdomUiBhv.SetAltViewUI))]
    internal static class KingdomMapAltViewChangedPatch
    {
        private static void Postfix(KingdomUiBhv __instance)
        {
            // Runs after SetAltViewUI, so the announcer sees the alt-view state that call has just
            // applied.
            AltViewAnnouncer.OnAltViewChanged(__instance);
        }
    }

    [HarmonyPatch(typeof(KingdomMapTimelineBhv), "ShowActiveDayTooltip")]
    internal static class KingdomMapTimelineActiveTooltipPatch
    {
        private static void Postfix(KingdomMapTimelineBhv __instance)
        {
            // Active-day and next-day tooltips lead to the same AnnounceTimeline call.
            AltViewAnnouncer.AnnounceTimeline(__instance);
        }
    }

    [HarmonyPatch(typeof(KingdomMapTimelineBhv), "ShowNextDayTooltip")]
    internal static class KingdomMapTimelineNextTooltipPatch
    {
        private static void Postfix(KingdomMapTimelineBhv __instance)
        {
            AltViewAnnouncer.AnnounceTimeline(__instance);
        }
    }

    [HarmonyPatch(typeof(KingdomMapEventsSidebarBhv), "ShowActiveSiegeTooltip")]
    internal static class KingdomMapSidebarActiveTooltipPatch
    {
        private static void Postfix(KingdomMapEventsSidebarBhv __instance)
        {
            // Both siege tooltip hooks share AnnounceSidebar, as the timeline hooks share theirs.
            AltViewAnnouncer.AnnounceSidebar(__instance);
        }
    }

    [HarmonyPatch(typeof(KingdomMapEventsSidebarBhv), "ShowNextSiegeTooltip")]
    internal static class KingdomMapSidebarNextTooltipPatch
    {
        private static void Postfix(KingdomMapEventsSidebarBhv __instance)
        {
            AltViewAnnouncer.AnnounceSidebar(__instance);
        }
    }

    [HarmonyPatch(typeof(KingdomMapGangEscalationBhv), "ToggleTooltip")]
    internal static class KingdomMapEscalationTooltipPatch
    {
        private static void Postfix(KingdomMapGangEscalationBhv __instance, bool __result)
        {
            // __result is ToggleTooltip's return value, passed on so the announcer receives the
            // bool the native method produced.
            AltViewAnnouncer.SetGangEscalation(__instance, __result);
        }
    }
}
