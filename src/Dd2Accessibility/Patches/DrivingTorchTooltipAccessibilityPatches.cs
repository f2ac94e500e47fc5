/*
 * Announces the stage coach torch tooltip. The torch widget is registered with HoverAnnouncer once
 * its event listeners are added and unregistered before they are removed. A performed ShowTorch
 * hotkey on a hover-state widget triggers the announcement.
 */
using Assets.Code.UI;
using HarmonyLib;

namespace Dd2Accessibility.Patches
{
    internal static class DrivingTorchTooltipAccessibilityPatches
    {
        [HarmonyPatch(typeof(StageCoachTorchUiBhv), nameof(StageCoachTorchUiBhv.AddEventListeners))]
        internal static class StageCoachTorchAddEventListenersPatch
        {
            private static void Postfix(StageCoachTorchUiBhv __instance)
            {
                global::Accessibility.HoverAnnouncer.Register(__instance);
            }
        }

        [HarmonyPatch(typeof(StageCoachTorchUiBhv), nameof(StageCoachTorchUiBhv.RemoveEventListeners))]
        internal static class StageCoachTorchRemoveEventListenersPatch
        {
            /// <summary>
            /// This is a prefix, so unregistering happens while the widget's listeners are still
            /// attached.
            /// </summary>
            private static void Prefix(StageCoachTorchUiBhv __instance)
            {
                global::Accessibility.HoverAnnouncer.Unregister(__instance);
            }
        }

        [HarmonyPatch(typeof(UIHoverStateBhv), nameof(UIHoverStateBhv.HandleInputHotKey))]
        internal static class UIHoverStateHotkeyPatch
        {
            private static void Postfix(UIHoverStateBhv __instance, string actionName, Assets.Code.Inputs.InputActionDelegateValues values)
            {
                // Any other action, or a ShowTorch call whose m_performed is false, returns
                // without announcing.
                if (actionName != "ShowTorch" || !values.m_performed)
                {
                    return;
                }

                global::Accessibility.HoverAnnouncer.Announce(__instance);
            }
        }
    }
}
