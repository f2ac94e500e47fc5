/*
 * Makes the hospital usable by keyboard. Pushing the hospital screen announces it. Finishing
 * opening and the healing, quirks and store open handlers each start the action controller's
 * screen coroutine, each with its own reason string. Party browser left and right select are
 * offered to the action controller first, and the native handler runs only if the controller does
 * not handle them. Selecting player or store inventory items calls the controller's counting
 * methods.
 */
using Assets.Code.Inputs;
using Assets.Code.UI.Events;
using Assets.Code.UI.Items;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using HarmonyLib;

namespace Dd2Accessibility.Patches
{
    internal static class HospitalKeyboardNavigationPatches
    {
        [HarmonyPatch(
            typeof(HospitalScreenBhv),
            nameof(HospitalScreenBhv.OnScreenPushed)
        )]
        internal static class HospitalOnScreenPushedPatch
        {
            private static void Postfix(HospitalScreenBhv __instance)
            {
                global::KingdomAccessibility.SubScreenElementAnnouncer.AnnounceSubScreenElement(__instance);
            }
        }

        [HarmonyPatch(
            typeof(SubScreenElementBhv),
            nameof(SubScreenElementBhv.OnFinishedOpening)
        )]
        internal static class HospitalFinishedOpeningPatch
        {
            private static void Postfix(SubScreenElementBhv __instance)
            {
                // OnFinishedOpening is patched on the base SubScreenElementBhv, so this postfix
                // sees every subscreen element. The type test limits the work to the hospital
                // screen.
                if (__instance is HospitalScreenBhv hospitalScreen)
                {
                    // The reason string tells the controller which of the four hooks started the
                    // coroutine: finished-opening, healing-open, quirks-open or store-open.
                    global::Accessibility.HospitalActionController.StartScreenCoroutine(
                        hospitalScreen,
                        "finished-opening"
                    );
                }
            }
        }

        [HarmonyPatch(
            typeof(HospitalScreenBhv),
            nameof(HospitalScreenBhv.OnHealingOpen)
        )]
        internal static class HospitalOnHealingOpenPatch
        {
            private static void Postfix(HospitalScreenBhv __instance)
            {
                global::Accessibility.HospitalActionController.StartScreenCoroutine(
                    __instance,
                    "healing-open"
                );
            }
        }

        [HarmonyPatch(
            typeof(HospitalScreenBhv),
            nameof(HospitalScreenBhv.OnQuirksOpen)
        )]
        internal static class HospitalOnQuirksOpenPatch
        {
            private static void Postfix(HospitalScreenBhv __instance)
            {
                global::Accessibility.HospitalActionController.StartScreenCoroutine(
                    __instance,
                    "quirks-open"
                );
            }
        }

        [HarmonyPatch(
            typeof(HospitalScreenBhv),
            nameof(HospitalScreenBhv.OnStoreOpen)
        )]
        internal static class HospitalOnStoreOpenPatch
        {
            private static void Postfix(HospitalScreenBhv __instance)
            {
                global::Accessibility.HospitalActionController.StartScreenCoroutine(
                    __instance,
                    "store-open"
                );
            }
        }

        [HarmonyPatch(
            typeof(PartyBrowserBhv),
            nameof(PartyBrowserBhv.HandleInputSelectLeftPressed)
        )]
        internal static class HospitalPartyBrowserSelectLeftPatch
        {
            private static bool Prefix(
                PartyBrowserBhv __instance,
                string action,
                InputActionDelegateValues values
            )
            {
                // The controller's answer is inverted. When it handles the input (true), the
                // prefix returns false and the native handler is skipped. When it does not
                // (false), the native left select runs as usual.
                return !global::Accessibility.HospitalActionController.TryHandleBrowserInput(
                    __instance,
                    action,
                    values
                );
            }
        }

        [HarmonyPatch(
            typeof(PartyBrowserBhv),
            nameof(PartyBrowserBhv.HandleInputSelectRightPressed)
        )]
        internal static class HospitalPartyBrowserSelectRightPatch
        {
            private static bool Prefix(
                PartyBrowserBhv __instance,
                string action,
                InputActionDelegateValues values
            )
            {
                // This follows the same contract as the left select prefix, for the right select
                // handler.
                return !global::Accessibility.HospitalActionController.TryHandleBrowserInput(
                    __instance,
                    action,
                    values
                );
            }
        }

        [HarmonyPatch(
            typeof(PlayerInventoryItemBhv),
            nameof(PlayerInventoryItemBhv.OnSelect)
        )]
        internal static class HospitalPlayerInventoryItemOnSelectPatch
        {
            private static void Postfix(PlayerInventoryItemBhv __instance)
            {
                // This is called after every native OnSelect of a player inventory item.
                global::Accessibility.HospitalActionController.CountPlayerItems(
                    __instance
                );
            }
        }

        [HarmonyPatch(
            typeof(StoreInventoryItemBhv),
            nameof(StoreInventoryItemBhv.OnSelect)
        )]
        internal static class HospitalStoreInventoryItemOnSelectPatch
        {
            private static void Postfix(StoreInventoryItemBhv __instance)
            {
                // This is the store-side counterpart, called after every native OnSelect of a
                // store item.
                global::Accessibility.HospitalActionController.CountStoreItems(
                    __instance
                );
            }
        }
    }
}
