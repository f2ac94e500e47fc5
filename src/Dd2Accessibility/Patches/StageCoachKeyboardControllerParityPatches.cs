/*
 * Gives the stage coach configuration screen keyboard and controller handling. When the screen
 * finishes opening, the announcer attaches, focus is set and the input relay records it as
 * current. When it is popped, the same three steps are undone in the same order. Previous and next
 * filter inputs go to the focus helper with their input values after the game handles them, as
 * does the upgrade container's slot-select event.
 */
using AccessibilityAnnouncements;
using Assets.Code.Inputs;
using Assets.Code.Item.Events;
using Assets.Code.UI.Items;
using Assets.Code.UI.Screens;
using HarmonyLib;

namespace Dd2Accessibility.Patches
{
    internal static class StageCoachKeyboardControllerParityPatches
    {
        [HarmonyPatch(
            typeof(StageCoachConfigUiBhv),
            nameof(StageCoachConfigUiBhv.OnFinishedOpening))]
        internal static class StageCoachConfigOnFinishedOpeningPatch
        {
            private static void Postfix(StageCoachConfigUiBhv __instance)
            {
                // The attach, focus and relay steps run in this order, and the pop hook mirrors
                // it, so all three helpers work with the same screen instance.
                StageCoachAnnouncer.Attach(__instance);
                StageCoachFocusHelper.FocusConfigScreen(__instance);
                StageCoachInputRelay.SetCurrentScreen(__instance);
            }
        }

        [HarmonyPatch(
            typeof(StageCoachConfigUiBhv),
            nameof(StageCoachConfigUiBhv.OnScreenPopped))]
        internal static class StageCoachConfigOnScreenPoppedPatch
        {
            private static void Postfix(StageCoachConfigUiBhv __instance)
            {
                StageCoachAnnouncer.Detach(__instance);
                StageCoachFocusHelper.ReleaseConfigScreen(__instance);
                StageCoachInputRelay.ClearCurrentScreen(__instance);
            }
        }

        [HarmonyPatch(
            typeof(StageCoachConfigUiBhv),
            nameof(StageCoachConfigUiBhv.HandlePrevFilter))]
        internal static class StageCoachConfigHandlePrevFilterPatch
        {
            /// <summary>
            /// Shares OnInputPerformed with the next-filter hook, so both directions take one path.
            /// </summary>
            private static void Postfix(
                StageCoachConfigUiBhv __instance,
                InputActionDelegateValues values)
            {
                StageCoachFocusHelper.OnInputPerformed(
                    __instance,
                    values);
            }
        }

        [HarmonyPatch(
            typeof(StageCoachConfigUiBhv),
            nameof(StageCoachConfigUiBhv.HandleNextFilter))]
        internal static class StageCoachConfigHandleNextFilterPatch
        {
            private static void Postfix(
                StageCoachConfigUiBhv __instance,
                InputActionDelegateValues values)
            {
                StageCoachFocusHelper.OnInputPerformed(
                    __instance,
                    values);
            }
        }

        [HarmonyPatch(
            typeof(InventoryItemContainerStageCoachUpgradeBhv),
            nameof(InventoryItemContainerStageCoachUpgradeBhv.HandleBeginInventoryItemSlotSelect))]
        internal static class StageCoachUpgradeContainerHandleBeginInventoryItemSlotSelectPatch
        {
            /// <summary>
            /// evt binds by name to the original handler's event parameter and is passed on
            /// unchanged.
            /// </summary>
            private static void Postfix(
                InventoryItemContainerStageCoachUpgradeBhv __instance,
                EventBeginInventoryItemSlotSelect evt)
            {
                StageCoachFocusHelper.FocusUpgradeSlot(
                    __instance,
                    evt);
            }
        }
    }
}
