/*
 * Keeps inventory screens navigable for accessibility. Opening the inventory updates the move
 * controller and then announces the inventory. Filter changes and any screen finishing closing
 * also reach InventoryNavigator. Around Start on the navigation-deactivating component, the prefix
 * saves its Navigation and the postfix restores it, and native device-change handling is logged.
 * Item drag start and stop feed the move controller, and the driving input blocker reports active
 * whenever the inventory is open.
 */
using System;
using Accessibility;
using Assets.Code.Inputs;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using HarmonyLib;
using UnityEngine.UI;

namespace Dd2Accessibility.Patches
{
    internal static class DrivingPlayerInventoryAccessibilityPatches
    {
        [HarmonyPatch(typeof(InventoryUiBhv), nameof(InventoryUiBhv.OnScreenOpenCompleted))]
        internal static class InventoryUiOnScreenOpenCompletedPatch
        {
            private static void Postfix(InventoryUiBhv __instance)
            {
                // InventoryUiBhv.OnScreenOpenCompleted is also patched in
                // HeroSelectSidePanelPatches, so that postfix runs as well.
                global::Accessibility.InventoryMoveController.OnInventoryScreenChanged(__instance);
                global::Accessibility.InventoryNavigator.AnnounceInventory(__instance);
            }
        }

        [HarmonyPatch(typeof(UiScreenBhv), nameof(UiScreenBhv.OnFinishedClosing))]
        internal static class UiScreenOnFinishedClosingPatch
        {
            /// <summary>
            /// This is patched on the base UiScreenBhv, so every screen that finishes closing
            /// reaches AnnounceScreen. No screen type filter is applied here.
            /// </summary>
            private static void Postfix(UiScreenBhv __instance)
            {
                global::Accessibility.InventoryNavigator.AnnounceScreen(__instance);
            }
        }

        /// <summary>
        /// HandleFilterChagned is the member's spelling as it stands, and nameof keeps the patch
        /// bound to that member.
        /// </summary>
        [HarmonyPatch(typeof(InventoryUiBhv), nameof(InventoryUiBhv.HandleFilterChagned))]
        internal static class InventoryUiHandleFilterChangedPatch
        {
            private static void Postfix(InventoryUiBhv __instance)
            {
                global::Accessibility.InventoryNavigator.OnInventoryChanged(__instance);
            }
        }

        [HarmonyPatch(typeof(DeactivateNavigationOnInputDeviceBhv), "Start")]
        internal static class DeactivateNavigationOnInputDeviceStartPatch
        {
            private static void Prefix(
                DeactivateNavigationOnInputDeviceBhv __instance,
                out global::System.Nullable<UnityEngine.UI.Navigation> __state
            )
            {
                // The Nullable lets SaveNavigation report that there is no saved value. Harmony
                // hands whatever it returns to the postfix through __state.
                __state = InventoryNavigator.SaveNavigation(__instance);
            }

            private static void Postfix(
                DeactivateNavigationOnInputDeviceBhv __instance,
                global::System.Nullable<UnityEngine.UI.Navigation> __state
            )
            {
                // The state is logged before the restore, so the log shows navigation as native
                // Start left it. default is passed as the device because this hook has no device
                // event to read one from.
                InventoryNavigator.LogNavigationState(__instance, "native-start", default);
                // Reapplies the value the prefix saved, after native Start has run.
                InventoryNavigator.RestoreNavigation(__instance, __state);
            }
        }

        [HarmonyPatch(
            typeof(DeactivateNavigationOnInputDeviceBhv),
            "HandleEventActiveInputDeviceChanged"
        )]
        internal static class DeactivateNavigationOnInputDeviceActiveInputDeviceChangedPatch
        {
            private static void Postfix(
                DeactivateNavigationOnInputDeviceBhv __instance,
                global::Assets.Code.UI.Events.EventActiveInputDeviceChanged evt
            )
            {
                // Only logging happens here. Unlike the Start hook, no restore follows a device
                // change.
                InventoryNavigator.LogNavigationState(
                    __instance,
                    "native-active-input-device-changed",
                    evt.m_inputDevice
                );
            }
        }

        [HarmonyPatch(typeof(PlayerInventoryItemBhv), nameof(PlayerInventoryItemBhv.OnDragStarted))]
        internal static class PlayerInventoryItemOnDragStartedPatch
        {
            private static void Postfix(PlayerInventoryItemBhv __instance)
            {
                // Drag start reports focus gained, and drag stop below reports focus lost.
                global::Accessibility.InventoryMoveController.OnItemFocusChanged(__instance);
            }
        }

        [HarmonyPatch(typeof(PlayerInventoryItemBhv), nameof(PlayerInventoryItemBhv.OnDragStopped))]
        internal static class PlayerInventoryItemOnDragStoppedPatch
        {
            private static void Postfix(PlayerInventoryItemBhv __instance)
            {
                global::Accessibility.InventoryMoveController.OnItemFocusLost(__instance);
            }
        }

        [HarmonyPatch(
            typeof(CommonUiBhv),
            "IsDrivingInputBlockerActive",
            MethodType.Getter
        )]
        internal static class CommonUiIsDrivingInputBlockerActivePatch
        {
            private static void Postfix(CommonUiBhv __instance, ref bool __result)
            {
                // This can only raise the result. A native true is kept, and a native false
                // becomes true when the inventory is active. For example, false with the inventory
                // open yields true, and false with it closed stays false.
                if (!__result && __instance.IsInventoryActive)
                {
                    __result = true;
                }
            }
        }
    }
}
