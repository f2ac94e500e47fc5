/*
 * Turns minimap manager calls into speech and vehicle-guard bookkeeping. Showing is bracketed by a
 * prefix and postfix that share a state flag, so the opening announcement and vehicle registration
 * happen only on a hidden-to-shown change. Hiding refreshes the registration, and each directional
 * move speaks the node that is now current.
 */
using Accessibility.ScreenNavigation;
using Assets.Code.Map.Minimap;
using HarmonyLib;

namespace Dd2Accessibility.Patches
{
    internal static class MinimapPatches
    {
        [HarmonyPatch(typeof(MinimapMgrBhv), nameof(MinimapMgrBhv.ShowMinimap))]
        internal static class MinimapShowPatch
        {
            private static void Prefix(MinimapMgrBhv __instance, out bool __state)
            {
                // Read before the original ShowMinimap runs, so it holds the state from before the
                // call; a null instance counts as hidden.
                __state = __instance != null && __instance.IsShowing;
            }

            private static void Postfix(MinimapMgrBhv __instance, bool __state)
            {
                if (!__state)
                {
                    MinimapSpeech.AnnounceOpened(__instance);
                    VehicleDriveGuard.RegisterVehicle(__instance);
                }
            }
        }

        [HarmonyPatch(typeof(MinimapMgrBhv), nameof(MinimapMgrBhv.HideMinimap))]
        internal static class MinimapHidePatch
        {
            private static void Postfix(MinimapMgrBhv __instance)
            {
                VehicleDriveGuard.UpdateVehicleRegistration(__instance);
            }
        }

        [HarmonyPatch(typeof(MinimapMgrBhv), nameof(MinimapMgrBhv.MoveToDirection))]
        internal static class MinimapMoveToDirectionPatch
        {
            private static void Postfix(MinimapMgrBhv __instance)
            {
                MinimapSpeech.AnnounceCurrentNode(__instance);
            }
        }
    }
}
