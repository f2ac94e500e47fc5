/*
 * Wires the options menu, its option widgets, key rebinding, confirmation dialogs and profile
 * creation to accessibility announcers and focus helpers. Opening and popping OptionsMenuUiBhv,
 * and changing its tabs, fan out to OptionsMenuAnnouncer, GraphicsOptionsAnnouncer,
 * GameplayOptionsAnnouncer, ControlsOptionsAnnouncer and OptionsMenuNavigator, with opening
 * registering the menu and popping unregistering it. Individual graphics and gameplay widgets
 * announce their current selection by passing their own type name as a string. Confirmation
 * dialogs are opened and announced at Init, registered when opening starts, can have their confirm
 * handler taken over, and are closed when closing completes. A resolution change arms dialog
 * speech for the length of that call.
 */
using Assets.Code.UI;
using Assets.Code.UI.Options;
using Assets.Code.UI.Widgets;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Code.Inputs;
using Assets.Code.UI.Screens;
using Assets.Code.Rendering;
using Accessibility;
using Accessibility.ScreenNavigation;
using AltarAccessibility;
using AccessibilityAnnouncements;

namespace Dd2Accessibility.Patches
{
    internal static class KeyboardFocusWorkaroundPatches
    {
        [HarmonyPatch(typeof(OptionsMenuUiBhv), "OnFinishedOpening")]
        internal static class OptionsMenuOnFinishedOpeningPatch
        {
            /// <summary>
            /// Focus moves to the first option control before any announcer or the navigator hears
            /// about the menu.
            /// </summary>
            private static void Postfix(OptionsMenuUiBhv __instance)
            {
                OptionsMenuFocuser.FocusFirstOptionControl(__instance);
                OptionsMenuAnnouncer.OnOptionsMenuOpened(__instance);
                GraphicsOptionsAnnouncer.AnnounceMenuOpened(__instance);
                GameplayOptionsAnnouncer.RegisterMenu(__instance);
                ControlsOptionsAnnouncer.AnnounceMenuOpened(__instance);
                OptionsMenuNavigator.RegisterMenu(__instance);
            }
        }

        [HarmonyPatch(typeof(OptionsMenuUiBhv), "OnScreenPopped")]
        internal static class OptionsMenuOnScreenPoppedPatch
        {
            /// <summary>
            /// Every helper told about the opening hears about the pop here, except
            /// OptionsMenuFocuser, which has no closing counterpart.
            /// </summary>
            private static void Postfix(OptionsMenuUiBhv __instance)
            {
                OptionsMenuAnnouncer.OnOptionsMenuClosed(__instance);
                GraphicsOptionsAnnouncer.TrackMenuClosed(__instance);
                GameplayOptionsAnnouncer.UnregisterMenu(__instance);
                ControlsOptionsAnnouncer.AnnounceMenuClosed(__instance);
                OptionsMenuNavigator.UnregisterMenu(__instance);
            }
        }

        [HarmonyPatch(typeof(OptionsMenuUiBhv), "HandleTabButtonClick")]
        internal static class OptionsMenuHandleTabButtonClickPatch
        {
            /// <summary>
            /// buttonIndex is the clicked tab's index as passed to HandleTabButtonClick, and it is
            /// forwarded unchanged to all five helpers in a fixed order.
            /// </summary>
            private static void Postfix(OptionsMenuUiBhv __instance, int buttonIndex)
            {
                OptionsMenuAnnouncer.OnOptionsTabChanged(__instance, buttonIndex);
                GraphicsOptionsAnnouncer.AnnounceTabFocus(__instance, buttonIndex);
                GameplayOptionsAnnouncer.NavigateToTab(__instance, buttonIndex);
                ControlsOptionsAnnouncer.SelectTab(__instance, buttonIndex);
                OptionsMenuNavigator.SelectTab(__instance, buttonIndex);
            }
        }

        [HarmonyPatch(typeof(OptionsMenuUiBhv), "GoBack")]
        internal static class OptionsMenuEditorPrefsGoBackPatch
        {
            /// <summary>
            /// The active tab button is read before GoBack runs and reaches the Postfix through
            /// __state, together with GoBack's bool result. SelectTabButton therefore gets the
            /// button as it was before the call, along with the outcome.
            /// </summary>
            private static void Prefix(OptionsMenuUiBhv __instance, out Button __state)
            {
                __state = OptionsMenuNavigator.GetActiveTabButton(__instance);
            }

            private static void Postfix(OptionsMenuUiBhv __instance, Button __state, bool __result)
            {
                OptionsMenuNavigator.SelectTabButton(__instance, __state, __result);
            }
        }

        [HarmonyPatch(typeof(OptionsMenuUiBhv), "OnFilterTextChanged")]
        internal static class OptionsMenuEditorPrefsFilterChangedPatch
        {
            /// <summary>
            /// Runs after each OnFilterTextChanged call, so focus is placed again every time the
            /// filter text changes.
            /// </summary>
            private static void Postfix(OptionsMenuUiBhv __instance)
            {
                OptionsMenuNavigator.FocusFirstEmptyField(__instance);
            }
        }

        [HarmonyPatch(typeof(OptionsItemBhv), "OnSliderValueChanged")]
        internal static class OptionsItemOnSliderValueChangedPatch
        {
            /// <summary>
            /// Slider changes reach the general, graphics and controls announcers.
            /// </summary>
            private static void Postfix(OptionsItemBhv __instance)
            {
                OptionsMenuAnnouncer.OnOptionItemSelected(__instance);
                GraphicsOptionsAnnouncer.AnnounceOptionItem(__instance);
                ControlsOptionsAnnouncer.AnnounceOptionItem(__instance);
            }
        }

        [HarmonyPatch(typeof(OptionsItemBhv), "OnOptionsToggle")]
        internal static class OptionsItemOnOptionsTogglePatch
        {
            private static void Postfix(OptionsItemBhv __instance)
            {
                OptionsMenuAnnouncer.OnOptionItemSelected(__instance);
                GraphicsOptionsAnnouncer.AnnounceOptionItem(__instance);
                // Toggles also reach GameplayOptionsAnnouncer, which slider changes do not.
                GameplayOptionsAnnouncer.AnnounceOptionItem(__instance);
                ControlsOptionsAnnouncer.AnnounceOptionItem(__instance);
            }
        }

        [HarmonyPatch(typeof(Assets.Code.UI.Widgets.LanguageWidgetBhv), "OnLanguageSelectionChanged")]
        internal static class LanguageWidgetOnSelectionChangedPatch
        {
            /// <summary>
            /// The widget's type name is passed as a plain string rather than as an instance; the
            /// selection patches below follow the same pattern.
            /// </summary>
            private static void Postfix()
            {
                GameplayOptionsAnnouncer.AnnounceSelection("LanguageWidgetBhv");
            }
        }

        [HarmonyPatch(typeof(InputDeviceHandlingWidgetBhv), "OnSelectionChanged")]
        internal static class InputDeviceHandlingOnSelectionChangedPatch
        {
            private static void Postfix()
            {
                GameplayOptionsAnnouncer.AnnounceSelection("InputDeviceHandlingWidgetBhv");
            }
        }

        /// <summary>
        /// Graphics widgets call GraphicsOptionsAnnouncer.AnnounceCurrentSelection rather than
        /// GameplayOptionsAnnouncer.AnnounceSelection, and each one passes its own type name.
        /// </summary>
        [HarmonyPatch(typeof(WindowModeWidgetBhv), "OnDropdownValueChanged")]
        internal static class WindowModeOnDropdownValueChangedPatch
        {
            private static void Postfix()
            {
                GraphicsOptionsAnnouncer.AnnounceCurrentSelection("WindowModeWidgetBhv");
            }
        }

        [HarmonyPatch(typeof(ScreenResolutionWidgetBhv), "OnResolutionSelectionChanged")]
        internal static class ScreenResolutionOnSelectionChangedPatch
        {
            private static void Postfix()
            {
                GraphicsOptionsAnnouncer.AnnounceCurrentSelection("ScreenResolutionWidgetBhv");
            }
        }

        [HarmonyPatch(typeof(ScreenResolutionWidgetBhv), "UpdateResolution")]
        internal static class ScreenResolutionUpdateResolutionPatch
        {
            /// <summary>
            /// Arm runs before UpdateResolution. The Finalizer runs after it even when it throws,
            /// so Disarm is reached on both normal and failing calls.
            /// </summary>
            private static void Prefix()
            {
                ConfirmationDialogSpeech.Arm();
            }

            private static void Finalizer()
            {
                ConfirmationDialogSpeech.Disarm();
            }
        }

        [HarmonyPatch(typeof(MonitorPickerBhv), "OnDropDown")]
        internal static class MonitorPickerOnDropDownPatch
        {
            private static void Postfix()
            {
                GraphicsOptionsAnnouncer.AnnounceCurrentSelection("MonitorPickerBhv");
            }
        }

        [HarmonyPatch(typeof(MaxFPSDropdownBhv), "OnDropdownChanged")]
        internal static class MaxFpsOnDropdownChangedPatch
        {
            private static void Postfix()
            {
                GraphicsOptionsAnnouncer.AnnounceCurrentSelection("MaxFPSDropdownBhv");
            }
        }

        [HarmonyPatch(typeof(VSyncToggleBhv), "OnValueChanged")]
        internal static class VSyncToggleOnValueChangedPatch
        {
            private static void Postfix()
            {
                GraphicsOptionsAnnouncer.AnnounceCurrentSelection("VSyncToggleBhv");
            }
        }

        [HarmonyPatch(typeof(QualityLevelSliderBhv), "HandleValueChanged")]
        internal static class QualityLevelOnValueChangedPatch
        {
            private static void Postfix()
            {
                GraphicsOptionsAnnouncer.AnnounceCurrentSelection("QualityLevelSliderBhv");
            }
        }

        /// <summary>
        /// Opening and closing the keybinding container announce entry and exit for the same
        /// widget.
        /// </summary>
        [HarmonyPatch(typeof(InputBindingsWidgetBhv), "OnKeybindingContainerOpen")]
        internal static class InputBindingsOnKeybindingContainerOpenPatch
        {
            private static void Postfix(InputBindingsWidgetBhv __instance)
            {
                ControlsOptionsAnnouncer.AnnounceBindingFocus(__instance);
            }
        }

        [HarmonyPatch(typeof(InputBindingsWidgetBhv), "OnKeybindingContainerClose")]
        internal static class InputBindingsOnKeybindingContainerClosePatch
        {
            private static void Postfix(InputBindingsWidgetBhv __instance)
            {
                ControlsOptionsAnnouncer.AnnounceBindingExit(__instance);
            }
        }

        [HarmonyPatch(typeof(RebindInputActionBhv), "OnInputActionSelected")]
        internal static class RebindInputActionOnInputActionSelectedPatch
        {
            private static void Postfix(RebindInputActionBhv __instance)
            {
                // The second argument names the hooked method, so the announcer can tell
                // selection, label refresh, reset and clear apart. The four rebind patches differ
                // only in that string.
                ControlsOptionsAnnouncer.AnnounceRebindAction(__instance, "OnInputActionSelected");
            }
        }

        [HarmonyPatch(typeof(RebindInputActionBhv), "RefreshLabels")]
        internal static class RebindInputActionRefreshLabelsPatch
        {
            private static void Postfix(RebindInputActionBhv __instance)
            {
                ControlsOptionsAnnouncer.AnnounceRebindAction(__instance, "RefreshLabels");
            }
        }

        [HarmonyPatch(typeof(RebindInputActionBhv), "ResetBinding")]
        internal static class RebindInputActionResetBindingPatch
        {
            private static void Postfix(RebindInputActionBhv __instance)
            {
                ControlsOptionsAnnouncer.AnnounceRebindAction(__instance, "ResetBinding");
            }
        }

        [HarmonyPatch(typeof(RebindInputActionBhv), "ClearBinding")]
        internal static class RebindInputActionClearBindingPatch
        {
            private static void Postfix(RebindInputActionBhv __instance)
            {
                ControlsOptionsAnnouncer.AnnounceRebindAction(__instance, "ClearBinding");
            }
        }

        [HarmonyPatch(typeof(ConfirmationDialogBhv), "Init")]
        internal static class ConfirmationDialogInitPatch
        {
            /// <summary>
            /// title, desc and the two button labels are matched by name to the parameters of Init.
            /// The tracker records the dialog first, and then speech and the announcer each receive
            /// the same text.
            /// </summary>
            private static void Postfix(ConfirmationDialogBhv __instance, string title, string desc, string confirmBtnLabel, string declineBtnLabel)
            {
                ConfirmationDialogTracker.OpenDialog(__instance, confirmBtnLabel, declineBtnLabel);
                ConfirmationDialogSpeech.AnnounceDialogOpened(__instance, title, desc, confirmBtnLabel, declineBtnLabel);
                ConfirmationDialogAnnouncer.AnnounceDialog(__instance, title, desc, confirmBtnLabel, declineBtnLabel);
            }
        }

        [HarmonyPatch(typeof(ConfirmationDialogBhv), "OnScreenOpenStart")]
        internal static class ConfirmationDialogOnScreenOpenStartPatch
        {
            private static void Postfix(ConfirmationDialogBhv __instance)
            {
                // Registration happens when the screen starts opening, as a separate step from
                // OpenDialog in Init.
                ConfirmationDialogTracker.RegisterDialog(__instance);
            }
        }

        [HarmonyPatch(typeof(ConfirmationDialogBhv), "HandleOnConfirmPressed")]
        internal static class ConfirmationDialogHandleOnConfirmPressedPatch
        {
            /// <summary>
            /// The bool from HandleAction is returned unchanged: true lets HandleOnConfirmPressed
            /// run and false skips it. Unlike the party browser prefixes, this result is not
            /// negated. actionname must keep the original's spelling for Harmony to bind it.
            /// </summary>
            private static bool Prefix(ConfirmationDialogBhv __instance, string actionname, InputActionDelegateValues values)
            {
                return ConfirmationDialogTracker.HandleAction(__instance, actionname, values);
            }
        }

        [HarmonyPatch(typeof(ConfirmationDialogBhv), "OnScreenCloseCompleted")]
        internal static class ConfirmationDialogOnScreenCloseCompletedPatch
        {
            private static void Postfix(ConfirmationDialogBhv __instance)
            {
                // The tracker closes the dialog before speech is told that it closed.
                ConfirmationDialogTracker.CloseDialog(__instance);
                ConfirmationDialogSpeech.OnDialogClosed(__instance);
            }
        }

        /// <summary>
        /// The reader attaches when the widget initializes, and focus moves to the confirm button
        /// once name editing completes.
        /// </summary>
        [HarmonyPatch(typeof(ProfileCreationWidgetBhv), "Init")]
        internal static class ProfileCreationWidgetInitPatch
        {
            private static void Postfix(ProfileCreationWidgetBhv __instance)
            {
                ProfileCreationReader.AttachToWidget(__instance);
            }
        }

        [HarmonyPatch(typeof(ProfileCreationWidgetBhv), "OnEditNameComplete")]
        internal static class ProfileCreationWidgetOnEditNameCompletePatch
        {
            private static void Postfix(ProfileCreationWidgetBhv __instance)
            {
                ProfileCreationReader.FocusConfirmButton(__instance);
            }
        }
    }
}
