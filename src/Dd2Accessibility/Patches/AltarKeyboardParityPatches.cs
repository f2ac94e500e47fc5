/*
 * Passes lifecycle events of the Altar of Hope screen and its sub-screens to the accessibility
 * handlers through Harmony patches. Speech, focus and keyboard navigation then follow what the
 * game shows. Each patch only hands the patched instance and its arguments to static methods of
 * AltarScreenReader, AltarNavigation or AltarItemSpeech, and no state is kept here. Entering the
 * altar reports the screen at enter start and places focus at enter complete; exit complete clears
 * navigation before reporting the close. Sub-screens report opening when pushed, and most clear
 * navigation in a prefix when popped. Two coroutine patches hold back navigation setup until the
 * game has finished filling the screen.
 */
using System.Collections;
using System.Collections.Generic;
using AltarAccessibility;
using Assets.Code.Game;
using Assets.Code.UI;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using HarmonyLib;
using UnityEngine;

namespace Dd2Accessibility.Patches
{
    /// <summary>
    /// Groups the nested patch classes; each one targets the single game method named in its
    /// HarmonyPatch attribute.
    /// </summary>
    internal static class AltarKeyboardParityPatches
    {
        [HarmonyPatch(typeof(AltarOfHopeUiBhv), "OnGameModeEnterStart")]
        internal static class AltarOfHopeUiOnGameModeEnterStartPatch
        {
            private static void Postfix(AltarOfHopeUiBhv __instance, GameModeType enteringGameMode, bool isLoad)
            {
                // Only entry into ALTAR_OF_HOPE is passed on; any other entering mode returns
                // here, and isLoad is not used.
                if (enteringGameMode != GameModeType.ALTAR_OF_HOPE)
                {
                    return;
                }

                // This runs at enter start, before the FocusAltarHopeButton call made at enter
                // complete, so the screen is reported before focus is placed on it.
                AltarScreenReader.OnAltarHopeUiOpened(__instance);
            }
        }

        [HarmonyPatch(typeof(AltarOfHopeUiBhv), "OnGameModeEnterComplete")]
        internal static class AltarOfHopeUiOnGameModeEnterCompletePatch
        {
            private static void Postfix(AltarOfHopeUiBhv __instance, GameModeType enteringGameMode, bool isLoad)
            {
                if (enteringGameMode != GameModeType.ALTAR_OF_HOPE)
                {
                    return;
                }

                // Focus is placed only once entry has completed; this is the second of the two
                // calls made for one altar entry.
                AltarScreenReader.FocusAltarHopeButton(__instance);
            }
        }

        [HarmonyPatch(typeof(AltarOfHopeUiBhv), "OnGameModeExitComplete")]
        internal static class AltarOfHopeUiOnGameModeExitCompletePatch
        {
            /// <summary>
            /// Unlike the two enter patches, this one has no game-mode check, so it runs for
            /// whatever mode is exiting and passes that mode on unchanged.
            /// </summary>
            private static void Postfix(AltarOfHopeUiBhv __instance, GameModeType exitingGameMode)
            {
                // Navigation state is reset before the screen reader is told of the close.
                AltarNavigation.ResetState();
                AltarScreenReader.OnAltarHopeUiClosed(__instance, exitingGameMode);
            }
        }

        [HarmonyPatch(typeof(SubScreenCollectionBhv), "EnableButtons")]
        internal static class SubScreenCollectionEnableButtonsPatch
        {
            private static void Postfix(SubScreenCollectionBhv __instance)
            {
                // Enabling the collection's buttons is treated as the collection being opened.
                AltarScreenReader.OnSubScreenCollectionOpened(__instance);
            }
        }

        [HarmonyPatch(typeof(SubScreenCollectionBhv), "HideButtons")]
        internal static class SubScreenCollectionHideButtonsPatch
        {
            private static void Postfix(SubScreenCollectionBhv __instance, List<GameObject> exceptions)
            {
                // HideButtons goes to the same open handler as EnableButtons; the exceptions list
                // is not used.
                AltarScreenReader.OnSubScreenCollectionOpened(__instance);
            }
        }

        [HarmonyPatch(typeof(SubScreenCollectionBhv), "ToggleSubScreenElement")]
        internal static class SubScreenCollectionToggleSubScreenElementPatch
        {
            /// <summary>
            /// As a prefix this runs before the game toggles the element, so the reader sees the
            /// collection and element before the game changes them.
            /// </summary>
            private static void Prefix(SubScreenCollectionBhv __instance, ISubscreenContent element)
            {
                AltarScreenReader.OnSubScreenCollectionOpened(__instance);
                AltarScreenReader.ReportContentAdded(__instance, element);
            }

            private static void Postfix(SubScreenCollectionBhv __instance, ISubscreenContent element, bool __result)
            {
                // __result is the bool the game's ToggleSubScreenElement returned. Both handlers
                // receive it, the content report first and the content-changed call second.
                AltarScreenReader.ReportContentAddedWithState(__instance, element, __result);
                AltarScreenReader.OnSubScreenContentChanged(__instance, element, __result);
            }
        }

        [HarmonyPatch(typeof(SubScreenCollectionBhv), "HandlePanelChange")]
        internal static class SubScreenCollectionHandlePanelChangePatch
        {
            private static void Prefix(SubScreenCollectionBhv __instance, int direction)
            {
                // The index is reported before the panel moves by direction. The postfix reports
                // the position after the move with the same direction, so each panel change
                // produces a before report and an after report.
                AltarScreenReader.ReportSubScreenIndex(__instance, direction);
            }

            private static void Postfix(SubScreenCollectionBhv __instance, int direction)
            {
                AltarScreenReader.ReportSubScreenPosition(__instance, direction);
            }
        }

        [HarmonyPatch(typeof(SubScreenCollectionBhv), "OnDisable")]
        internal static class SubScreenCollectionOnDisablePatch
        {
            private static void Postfix(SubScreenCollectionBhv __instance)
            {
                // Disabling the collection component is treated as its close.
                AltarScreenReader.OnSubScreenCollectionClosed(__instance);
            }
        }

        [HarmonyPatch(typeof(AltarMemorySubScreenBhv), "OnScreenPushed")]
        internal static class AltarMemorySubScreenOnScreenPushedPatch
        {
            private static void Postfix(AltarMemorySubScreenBhv __instance, UiScreenPushParams pushParams)
            {
                // The memory sub-screen has its own open handler, called before the shared
                // OnSubScreenElementOpened that the other pushed patches also use.
                AltarScreenReader.OnMemorySubScreenOpened(__instance);
                AltarScreenReader.OnSubScreenElementOpened(__instance);
            }
        }

        [HarmonyPatch(typeof(AltarGeneralSubScreenBhv), "OnScreenPushed")]
        internal static class AltarGeneralSubScreenOnScreenPushedPatch
        {
            private static void Postfix(AltarGeneralSubScreenBhv __instance, UiScreenPushParams pushParams)
            {
                // Navigation for the general sub-screen is set up before the screen is reported as
                // opened.
                AltarNavigation.SetUpGeneralScreen(__instance);
                AltarScreenReader.OnSubScreenElementOpened(__instance);
            }
        }

        [HarmonyPatch(typeof(AltarGeneralSubScreenBhv), "OnScreenPopped")]
        internal static class AltarGeneralSubScreenOnScreenPoppedPatch
        {
            private static void Prefix(AltarGeneralSubScreenBhv __instance)
            {
                // As a prefix, navigation lets go of the element before the game's OnScreenPopped
                // runs; the class, item, cosmetic and collection pops below do the same.
                AltarNavigation.OnElementDisabled(__instance);
            }
        }

        [HarmonyPatch(typeof(AltarClassSubScreenBhv), "InitializeProgressTracks")]
        internal static class AltarClassSubScreenInitializeProgressTracksPatch
        {
            /// <summary>
            /// Harmony passes in the coroutine the game built as __result and uses the returned
            /// iterator in its place. Each step is yielded on, so the game's timing is kept.
            /// SetUpClassScreen runs only after the original coroutine has run to its end, and
            /// never if enumeration stops early. Because this is an iterator method, none of it
            /// runs until the caller starts enumerating.
            /// </summary>
            private static IEnumerator Postfix(IEnumerator __result, AltarClassSubScreenBhv __instance)
            {
                while (__result.MoveNext())
                {
                    yield return __result.Current;
                }

                AltarNavigation.SetUpClassScreen(__instance);
            }
        }

        [HarmonyPatch(typeof(AltarClassSubScreenBhv), "OnScreenPopped")]
        internal static class AltarClassSubScreenOnScreenPoppedPatch
        {
            private static void Prefix(AltarClassSubScreenBhv __instance)
            {
                AltarNavigation.OnElementDisabled(__instance);
            }
        }

        [HarmonyPatch(typeof(AltarItemSubScreenBhv), "OnScreenPushed")]
        internal static class AltarItemSubScreenOnScreenPushedPatch
        {
            private static void Postfix(AltarItemSubScreenBhv __instance, UiScreenPushParams pushParams)
            {
                AltarScreenReader.OnSubScreenElementOpened(__instance);
            }
        }

        [HarmonyPatch(typeof(AltarItemSubScreenBhv), "PlayRewardPresentation")]
        internal static class AltarItemSubScreenPlayRewardPresentationPatch
        {
            private static void Postfix(AltarItemSubScreenBhv __instance, string itemId)
            {
                // The item is announced after the game's reward presentation has started, using
                // the itemId the game was given.
                AltarItemSpeech.AnnounceItem(__instance, itemId);
            }
        }

        [HarmonyPatch(typeof(AltarItemSubScreenBhv), "OnScreenPopped")]
        internal static class AltarItemSubScreenOnScreenPoppedPatch
        {
            private static void Prefix(AltarItemSubScreenBhv __instance)
            {
                AltarNavigation.OnElementDisabled(__instance);
            }
        }

        [HarmonyPatch(typeof(AltarCosmeticSubScreenBhv), "OnScreenPushed")]
        internal static class AltarCosmeticSubScreenOnScreenPushedPatch
        {
            private static void Postfix(AltarCosmeticSubScreenBhv __instance, UiScreenPushParams pushParams)
            {
                AltarScreenReader.OnSubScreenElementOpened(__instance);
            }
        }

        [HarmonyPatch(typeof(AltarCosmeticSubScreenBhv), "OnScreenPopped")]
        internal static class AltarCosmeticSubScreenOnScreenPoppedPatch
        {
            private static void Prefix(AltarCosmeticSubScreenBhv __instance)
            {
                AltarNavigation.OnElementDisabled(__instance);
            }
        }

        [HarmonyPatch(typeof(AltarOptionsSubscreenBhv), "OnScreenPushed")]
        internal static class AltarOptionsSubscreenOnScreenPushedPatch
        {
            private static void Postfix(AltarOptionsSubscreenBhv __instance, UiScreenPushParams pushParams)
            {
                AltarScreenReader.OnSubScreenElementOpened(__instance);
            }
        }

        [HarmonyPatch(typeof(AltarCollectionSubscreenBhv), "PopulateItems")]
        internal static class AltarCollectionSubscreenPopulateItemsPatch
        {
            /// <summary>
            /// This uses the same wrapping as the class sub-screen patch. The lines after the loop
            /// run only once the game's PopulateItems coroutine has yielded its last step.
            /// </summary>
            private static IEnumerator Postfix(IEnumerator __result, AltarCollectionSubscreenBhv __instance)
            {
                while (__result.MoveNext())
                {
                    yield return __result.Current;
                }

                // Navigation is built first, then focus is requested on the collection sub-screen.
                AltarNavigation.SetUpCollectionScreen(__instance);
                AltarScreenReader.FocusCollectionSubscreen(__instance);
            }
        }

        [HarmonyPatch(typeof(AltarCollectionSubscreenBhv), "OnScreenPopped")]
        internal static class AltarCollectionSubscreenOnScreenPoppedPatch
        {
            private static void Prefix(AltarCollectionSubscreenBhv __instance)
            {
                AltarNavigation.OnElementDisabled(__instance);
            }
        }

        [HarmonyPatch(typeof(AltarMemorySubScreenBhv), "OnScreenPopped")]
        internal static class AltarMemorySubScreenOnScreenPoppedPatch
        {
            /// <summary>
            /// Unlike the other sub-screen pops, the memory sub-screen reports its close in a
            /// postfix, after the game's OnScreenPopped has run, and it does not call
            /// AltarNavigation.
            /// </summary>
            private static void Postfix(AltarMemorySubScreenBhv __instance)
            {
                AltarScreenReader.OnMemorySubScreenClosed(__instance);
            }
        }

        [HarmonyPatch(typeof(AltarMemorySelectionPanelBhv), "Open")]
        internal static class AltarMemorySelectionPanelOpenPatch
        {
            private static void Postfix(AltarMemorySelectionPanelBhv __instance)
            {
                // Open and OpenReroll share this handler, so a reroll panel is reported the same
                // way as a first opening.
                AltarScreenReader.OnMemorySelectionPanelOpened(__instance);
            }
        }

        [HarmonyPatch(typeof(AltarMemorySelectionPanelBhv), "OpenReroll")]
        internal static class AltarMemorySelectionPanelOpenRerollPatch
        {
            private static void Postfix(AltarMemorySelectionPanelBhv __instance)
            {
                AltarScreenReader.OnMemorySelectionPanelOpened(__instance);
            }
        }

        [HarmonyPatch(typeof(AltarMemoryBhv), "SelectMemory")]
        internal static class AltarMemorySelectMemoryPatch
        {
            private static void Postfix(AltarMemoryBhv __instance)
            {
                // The memory is reported as focused after the game's SelectMemory has run.
                AltarScreenReader.OnMemoryFocused(__instance);
            }
        }
    }
}
