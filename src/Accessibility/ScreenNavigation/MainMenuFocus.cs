/*
 * Keeps gamepad focus on the main menu usable. It reads the menu's button list, campaign button
 * and friends-list button from private fields by reflection, links the focusable ones in a closed
 * loop and picks a starting selection. SetScreen must run first, since every other entry point
 * acts only on the screen it stored. SetScreen also subscribes to input-device changes, so the
 * loop is rebuilt when the gamepad returns and undone for other devices. Each pass records every
 * button's original navigation once and restores it before relinking, so links never stack up.
 * BindController adds a one-shot hook on the menu's timeline that focuses the join button when the
 * transition stops.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Code.Events;
using Assets.Code.Inputs;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Dd2Accessibility;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Diagnostics;
using HarmonyLib;
using KingdomAccessibility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Accessibility.ScreenNavigation
{
    internal static class MainMenuFocus
    {
        /// <summary>
        /// Passed as the priority argument when SetScreen registers the input-device listener.
        /// </summary>
        private const int MaxFocusPriority = -1000;

        /// <summary>
        /// Private members of the game's menu screen, read by reflection. A null FieldInfo does not
        /// throw here; the getters below report it through AnnounceFailureOnce.
        /// </summary>
        private static readonly FieldInfo MenuObjectsField = AccessTools.Field(typeof(MainMenuUiScreenBhv), "m_menuObjects");
        private static readonly FieldInfo CampaignButtonField = AccessTools.Field(typeof(MainMenuUiScreenBhv), "m_campaignMenuButton");
        private static readonly FieldInfo FriendsListField = AccessTools.Field(typeof(MainMenuUiScreenBhv), "m_friendsListButton");
        /// <summary>
        /// Original navigation of every button seen since tracking began, keyed by its Selectable.
        /// Filled once per button, so later relinking cannot overwrite the original.
        /// RestoreMenuInteractivity writes it back, and only StopTrackingScreen empties it.
        /// </summary>
        private static readonly Dictionary<Selectable, Navigation> ProtectedNavigations = new Dictionary<Selectable, Navigation>();

        /// <summary>
        /// The only screen the focus policy acts on; calls for any other screen are ignored.
        /// </summary>
        private static MainMenuUiScreenBhv? trackedScreen;
        private static PlayableDirector? trackedTransitionDirector;
        private static bool gamepadModeListenerRegistered;
        /// <summary>
        /// Set after the first spoken failure, so repeated errors are logged but not spoken again.
        /// Reset when tracking stops.
        /// </summary>
        private static bool failureAnnounced;

        /// <summary>
        /// Starts tracking a screen and applies the policy without moving focus. Switching to a
        /// different screen first tears down the old one, which restores its navigation and
        /// unsubscribes its listener. Calling again with the same screen only reapplies the policy.
        /// </summary>
        public static void SetScreen(MainMenuUiScreenBhv screen)
        {
            if (screen == null)
            {
                // Returns before touching tracking, so a null screen leaves any currently tracked
                // screen in place.
                AnnounceFailureOnce(Strings.MenuAccessibility.ScreenMissing);
                return;
            }

            if (trackedScreen != screen)
            {
                StopTrackingScreen();

                trackedScreen = screen;
                EventManager.AddListener<EventActiveInputDeviceChanged>(
                    OnActiveInputDeviceChanged,
                    false,
                    MaxFocusPriority);
                gamepadModeListenerRegistered = true;
            }

            ApplyMenuFocusPolicy(
                screen,
                Strings.MenuAccessibility.FocusReasonScreenChanged,
                false);
        }

        /// <summary>
        /// OpenScreen, CloseScreen and ReopenScreen differ only in the logged reason. All three may
        /// move focus, and all do nothing unless the screen is the tracked, active one.
        /// </summary>
        public static void OpenScreen(MainMenuUiScreenBhv screen)
        {
            ApplyMenuFocusPolicy(
                screen,
                Strings.MenuAccessibility.FocusReasonScreenOpened,
                true);
        }

        public static void CloseScreen(MainMenuUiScreenBhv screen)
        {
            ApplyMenuFocusPolicy(
                screen,
                Strings.MenuAccessibility.FocusReasonScreenClosed,
                true);
        }

        public static void ReopenScreen(MainMenuUiScreenBhv screen)
        {
            ApplyMenuFocusPolicy(
                screen,
                Strings.MenuAccessibility.FocusReasonScreenReopened,
                true);
        }

        /// <summary>
        /// Returns silently unless SetScreen has already stored a screen. Hooks the controller's
        /// PlayableDirector so that OnTransitionStopped can set focus once the menu transition
        /// finishes.
        /// </summary>
        internal static void BindController(MainMenuControllerBhv controller)
        {
            if (controller == null || trackedScreen == null)
            {
                return;
            }

            var director = controller.GetComponent<PlayableDirector>();
            if (director == null)
            {
                AnnounceFailureOnce(Strings.MenuAccessibility.FailureMainMenuPlayableMissing);
                return;
            }

            // Drops any earlier subscription, so a rebind never leaves handlers on both the old
            // and the new director.
            StopTransitionTracking();

            trackedTransitionDirector = director;
            trackedTransitionDirector.stopped += OnTransitionStopped;
            ModLog.LogNotice(Strings.MenuAccessibility.FocusReasonTransitionStart);
        }

        /// <summary>
        /// Reapplies the policy without moving focus. Then, on gamepad only, it selects the
        /// new-game button, or the loading-text button when the former is absent. Unlike
        /// EnsureFocusOnCandidate, it replaces any existing selection and never falls back to the
        /// first candidate.
        /// </summary>
        internal static void FocusDefaultSelectable()
        {
            if (trackedScreen == null)
            {
                AnnounceFailureOnce(Strings.MenuAccessibility.NoTrackedScreen);
                return;
            }

            ApplyMenuFocusPolicy(
                trackedScreen,
                Strings.MenuAccessibility.FocusReasonDefaultRequested,
                false);

            if (!IsGamepadActive())
            {
                return;
            }

            List<Selectable>? buttons = GetMenuButtons(trackedScreen);
            if (buttons == null)
            {
                return;
            }

            Selectable? campaignButton = GetCampaignButton(trackedScreen);
            Selectable? friendsListButton = GetFriendsListButton(trackedScreen);
            List<Selectable> candidates = BuildFocusableButtonCandidates(
                buttons,
                campaignButton,
                friendsListButton);

            // Ordinal name lookup in candidate order. Only focusable buttons are candidates, so a
            // hidden new-game button falls through to the loading-text one.
            Selectable? selectedButton =
                FindButtonByName(candidates, Strings.MenuAccessibility.ButtonNewGame) ??
                FindButtonByName(candidates, Strings.MenuAccessibility.ButtonLoadingText);

            if (selectedButton == null)
            {
                AnnounceFailureOnce(Strings.MenuAccessibility.NoFocusableMenuButtonsFound);
                return;
            }

            if (EventSystem.current == null)
            {
                AnnounceFailureOnce(Strings.MenuAccessibility.EventSystemFailure);
                return;
            }

            EventSystem.current.SetSelectedGameObject(selectedButton.gameObject);
            ModLog.LogNotice(Strings.MenuAccessibility.DefaultFocusAppliedPrefix + GetGameObjectPath(selectedButton.transform));
        }

        /// <summary>
        /// Toggles only the campaign button's interactable flag. Returns false, with
        /// previousInteractable false, when no screen is tracked or the campaign button cannot be
        /// read. Otherwise returns true and hands back the old value so a caller can restore it.
        /// Because IsFocusableButton checks interactability, this also decides which branch
        /// BuildFocusableButtonCandidates takes on the next pass.
        /// </summary>
        internal static bool SetScreenInteractable(bool interactable, string reason, out bool previousInteractable)
        {
            previousInteractable = false;
            if (trackedScreen == null)
            {
                AnnounceFailureOnce(Strings.MenuAccessibility.InteractableNoScreenPrefix + reason);
                return false;
            }

            Selectable? campaignButton = GetCampaignButton(trackedScreen);
            if (campaignButton == null)
            {
                AnnounceFailureOnce(Strings.MenuAccessibility.InteractableCampaignMissingPrefix + reason);
                return false;
            }

            previousInteractable = campaignButton.interactable;
            campaignButton.interactable = interactable;
            ModLog.LogNotice(
                string.Format(
                    Strings.MenuAccessibility.InteractableFormatChanged,
                    interactable,
                    reason));
            return true;
        }

        public static void ShowScreenItems(MainMenuUiScreenBhv screen, string reason)
        {
            ApplyMenuFocusPolicy(screen, reason, false);
        }

        /// <summary>
        /// Tears down tracking only when the given screen is the tracked one, so an old screen's
        /// teardown cannot clear a newer screen.
        /// </summary>
        public static void ResetIfCurrent(MainMenuUiScreenBhv screen)
        {
            if (screen == trackedScreen)
            {
                StopTrackingScreen();
            }
        }

        /// <summary>
        /// Any device other than the gamepad gets the original navigation back and keeps its
        /// current selection. The gamepad rebuilds the loop and moves focus if the current
        /// selection is not a candidate.
        /// </summary>
        private static void OnActiveInputDeviceChanged(EventActiveInputDeviceChanged eventInfo)
        {
            if (trackedScreen == null || eventInfo == null)
            {
                return;
            }

            if (eventInfo.m_inputDevice != InputSystemBhv.InputDevice.Gamepad)
            {
                RestoreMenuInteractivity();
                ModLog.LogNotice(Strings.MenuAccessibility.MouseFocusReleased);
                return;
            }

            ApplyMenuFocusPolicy(
                trackedScreen,
                Strings.MenuAccessibility.FocusReasonGamepadReturned,
                true);
        }

        /// <summary>
        /// Ignores stops from any director other than the tracked one. Unsubscribes before anything
        /// else, so the handler acts at most once per BindController call.
        /// </summary>
        private static void OnTransitionStopped(PlayableDirector director)
        {
            if (director == null || director != trackedTransitionDirector)
            {
                return;
            }

            StopTransitionTracking();

            if (trackedScreen == null || !trackedScreen.gameObject.activeInHierarchy)
            {
                return;
            }

            // Reapplies without moving focus, because the join-game button is chosen explicitly
            // below with no fallback. If that button is not a focusable candidate, the failure is
            // announced and focus stays where it is.
            ApplyMenuFocusPolicy(
                trackedScreen,
                Strings.MenuAccessibility.FocusReasonTransitionStopped,
                false);

            if (!IsGamepadActive())
            {
                return;
            }

            List<Selectable>? buttons = GetMenuButtons(trackedScreen);
            if (buttons == null)
            {
                return;
            }

            Selectable? campaignButton = GetCampaignButton(trackedScreen);
            Selectable? friendsListButton = GetFriendsListButton(trackedScreen);
            Selectable? selectedButton = FindButtonByName(
                BuildFocusableButtonCandidates(buttons, campaignButton, friendsListButton),
                Strings.MenuAccessibility.ButtonJoinGame);

            if (selectedButton == null)
            {
                AnnounceFailureOnce(Strings.MenuAccessibility.TransitionFocusTargetMissing);
                return;
            }

            if (EventSystem.current == null)
            {
                AnnounceFailureOnce(Strings.MenuAccessibility.TransitionEventSystemMissing);
                return;
            }

            EventSystem.current.SetSelectedGameObject(selectedButton.gameObject);
            ModLog.LogNotice(Strings.MenuAccessibility.TransitionFocusAppliedPrefix + GetGameObjectPath(selectedButton.transform));
        }

        /// <summary>
        /// Shared by every entry point; bails out unless the screen is the tracked one and is
        /// active in the hierarchy. Saves original navigation, then restores it. For the gamepad
        /// only, it rebuilds the loop from the current candidates and, when moveFocus is true,
        /// makes sure a candidate holds the selection.
        /// </summary>
        private static void ApplyMenuFocusPolicy(
            MainMenuUiScreenBhv? screen,
            string reason,
            bool moveFocus)
        {
            if (screen == null ||
                screen != trackedScreen ||
                !screen.gameObject.activeInHierarchy)
            {
                return;
            }

            List<Selectable>? buttons = GetMenuButtons(screen);
            if (buttons == null)
            {
                return;
            }

            Selectable? campaignButton = GetCampaignButton(screen);
            Selectable? friendsListButton = GetFriendsListButton(screen);
            // Saving must come before restoring. A button seen for the first time records its
            // untouched navigation, while buttons already saved keep their first recorded value,
            // so the restore below undoes the previous pass's loop.
            SaveProtectedNavigations(buttons);
            SaveProtectedNavigation(campaignButton);
            SaveProtectedNavigation(friendsListButton);
            RestoreMenuInteractivity();

            // Non-gamepad devices stop here with the game's own navigation in place.
            if (!IsGamepadActive())
            {
                return;
            }

            List<Selectable> candidates = BuildFocusableButtonCandidates(
                buttons,
                campaignButton,
                friendsListButton);
            // With no candidates, the restored navigation stays and the selection is left alone.
            if (candidates.Count == 0)
            {
                ModLog.LogNotice(Strings.MenuAccessibility.NoCandidatesPrefix + reason);
                return;
            }

            // Links only the usable candidates in a loop, so the gamepad cannot move onto hidden
            // or disabled buttons. Forced, because the helper links on its own only for keyboard
            // and mouse, and this point is reached only with the gamepad.
            SelectableNavigation.SetCircularNavigation(
                candidates,
                Strings.MenuAccessibility.NavigationReasonPrefix + reason,
                true);

            if (moveFocus)
            {
                EnsureFocusOnCandidate(candidates, campaignButton, reason);
            }

            ModLog.LogNotice(
                string.Format(
                    Strings.MenuAccessibility.FocusPolicyFormatApplied,
                    reason,
                    candidates.Count,
                    IsFocusableButton(campaignButton)));
        }

        /// <summary>
        /// Sets the order of the loop. A focusable campaign button goes first. Otherwise the
        /// friends-list button comes first, then buttons named for join game and the two
        /// replacement names, in that order. All remaining focusable menu buttons follow in list
        /// order, with duplicates skipped. Example: campaign disabled, friends list F focusable,
        /// buttons [A, JoinGame, B] gives [F, JoinGame, A, B].
        /// </summary>
        private static List<Selectable> BuildFocusableButtonCandidates(
            List<Selectable> buttons,
            Selectable? campaignButton,
            Selectable? friendsListButton)
        {
            List<Selectable> candidates = new List<Selectable>();
            if (IsFocusableButton(campaignButton))
            {
                AddCandidate(candidates, campaignButton);
            }
            else
            {
                AddCandidate(candidates, friendsListButton);
                AddNamedCandidates(candidates, buttons, Strings.MenuAccessibility.ButtonJoinGame);
                AddNamedCandidates(candidates, buttons, Strings.MenuAccessibility.ReplacementButtonSecond);
                AddNamedCandidates(candidates, buttons, Strings.MenuAccessibility.ReplacementButtonThird);
            }

            for (int index = 0; index < buttons.Count; index++)
            {
                AddCandidate(candidates, buttons[index]);
            }

            return candidates;
        }

        /// <summary>
        /// Adds every focusable button whose GameObject name matches exactly (ordinal,
        /// case-sensitive), in list order.
        /// </summary>
        private static void AddNamedCandidates(List<Selectable> candidates, List<Selectable> buttons, string name)
        {
            for (int index = 0; index < buttons.Count; index++)
            {
                Selectable button = buttons[index];
                if (IsFocusableButton(button) &&
                    string.Equals(button.gameObject.name, name, StringComparison.Ordinal))
                {
                    AddCandidate(candidates, button);
                }
            }
        }

        /// <summary>
        /// Only focusable buttons are added, each at most once, so the loop has no repeats.
        /// </summary>
        private static void AddCandidate(List<Selectable> candidates, Selectable? button)
        {
            if (IsFocusableButton(button) && !candidates.Contains(button!))
            {
                candidates.Add(button!);
            }
        }

        /// <summary>
        /// Leaves focus alone when the current selection is already a focusable candidate.
        /// Otherwise it prefers join game when the campaign button is unusable, or else new game
        /// then loading text. It falls back to the first candidate, which exists because the caller
        /// checked the count.
        /// </summary>
        private static void EnsureFocusOnCandidate(
            List<Selectable> candidates,
            Selectable? campaignButton,
            string reason)
        {
            EventSystem? eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                AnnounceFailureOnce(Strings.MenuAccessibility.EventSystemMissingPrefix + reason);
                return;
            }

            // GetComponentInParent also searches the object itself, so selecting a child of a
            // button counts as selecting that button.
            Selectable? current = eventSystem.currentSelectedGameObject == null ? null : eventSystem.currentSelectedGameObject.GetComponentInParent<Selectable>();
            if (IsFocusableButton(current) && candidates.Contains(current!))
            {
                return;
            }

            Selectable? preferred;
            if (!IsFocusableButton(campaignButton))
            {
                preferred = FindButtonByName(candidates, Strings.MenuAccessibility.ButtonJoinGame);
            }
            else
            {
                preferred =
                    FindButtonByName(candidates, Strings.MenuAccessibility.ButtonNewGame) ??
                    FindButtonByName(candidates, Strings.MenuAccessibility.ButtonLoadingText);
            }

            Selectable target = preferred ?? candidates[0];
            eventSystem.SetSelectedGameObject(target.gameObject);
            ModLog.LogNotice(
                Strings.MenuAccessibility.FocusReasonReplacementPrefix +
                reason +
                Strings.MenuAccessibility.MoveFocusTargetSeparator +
                GetGameObjectPath(target.transform));
        }

        /// <summary>
        /// Returns the first candidate with an exactly matching name, or null; when names repeat,
        /// the earlier entry wins.
        /// </summary>
        private static Selectable? FindButtonByName(List<Selectable> candidates, string name)
        {
            for (int index = 0; index < candidates.Count; index++)
            {
                if (string.Equals(candidates[index].gameObject.name, name, StringComparison.Ordinal))
                {
                    return candidates[index];
                }
            }

            return null;
        }

        /// <summary>
        /// Writes each saved navigation back, skipping entries whose Selectable has been destroyed,
        /// which Unity's null comparison reports as null.
        /// </summary>
        private static void RestoreMenuInteractivity()
        {
            foreach (KeyValuePair<Selectable, Navigation> item in ProtectedNavigations)
            {
                if (item.Key != null)
                {
                    item.Key.navigation = item.Value;
                }
            }
        }

        private static void StopTransitionTracking()
        {
            if (trackedTransitionDirector == null)
            {
                return;
            }

            trackedTransitionDirector.stopped -= OnTransitionStopped;
            trackedTransitionDirector = null;
        }

        /// <summary>
        /// Navigation is restored before the map is cleared; in the other order, the loop links
        /// would stay on the old buttons. Also re-arms the spoken failure message for the next
        /// screen.
        /// </summary>
        private static void StopTrackingScreen()
        {
            if (gamepadModeListenerRegistered)
            {
                EventManager.RemoveListener<EventActiveInputDeviceChanged>(OnActiveInputDeviceChanged);
            }

            StopTransitionTracking();
            RestoreMenuInteractivity();

            ProtectedNavigations.Clear();
            trackedScreen = null;
            gamepadModeListenerRegistered = false;
            failureAnnounced = false;
        }

        /// <summary>
        /// Returns false when no input-system instance exists, so a missing input system is handled
        /// as a non-gamepad device.
        /// </summary>
        private static bool IsGamepadActive()
        {
            return SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) &&
                SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.Gamepad;
        }

        /// <summary>
        /// A button counts only when it is active in the hierarchy, its component is enabled and it
        /// is interactable. Null is never focusable.
        /// </summary>
        private static bool IsFocusableButton(Selectable? selectable)
        {
            return selectable != null &&
                selectable.gameObject.activeInHierarchy &&
                selectable.enabled &&
                selectable.IsInteractable();
        }

        /// <summary>
        /// Every failure goes to the error log. Only the first one since tracking last stopped is
        /// spoken, and it is spoken as a general message rather than the specific one.
        /// </summary>
        private static void AnnounceFailureOnce(string message)
        {
            ModLog.LogError2(Strings.MenuAccessibility.FocusFailureLogPrefix + message);

            if (failureAnnounced)
            {
                return;
            }

            failureAnnounced = true;
            ScreenReaderService.Say(Loc.Get(Strings.MenuAccessibility.AvailableFocusNotFound));
        }

        /// <summary>
        /// Builds a root-first path for logs by prepending each parent's name with the separator.
        /// Example: a button under Menu under Canvas yields Canvas, Menu and the button joined by
        /// PathSeparator. A null transform yields the placeholder name.
        /// </summary>
        private static string GetGameObjectPath(Transform? transform)
        {
            if (transform == null)
            {
                return Strings.MenuAccessibility.MissingTransformName;
            }

            string path = transform.name;
            for (Transform parent = transform.parent; parent != null; parent = parent.parent)
            {
                path = parent.name + Strings.MenuAccessibility.PathSeparator + path;
            }

            return path;
        }

        /// <summary>
        /// Returns null when the field is missing or reading it throws, and both cases are
        /// announced. A value of another type also gives null through the cast, with no
        /// announcement.
        /// </summary>
        private static List<Selectable>? GetMenuButtons(MainMenuUiScreenBhv? screen)
        {
            if (MenuObjectsField == null)
            {
                AnnounceFailureOnce(Strings.MenuAccessibility.MenuObjectsFieldMissing);
                return null;
            }

            try
            {
                return MenuObjectsField.GetValue(screen) as List<Selectable>;
            }
            catch (Exception exception)
            {
                AnnounceFailureOnce(
                    string.Format(
                        Strings.MenuAccessibility.MenuObjectsFormatReadFailed,
                        exception));
                return null;
            }
        }

        /// <summary>
        /// The field holds a GameObject, and its Selectable component is returned. Returns null
        /// when either the object or the component is missing; a missing object is not announced
        /// here.
        /// </summary>
        private static Selectable? GetCampaignButton(MainMenuUiScreenBhv? screen)
        {
            if (CampaignButtonField == null)
            {
                AnnounceFailureOnce(Strings.MenuAccessibility.CampaignFieldMissing);
                return null;
            }

            try
            {
                UnityEngine.GameObject? button = CampaignButtonField.GetValue(screen) as UnityEngine.GameObject;
                return button == null ? null : button.GetComponent<Selectable>();
            }
            catch (Exception exception)
            {
                AnnounceFailureOnce(
                    string.Format(
                        Strings.MenuAccessibility.CampaignFormatReadFailed,
                        exception));
                return null;
            }
        }

        /// <summary>
        /// The field holds a container, searched for its first Selectable on the container itself
        /// and its children, including inactive ones, so a hidden button is still found. A missing
        /// container or Selectable is announced, and the latter case still returns null.
        /// </summary>
        private static Selectable? GetFriendsListButton(MainMenuUiScreenBhv? screen)
        {
            if (FriendsListField == null)
            {
                AnnounceFailureOnce(Strings.MenuAccessibility.FriendsListFieldMissing);
                return null;
            }

            try
            {
                UnityEngine.GameObject? holder = FriendsListField.GetValue(screen) as UnityEngine.GameObject;
                if (holder == null)
                {
                    AnnounceFailureOnce(Strings.MenuAccessibility.FriendsListObjectMissing);
                    return null;
                }

                Selectable? inactive = holder.GetComponentInChildren<Selectable>(true);
                if (inactive == null)
                {
                    AnnounceFailureOnce(Strings.MenuAccessibility.FriendsListSelectableMissing);
                }

                return inactive;
            }
            catch (Exception exception)
            {
                AnnounceFailureOnce(
                    string.Format(
                        Strings.MenuAccessibility.FriendsListFormatReadFailed,
                        exception));
                return null;
            }
        }

        private static void SaveProtectedNavigations(List<Selectable> buttons)
        {
            for (int index = 0; index < buttons.Count; index++)
            {
                SaveProtectedNavigation(buttons[index]);
            }
        }

        /// <summary>
        /// Records a button's navigation only the first time it is seen; later calls keep that
        /// first value. Null is skipped.
        /// </summary>
        private static void SaveProtectedNavigation(Selectable? button)
        {
            if (button != null && !ProtectedNavigations.ContainsKey(button))
            {
                ProtectedNavigations.Add(button, button.navigation);
            }
        }
    }
}
