/*
 * Makes route choice at driving intersections accessible. When an intersection calculates its
 * choices, its m_PreviewIcons list is read by reflection and handed to DrivingRouteAccessibility,
 * or null is handed on if reading fails. Road indicator focus and cancel are announced or cleared,
 * and the chosen option is announced when the selection event triggers. While the minimap is
 * visible, held-selection handling and clicks on road indicators are kept from running natively.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Accessibility;
using Accessibility.ScreenNavigation;
using Assets.Code.Map.Events;
using Assets.Code.Map.Generation;
using Assets.Code.Map.Generation.Row;
using Assets.Code.UI;
using Diagnostics;
using HarmonyLib;

namespace Dd2Accessibility.Patches
{
    internal static class DrivingRoutePatches
    {
        [HarmonyPatch(typeof(TriggerIntersectionBhv), nameof(TriggerIntersectionBhv.CalculatedChoices))]
        internal static class TriggerIntersectionCalculatedChoicesPatch
        {
            /// <summary>
            /// The field is looked up once when the patch class initialises. AccessTools.Field
            /// yields null when no such field exists, which the postfix checks on every call.
            /// </summary>
            private static readonly FieldInfo _previewIconsField = AccessTools.Field(
                typeof(TriggerIntersectionBhv),
                "m_PreviewIcons"
            );

            private static void Postfix(TriggerIntersectionBhv __instance)
            {
                IReadOnlyList<RoadIndicatorUIBhv> routeOptions = null;
                // Even in this case the announcer is still called, with null, so the route
                // announcement runs every time choices are calculated.
                if (_previewIconsField == null)
                {
                    ModLog.LogWarning2("Driving route choices patch failed: m_PreviewIcons field is unavailable.");
                    DrivingRouteAccessibility.AnnounceRoute(null);
                    return;
                }

                // Each listed reflection failure is logged and leaves routeOptions null. Other
                // exception types propagate out of the postfix.
                try
                {
                    object previewIconsValue = _previewIconsField.GetValue(__instance);
                    // The as cast gives null for a value of another type, so a null field value
                    // and a mismatched type both end as null. Only the mismatch is logged.
                    routeOptions = previewIconsValue as IReadOnlyList<RoadIndicatorUIBhv>;
                    if (previewIconsValue != null && routeOptions == null)
                    {
                        ModLog.LogWarning2(
                            "Driving route choices patch failed: m_PreviewIcons has invalid type " +
                            previewIconsValue.GetType().FullName +
                            "."
                        );
                    }
                }
                catch (TargetException exception)
                {
                    ModLog.LogWarning2($"Driving route choices patch failed: {exception}");
                }
                catch (FieldAccessException exception)
                {
                    ModLog.LogWarning2($"Driving route choices patch failed: {exception}");
                }
                catch (MemberAccessException exception)
                {
                    ModLog.LogWarning2($"Driving route choices patch failed: {exception}");
                }
                catch (ArgumentException exception)
                {
                    ModLog.LogWarning2($"Driving route choices patch failed: {exception}");
                }

                // This point is reached with the list on success, or with null after a null field
                // value, a wrong type or a caught exception.
                DrivingRouteAccessibility.AnnounceRoute(routeOptions);
            }
        }

        [HarmonyPatch(
            typeof(EventRoadIntersectionOptionSelected),
            nameof(EventRoadIntersectionOptionSelected.Trigger)
        )]
        internal static class RoadIntersectionOptionSelectedTriggerPatch
        {
            /// <summary>
            /// The parameters are bound by name to Trigger's arguments, which supply the chosen
            /// option index and destination node.
            /// </summary>
            private static void Postfix(
                int intersectionOptionIndex,
                MapObjectNode destination
            )
            {
                DrivingRouteAccessibility.AnnounceSelection(intersectionOptionIndex, destination);
            }
        }

        [HarmonyPatch(typeof(RoadIndicatorUIBhv), nameof(RoadIndicatorUIBhv.InputSelectionHeld))]
        internal static class RoadIndicatorInputSelectionHeldPatch
        {
            private static bool Prefix()
            {
                // Returning false while the minimap is visible skips the native held-selection
                // handling.
                return !VehicleDriveGuard.IsMinimapVisible();
            }

            /// <summary>
            /// Harmony runs postfixes even when a prefix skipped the original, so focus is
            /// announced whether or not the minimap blocked the input.
            /// </summary>
            private static void Postfix(
                RoadIndicatorUIBhv __instance
            )
            {
                DrivingRouteAccessibility.AnnounceFocus(__instance);
            }
        }

        [HarmonyPatch(typeof(RoadIndicatorUIBhv), nameof(RoadIndicatorUIBhv.OnClick))]
        internal static class RoadIndicatorOnClickPatch
        {
            private static bool Prefix(RoadIndicatorUIBhv __instance)
            {
                // With the minimap hidden, the native click proceeds unchanged.
                if (!VehicleDriveGuard.IsMinimapVisible())
                {
                    return true;
                }

                // With the minimap visible, focus is cleared and the block is logged. Returning
                // false then stops the native click, so no route is chosen.
                DrivingRouteAccessibility.ClearFocus(__instance);
                ModLog.LogLabeled("RoadIndicator", "route_selection_blocked,minimap-active");
                return false;
            }
        }

        [HarmonyPatch(
            typeof(RoadIndicatorUIBhv),
            nameof(RoadIndicatorUIBhv.InputSelectionCancel)
        )]
        internal static class RoadIndicatorInputSelectionCancelPatch
        {
            private static void Postfix(RoadIndicatorUIBhv __instance)
            {
                // Cancelling a selection clears the focus recorded for this indicator.
                DrivingRouteAccessibility.ClearFocus(__instance);
            }
        }
    }
}
