/*
 * Tests the plugin's global hotkeys and its narration of menus, dialogs, prompts and the problem
 * report, each inside a MenuScene in the shared "Plugin" collection. Tests build game UI objects
 * and use TestScene.Set to fill private fields the game would wire up. They drive input through
 * Keyboard.Press, EventSystem selection or the game's own callbacks, then assert
 * ScreenReader.Spoken and scene.Selected. Keyboard.Press also returns a count, which the
 * shared-chord test compares with how many handlers a chord reaches. Singletons a test assigns are
 * reset through scene.OnDispose so they do not leak into later tests. Expected lines are built
 * with Loc.Get, so assertions follow the localized text rather than fixed wording.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Actor;
using Assets.Code.Combat;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Platform;
using Assets.Code.UI;
using Assets.Code.UI.Controllers;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Mods;
using Assets.Code.UI.Options;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Video;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.UI;
using Diagnostics;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using K = Dd2Accessibility.Localization.Loc.Keys;

namespace Dd2Accessibility.Tests
{
    /// <summary>
    /// Speech history and the global hotkeys, the focus speaker, the main menu, options and
    /// key rebinding, dialogs, the pause menu, the mods screen, the problem report and the prompts, each
    /// run from its patch, hotkey or event behind the licence check.
    /// </summary>
    [Collection("Plugin")]
    public sealed class GlobalAndMenuJobsTests
    {
        /// <summary>
        /// The fixture parameter lets xUnit supply the collection's shared plugin setup. Nothing
        /// from it is used directly.
        /// </summary>
        public GlobalAndMenuJobsTests(PluginFixture fixture)
        {
        }

        [Fact]
        public void SpeechHistoryKeysRepeatEarlierMessages()
        {
            using (var scene = new MenuScene())
            {
                ScreenReaderService.Say("one");
                ScreenReaderService.Say("two");
                ScreenReaderService.Say("three");
                // The three Say calls are cleared so that only the history keys' repeats are
                // compared.
                ScreenReader.Clear();

                Keyboard.Press("Shift+F2");
                Keyboard.Press("Shift+F2");
                Keyboard.Press("Shift+F1");
                // History steps start before the latest message. The first Shift+F2 gives "two"
                // rather than "three", the second gives "one", and Shift+F1 steps forward again to
                // "two".
                Assert.Equal(new[] { "two", "one", "two" }, ScreenReader.Spoken);

                // A modifier the binding does not name, and a focused text field, keep the keys quiet.
                ScreenReader.Clear();
                // Ctrl is not part of the binding, so the extra modifier stops the match.
                Keyboard.Press("Ctrl+Shift+F2");
                scene.Select(scene.Make<TMP_InputField>("name field"));
                Keyboard.Press("Shift+F2");
                Keyboard.Press("Shift+F1");
                Assert.Empty(ScreenReader.Spoken);
            }
        }

        [Fact]
        public void ContextHelpReadsTheFocusedControlOrSaysNothingIsFocused()
        {
            using (var scene = new MenuScene())
            {
                // The button is parented under a plain Button object, not under any screen.
                Button outside = scene.Button("loose button", scene.Make<Button>("elsewhere"), "Credits");
                scene.Select(outside);

                // The focus speaker leaves a control outside every screen unread; the help key reads it.
                Keyboard.Press("Ctrl+Shift+H");
                scene.Events.SetSelectedGameObject(null);
                // With the selection cleared, the help key speaks the NoFocus text instead.
                Keyboard.Press("Ctrl+Shift+H");
                Assert.Equal(new[] { "Credits", Loc.Get(LocKeys.NoFocus) }, ScreenReader.Spoken);
            }
        }

        [Fact]
        public void StatusKeyFallsThroughToTheActingHeroAndAltTakesTheAcademicView()
        {
            using (var scene = new MenuScene(GameModeType.COMBAT))
            {
                // The expected line is formatted with 20 and 35, the displayed HP and maximum set
                // on this hero.
                ActorInstance hero = new ActorInstance { ActorGuid = 3, ActorName = "Ann", DisplayedHp = 20f, DisplayedHpMax = 35f };
                CombatBhv.Instance = scene.Make<CombatBhv>("combat");
                CombatBhv.Instance.m_currentActor = hero;
                scene.OnDispose(() => CombatBhv.Instance = null);

                // Alt on top of the binding's own modifiers asks the academic view instead, which
                // is closed, then open with no actor picked (a hidden cue).
                Keyboard.Press("Ctrl+Shift+S");
                Keyboard.Press("Alt+Ctrl+Shift+S");
                // Only the hero line is expected. With no CombatUiBhv instance yet, the Alt
                // variant adds nothing.
                Assert.Equal(new[] { Loc.Get(K.SKILL_TOOLTIP_FOCUS_VALUE_SPEECH, "Ann", 20, 35) }, ScreenReader.Spoken);
                CombatUiBhv.Instance = scene.Make<CombatUiBhv>("combat ui");
                CombatUiBhv.Instance.IsAcademicViewActive = true;
                scene.OnDispose(() => CombatUiBhv.Instance = null);
                ScreenReader.Clear();
                Keyboard.Press("Alt+Ctrl+Shift+S");
                // With the academic view marked active, the Alt variant answers with a single line
                // that is not the hero line.
                Assert.NotEqual(Loc.Get(K.SKILL_TOOLTIP_FOCUS_VALUE_SPEECH, "Ann", 20, 35), ScreenReader.Spoken.Single());

                // With no acting hero the last reader in the chain says so.
                ScreenReader.Clear();
                CombatBhv.Instance.m_currentActor = null;
                Keyboard.Press("Ctrl+Shift+S");
                // The status chord still gives exactly one line once there is no current actor.
                Assert.Single(ScreenReader.Spoken);
            }
        }

        [Fact]
        public void GamepadXKeySkipsItsTapActionsWhileTextIsTyped()
        {
            using (var scene = new MenuScene(GameModeType.ALTAR_OF_HOPE))
            {
                // With no altar screen both the held embark (started) and the embark tap (performed)
                // give their failure cue; while typing, only the held one is tried.
                Keyboard.Press("Ctrl+Shift+G");
                // Counted before clearing: the started and the performed action each add a failure
                // line, so two.
                int tap = ScreenReader.Spoken.Count;
                ScreenReader.Clear();
                CommonUiBhv.Instance.IsInputtingText = true;
                Keyboard.Press("Ctrl+Shift+G");
                Assert.Equal(2, tap);
                // While text is typed, only one line comes back.
                Assert.Single(ScreenReader.Spoken);
            }
        }

        [Fact]
        public void SharedChordsReachEveryHandlerAndBareKeysReachNone()
        {
            using (var scene = new MenuScene())
            {
                // Four features share Ctrl+Shift+Home/End and one chain Ctrl+Shift+PgUp/PgDn; outside
                // their screens each handler checks its own and stays quiet.
                Assert.Equal(4, Keyboard.Press("Ctrl+Shift+Home"));
                Assert.Equal(4, Keyboard.Press("Ctrl+Shift+End"));
                Assert.Equal(1, Keyboard.Press("Ctrl+Shift+Page Up"));
                Assert.Equal(1, Keyboard.Press("Ctrl+Shift+Page Down"));
                // Without Ctrl the bare and Shift-only keys match no handler, so the count is
                // zero.
                Assert.Equal(0, Keyboard.Press("Home"));
                Assert.Equal(0, Keyboard.Press("Shift+Page Down"));
                Assert.Empty(ScreenReader.Spoken);
            }
        }

        [Fact]
        public void EnterAndBackspaceJoinSubmitAndPauseButEnterWaitsWhileTyping()
        {
            using (var scene = new MenuScene())
            {
                PlatformMgr.Instance = new PlatformMgr();
                InputActionMap map = new InputActionMap("Default");
                // Submit and PauseMenu are bound to space and escape only, so any press from Enter
                // or Backspace has to come through the plugin's bindings.
                InputAction submit = map.AddAction("Submit", InputActionType.Button, "<Keyboard>/space");
                InputAction pause = map.AddAction("PauseMenu", InputActionType.Button, "<Keyboard>/escape");
                // The actions are stored under the names "Submit" and "PauseMenu" in
                // m_inputActions before Initialize runs.
                InputSystemBhv.Instance.m_inputActions["Submit"] = submit;
                InputSystemBhv.Instance.m_inputActions["PauseMenu"] = pause;
                map.Enable();
                int paused = 0;
                // Counts PauseMenu performances so the Backspace press can be checked as exactly
                // one.
                pause.performed += context => paused++;
                scene.OnDispose(() =>
                {
                    // The bindings' tracked actions are released before the actions are disposed,
                    // and PlatformMgr.Instance is reset last.
                    SubmitKeyBinding.ReleaseTrackedAction();
                    BackspaceEscapeBinding.ReleaseTrackedAction();
                    submit.Dispose();
                    pause.Dispose();
                    PlatformMgr.Instance = null;
                });

                InputSystemBhv.Instance.Initialize(null);
                Keyboard.Press("Enter");
                // Read right after Enter, because WasPressedThisFrame only reports the current
                // frame.
                bool enterSubmits = submit.WasPressedThisFrame();
                Keyboard.Press("Backspace");
                TMP_InputField field = scene.Make<TMP_InputField>("name field");
                field.isFocused = true;
                scene.Select(field);
                // With a focused text field selected, Numpad Enter must not press Submit. The
                // input source then reports text entry mode.
                Keyboard.Press("Numpad Enter");

                Assert.True(enterSubmits);
                Assert.Equal(1, paused);
                Assert.False(submit.WasPressedThisFrame());
                Assert.True(new InputSource_Unity().InTextEntryMode);
                Assert.Empty(ScreenReader.Spoken);
            }
        }

        [Fact]
        public void FocusSpeakerReadsEachFocusedControlOnceAndOnlyOnTheTopScreen()
        {
            using (var scene = new MenuScene())
            {
                UiScreenBhv screen = scene.Screen<UiScreenBhv>("settings");
                Button first = scene.Button("first", screen, "Continue");
                Button second = scene.Button("second", screen, "Quit");
                // A whitespace-only label is treated as nothing to read.
                Button blank = scene.Button("blank", screen, " ");
                // This button lives under an object outside the top screen, so selecting it is
                // silent.
                Button covered = scene.Button("covered", scene.Make<Button>("screen below"), "Back");

                scene.Events.SetSelectedGameObject(first.gameObject);
                scene.Events.SetSelectedGameObject(second.gameObject);
                second.OnSelect(null);
                scene.Events.SetSelectedGameObject(blank.gameObject);
                scene.Events.SetSelectedGameObject(covered.gameObject);
                scene.Events.SetSelectedGameObject(second.gameObject);
                // Trace: "Continue", then "Quit". The repeated OnSelect on the same button adds
                // nothing, and the blank and covered buttons are silent. Returning to the second
                // button reads "Quit" again because focus had moved away.
                Assert.Equal(new[] { "Continue", "Quit", "Quit" }, ScreenReader.Spoken);
            }
        }

        [Fact]
        public void MainMenuLinksItsUsableButtonsForTheGamepadAndFocusesNewGame()
        {
            using (var scene = new MenuScene())
            {
                InputSystemBhv.Instance.ActiveInputDevice = InputSystemBhv.InputDevice.Gamepad;
                MainMenuUiScreenBhv menu = scene.Make<MainMenuUiScreenBhv>("main menu");
                Button campaign = scene.Button("CampaignButton", menu, "Campaign");
                Button newGame = scene.Button("NewGameButton", menu, "New Game");
                Button credits = scene.Button("CreditsButton", menu, "Credits");
                Button options = scene.Button("OptionsButton", menu, "Options");
                // Credits sits between New Game and Options in m_menuObjects but cannot be used,
                // so gamepad links pass over it.
                credits.interactable = false;
                TestScene.Set(menu, "m_menuObjects", new List<Selectable> { newGame, credits, options });
                TestScene.Set(menu, "m_campaignMenuButton", campaign.gameObject);
                // Hide runs at dispose to undo the Show below.
                scene.OnDispose(menu.Hide);

                // The friends list object is missing: reported once, and the rest still works.
                menu.Show();
                menu.ShowNextMainMenuSection();
                Keyboard.Press("downArrow");
                Keyboard.Press("downArrow");
                Keyboard.Press("upArrow");
                // Down from New Game skips Credits to reach Options. A second down at the end of
                // the list adds no line, and up returns to New Game.
                Assert.Equal(new[] { Loc.Get("AvailableFocusNotFound"), "New Game", "Options", "New Game" }, ScreenReader.Spoken);
                // The campaign button is linked above New Game.
                Assert.Same(campaign, newGame.navigation.selectOnUp);

                // Mouse input puts back the game's own navigation.
                EventActiveInputDeviceChanged.Trigger(InputSystemBhv.InputDevice.Mouse);
                // Switching to the mouse puts New Game back on automatic navigation.
                Assert.Equal(Navigation.Mode.Automatic, newGame.navigation.mode);
            }
        }

        [Fact]
        public void OptionsControlsPageSpeaksTheFocusedChangeAndGuardsFieldsForTheGamepad()
        {
            using (var scene = new MenuScene())
            {
                OptionsMenuUiBhv menu = scene.Screen<OptionsMenuUiBhv>("options");
                Button gameTab = scene.Button("game tab", menu, "Game");
                Button controlsTab = scene.Button("controls tab", menu, "Controls");
                GameObject controlsPage = scene.Make("controls page", menu);
                // Each control sits under a parent named for its row, and that name is what gets
                // spoken, as in "Invert camera: " followed by the toggle text.
                Toggle invert = scene.Make<Toggle>("toggle", scene.Make("Invert camera", controlsPage.transform).transform);
                TMP_InputField speed = scene.Make<TMP_InputField>("field", scene.Make("Cursor speed", controlsPage.transform).transform);
                Toggle vibration = scene.Make<Toggle>("toggle", scene.Make("Vibration", controlsPage.transform).transform);
                TestScene.Set(menu, "m_controlsContainer", controlsPage.transform);
                // Tab index 1 is the controls tab, with the speed field as its first selection.
                TestScene.Set(menu, "m_tabs", new List<OptionsMenuUiBhv.OptionsTab>
                {
                    new OptionsMenuUiBhv.OptionsTab { m_button = gameTab, m_page = scene.Make("game page", menu), m_group = OptionsValue.OptionGroup.Game },
                    new OptionsMenuUiBhv.OptionsTab { m_button = controlsTab, m_page = controlsPage, m_firstSelected = speed.gameObject, m_group = OptionsValue.OptionGroup.Controls }
                });

                // Opening focuses the first control; a changed value is read only for the focused row.
                menu.OnFinishedOpening();
                scene.Select(controlsTab);
                menu.HandleTabButtonClick(1);
                scene.Select(invert);
                invert.isOn = true;
                vibration.isOn = true;
                // Only the focused Invert camera change is read. The tab selection and click add
                // no line here, and the Vibration change happens off focus.
                Assert.Equal(new[] { "Invert camera: " + Loc.Get("toggle_on") }, ScreenReader.Spoken);

                // With the gamepad the tab leads past the text field, which stops opening on select
                // until the keyboard is back.
                ScreenReader.Clear();
                InputSystemBhv.Instance.ActiveInputDevice = InputSystemBhv.InputDevice.Gamepad;
                // The speed field's explicit link down to Vibration is the path the gamepad takes
                // past it.
                speed.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnDown = vibration };
                scene.Select(controlsTab);
                menu.HandleTabButtonClick(1);
                Assert.Same(vibration.gameObject, scene.Selected);
                // Focus lands on Vibration, and its current state, set on earlier, is read.
                Assert.Equal(new[] { "Vibration: " + Loc.Get("toggle_on") }, ScreenReader.Spoken);
                Assert.False(speed.shouldActivateOnSelect);
                EventActiveInputDeviceChanged.Trigger(InputSystemBhv.InputDevice.KEYBOARD);
                Assert.True(speed.shouldActivateOnSelect);
                // Popping the menu ends the options screen's handling for this test.
                menu.OnScreenPopped();
            }
        }

        [Fact]
        public void KeyBindingRowsReadTheirActionAndBackspaceCancelsARebind()
        {
            using (var scene = new MenuScene())
            {
                OptionsMenuUiBhv menu = scene.Screen<OptionsMenuUiBhv>("options");
                RebindInputActionBhv jump = scene.Make<RebindInputActionBhv>("jump row", menu);
                scene.Make<TextMeshProUGUI>("name", jump).text = "Jump";
                Button jumpKey = scene.Make<Button>("key", jump);
                RebindInputActionBhv map = scene.Make<RebindInputActionBhv>("map row", menu);
                scene.Make<TextMeshProUGUI>("name", map).text = "Map";
                Button mapKey = scene.Make<Button>("key", map);

                scene.Events.SetSelectedGameObject(jumpKey.gameObject);
                scene.Events.SetSelectedGameObject(mapKey.gameObject);
                // Selecting a key button reads the action name from its row's text, not the
                // button.
                Assert.Equal(new[] { "Jump", "Map" }, ScreenReader.Spoken);

                // Backspace cancels the reassignment; any other key is taken; the history key stays
                // quiet while a binding row has focus.
                var rebind = new InputActionRebindingExtensions.RebindingOperation().Start();
                // A started rebinding operation is placed on the map row, and
                // OnInputActionSelected(0) is called before each key.
                TestScene.Set(map, "m_currentRebindingOperation", rebind);
                map.OnInputActionSelected(0);
                Keyboard.Press("Backspace");
                var taken = new InputActionRebindingExtensions.RebindingOperation().Start();
                TestScene.Set(map, "m_currentRebindingOperation", taken);
                map.OnInputActionSelected(0);
                ScreenReader.Clear();
                // Shift+F2 arrives while the second rebind waits, so it becomes that rebind's key
                // and the history key stays silent.
                Keyboard.Press("Shift+F2");
                Assert.True(rebind.canceled);
                Assert.False(taken.canceled);
                Assert.False(taken.started);
                // The taken rebind ends neither canceled nor started, with F2 as its selected
                // control.
                Assert.Equal("f2", taken.selectedControl.name, ignoreCase: true);
                Assert.Empty(ScreenReader.Spoken);
            }
        }

        [Fact]
        public void ConfirmationDialogIsReadAndArrowsMoveBetweenItsButtons()
        {
            using (var scene = new MenuScene())
            {
                ConfirmationDialogBhv dialog = scene.Screen<ConfirmationDialogBhv>("dialog");
                Button yes = scene.Button("yes", dialog, "Yes");
                Button no = scene.Button("no", dialog, "No");
                TestScene.Set(dialog, "m_confirmButton", yes.gameObject);
                TestScene.Set(dialog, "m_declineButton", no.gameObject);

                // The title, body, confirm and decline texts passed here are combined into the
                // first spoken line.
                dialog.Init("Quit to menu", "Progress is saved.", "Quit", "Stay");
                dialog.OnScreenOpenStart();
                Keyboard.Press("downArrow");
                Keyboard.Press("<Keyboard>/numpad8");
                Event.SendKey(KeyCode.D);
                // After the combined summary, the three inputs give four readings that alternate
                // between the two buttons. Numpad 8 and D are handled as well as the arrow.
                Assert.Equal(new[]
                {
                    "Quit to menu. Progress is saved. " + Loc.Get(K.UI_DIALOG_CONFIRM_ACTION, "Quit") + Loc.Get(K.UI_DIALOG_DECLINE_ACTION, "Stay"),
                    "Quit", "Stay", "Quit", "Stay"
                }, ScreenReader.Spoken);

                // With the decline button hidden the keys go back to confirm and then stay; once
                // the dialog closes they do nothing.
                ScreenReader.Clear();
                no.gameObject.SetActive(false);
                Keyboard.Press("upArrow");
                // Up moves to Quit once. With Stay hidden, the second Up finds no other button and
                // is silent.
                Keyboard.Press("upArrow");
                dialog.OnScreenCloseCompleted();
                Keyboard.Press("downArrow");
                // After the dialog closes, Down leaves focus on Yes and adds no line.
                Assert.Same(yes.gameObject, scene.Selected);
                Assert.Equal(new[] { "Quit" }, ScreenReader.Spoken);
            }
        }

        [Fact]
        public void ProfileNameIsEchoedWhileTypedAndEnterConfirmsAfterwards()
        {
            using (var scene = new MenuScene())
            {
                ProfileCreationWidgetBhv widget = scene.Screen<ProfileCreationWidgetBhv>("profile");
                TMP_InputField name = scene.Make<TMP_InputField>("name", widget);
                Button edit = scene.Button("edit", widget, "Edit name");
                int clicks = 0;
                edit.onClick.AddListener(() => clicks++);
                TestScene.Set(widget, "m_profileNameInput", name);
                TestScene.Set(widget, "m_editNameButton", edit);

                widget.Init();
                widget.IsInputtingText = true;
                name.text = "A";
                name.text = "Ada";
                // The typed values "A" and "Ada" are echoed, while a whitespace-only value is not.
                name.text = " ";
                // Enter while typing does not click the edit button.
                Keyboard.Press("Enter");
                widget.IsInputtingText = false;
                widget.OnEditNameComplete();
                Keyboard.Press("Enter");
                edit.interactable = false;
                Keyboard.Press("Enter");
                // Of the three Enter presses, only the one after editing ends, while the button is
                // still interactable, clicks it.
                Assert.Equal(1, clicks);
                // The expected speech is the two echoed values, then "Edit name" and the
                // input-entry text.
                Assert.Equal(new[] { "A", "Ada", "Edit name", Loc.Get("Profile Name Input Entry") }, ScreenReader.Spoken);
            }
        }

        [Fact]
        public void NameDialogSpeaksOnlyForTheDialogItTracks()
        {
            using (var scene = new MenuScene())
            {
                NameInputDialogBhv dialog = scene.Screen<NameInputDialogBhv>("name dialog");
                // This dialog is never pushed as a screen or given Init, unlike the first one.
                NameInputDialogBhv other = scene.Make<NameInputDialogBhv>("other dialog");

                // The opened and changed cues are hidden texts; a dialog not opened here says nothing.
                dialog.Init("Rename loadout");
                dialog.OnScreenOpenCompleted();
                dialog.OnEditNameComplete();
                other.OnScreenOpenCompleted();
                other.OnEditNameComplete();
                dialog.OnScreenCloseCompleted();
                dialog.OnScreenOpenCompleted();
                // Only the count is checked, since the cue texts are not compared. Two lines in
                // all come from the tracked, untracked and reopened calls together.
                Assert.Equal(2, ScreenReader.Spoken.Count);
            }
        }

        [Fact]
        public void PauseMenuArrowsWrapAroundItsReadableEntries()
        {
            using (var scene = new MenuScene())
            {
                PauseMenuUiControllerBhv pause = scene.Screen<PauseMenuUiControllerBhv>("pause");
                Button resume = scene.Button("resume", pause, "Resume");
                Button options = scene.Button("options", pause, "Options");
                Button unlabelled = scene.Button("unlabelled", pause, string.Empty);
                Button quit = scene.Button("quit", pause, "Quit");
                // The ordered list fixes the arrow order. The unlabelled entry sits between
                // Options and Quit.
                TestScene.Set(pause, "m_orderedSelectableNavigationList", new Selectable[] { resume, options, unlabelled, quit });
                TestScene.Set(pause.GetComponent<UiScreenBhv>(), "m_firstSelectedGameObject", resume.gameObject);

                pause.OnScreenOpenStart();
                Keyboard.Press("downArrow");
                Keyboard.Press("downArrow");
                Keyboard.Press("downArrow");
                Keyboard.Press("<Keyboard>/numpad8");
                // Trace: opening reads Resume. Down gives Options, then skips the unlabelled entry
                // to Quit, then wraps to Resume. Numpad 8 wraps back up to Quit.
                Assert.Equal(new[] { "Resume", "Options", "Quit", "Resume", "Quit" }, ScreenReader.Spoken);

                // A first entry that cannot be read: the menu is only said to have changed.
                ScreenReader.Clear();
                TestScene.Set(pause.GetComponent<UiScreenBhv>(), "m_firstSelectedGameObject", unlabelled.gameObject);
                pause.OnScreenOpenStart();
                pause.OnScreenCloseStart();
                Keyboard.Press("downArrow");
                // Starting on the unlabelled entry gives only the menu-changed line. After close
                // start, Down is silent.
                Assert.Equal(new[] { Loc.Get(Loc.MenuChanged) }, ScreenReader.Spoken);
            }
        }

        [Fact]
        public void ProfileSummaryIsReadWhenItOpensAndArrowsStepItsParts()
        {
            using (var scene = new MenuScene())
            {
                PauseMenuUiControllerBhv pause = scene.Screen<PauseMenuUiControllerBhv>("pause");
                Button resume = scene.Button("resume", pause, "Resume");
                TestScene.Set(pause, "m_orderedSelectableNavigationList", new Selectable[] { resume, scene.Button("quit", pause, "Quit") });
                TestScene.Set(pause.GetComponent<UiScreenBhv>(), "m_firstSelectedGameObject", resume.gameObject);
                // The pause menu stays open underneath, so its arrows apply again once the summary
                // closes.
                pause.OnScreenOpenStart();
                ProfileSummaryWidgetBhv summary = scene.Screen<ProfileSummaryWidgetBhv>("profile summary");
                GameObjectPoolBhv pool = scene.Make<GameObjectPoolBhv>("achievements", summary);
                TestScene.Set(summary, "m_achievementsPool", pool);
                foreach (string key in new[] { "ui_profile_expedition", "ui_profile_blight_karn_victory", "ui_profile_hope_karn", "menu_creationb_troph" })
                {
                    // These labels get whitespace-only text.
                    scene.Text(key, " ");
                }

                scene.Text("snt_out_summary_win_pct", "Win rate 40%");
                scene.Text("snt_perkcat1", "Achievements");
                Achievement(scene, pool, "First blood", "Win a battle");
                // The deactivated achievement must be left out of the opening summary.
                Achievement(scene, pool, "Hoarder", "Keep 9 trinkets").SetActive(false);

                ScreenReader.Clear();
                summary.GetComponent<UiScreenBhv>().OnFinishedOpening();
                // Opening reads the whole summary as one line.
                string whole = ScreenReader.Spoken.Single();
                ScreenReader.Clear();
                foreach (string key in new[] { "downArrow", "downArrow", "downArrow", "downArrow", "upArrow" })
                {
                    Keyboard.Press(key);
                }

                Assert.All(new[] { "Win rate 40%", "Achievements", "First blood", "Win a battle" }, part => Assert.Contains(part, whole));
                Assert.DoesNotContain("Hoarder", whole);
                // Down four times: Achievements, First blood, Win a battle, then Win a battle
                // again, because the last part is read again rather than wrapping. Up returns to
                // First blood.
                Assert.Equal(new[] { "Achievements", "First blood", "Win a battle", "Win a battle", "First blood" }, ScreenReader.Spoken);

                // Once it closes, the arrows belong to the pause menu again.
                ScreenReader.Clear();
                scene.Pop(summary);
                summary.GetComponent<UiScreenBhv>().OnFinishedClosing();
                Keyboard.Press("downArrow");
                // After the pop and closing, Down goes to the pause menu, moving from Resume to
                // Quit.
                Assert.Equal(new[] { "Quit" }, ScreenReader.Spoken);
                // Closes the pause menu opened for this test.
                pause.OnScreenCloseStart();
            }
        }

        [Fact]
        public void ModScreenReadsReorderingAndLocksTheMainMenuWhileOpen()
        {
            using (var scene = new MenuScene())
            {
                MainMenuControllerBhv.Instance = scene.Make<MainMenuControllerBhv>("main menu controller");
                // The controller singleton is reset at dispose.
                scene.OnDispose(() => MainMenuControllerBhv.Instance = null);
                Button play = scene.Button("play", MainMenuControllerBhv.Instance, "Play");
                MainMenuUiScreenBhv menu = scene.Make<MainMenuUiScreenBhv>("main menu");
                Button campaign = scene.Button("CampaignButton", menu, "Campaign");
                TestScene.Set(menu, "m_campaignMenuButton", campaign.gameObject);
                // The friends list button is given here, so this test does not expect the
                // focus-not-found line.
                TestScene.Set(menu, "m_friendsListButton", scene.Button("friends", menu, "Friends").gameObject);
                menu.Show();
                scene.OnDispose(menu.Hide);
                // The vanilla mod options text is registered so the opening line can be compared
                // as "Mod options".
                scene.Text(Loc.Mods.ModOptionsVanilla, "Mod options");
                ModScreenWidgetBhv mods = scene.Screen<ModScreenWidgetBhv>("mods");
                ModItemBhv maps = scene.Make<ModItemBhv>("maps", mods);
                maps.ModName = "Map Pack";
                ModItemBhv voices = scene.Make<ModItemBhv>("voices", mods);
                voices.ModName = "Voices";

                mods.OnScreenOpenStart();
                // Captured between open start and finished opening, while the main menu's Play and
                // Campaign buttons should both be locked.
                bool lockedWhileOpen = !play.interactable && !campaign.interactable;
                mods.GetComponent<UiScreenBhv>().OnFinishedOpening();
                mods.SetIsReordering(maps);
                // The calls after opening give three lines after "Mod options", and the expected
                // list fixes their order. Map Pack, the mod being reordered, is named in the first
                // two.
                mods.OnModItemDrop(voices);
                mods.OnModItemDrop(maps);
                mods.CancelReordering();
                mods.OnEnableAllToggle(true);
                mods.OnDisableAllToggle(false);
                Assert.True(lockedWhileOpen);
                Assert.Equal(new[]
                {
                    "Mod options",
                    Loc.Get(Loc.Mods.ModEnableAllVanilla, "Map Pack"),
                    Loc.Get(Loc.Mods.ModEnabledAllVanilla, "Map Pack"),
                    Loc.Get(Loc.Mods.ModToggleOnVanilla)
                }, ScreenReader.Spoken);

                // Closing hands the menu back; later toggles are no longer the mod screen's.
                ScreenReader.Clear();
                scene.Pop(mods);
                mods.GetComponent<UiScreenBhv>().OnFinishedClosing();
                mods.OnEnableAllToggle(true);
                // After closing, both buttons are usable again and the later toggle is silent.
                Assert.True(play.interactable && campaign.interactable);
                Assert.Empty(ScreenReader.Spoken);
            }
        }

        [Fact]
        public void ProblemReportIsBoundWhenItOpensAndReadsItsFields()
        {
            using (var scene = new MenuScene())
            {
                foreach (string key in new[] { Loc.ReportTitle, Loc.ReportAvailable, Loc.ReportSummaryLabel, Loc.ReportDescriptionLabel, Loc.ReportAttachSaveFiles, Loc.ReportAttachLogFiles, Loc.ReportCancel, Loc.ReportSubmit, Loc.ReportAddScreenshot })
                {
                    // Each report text is set to its key in brackets, so every expected line shows
                    // which key it came from.
                    scene.Text(key, "[" + key + "]");
                }

                Button opener = scene.Button("report button", scene.Screen<UiScreenBhv>("options"), "Report a problem");
                // The report opens with the options screen's button still selected. This is the
                // focus the close test returns to.
                scene.Select(opener);
                // The game enters the report state before it puts the report screen on the stack.
                UserReportingUiBhv report = scene.Make<UserReportingUiBhv>("report");
                report.State = UserReportingState.UserReport;
                scene.Push(report.gameObject.AddComponent<UiScreenBhv>());
                UserReportScreenWidgetBhv form = scene.Make<UserReportScreenWidgetBhv>("form", report);
                report.UserReportForm = form;
                report.SummaryInput = scene.Make<InputField>("summary", form);
                report.CategoryDropdown = scene.Make<Dropdown>("category", form);
                report.CategoryDropdown.options.Add(new Dropdown.OptionData("Bug"));
                report.CategoryDropdown.options.Add(new Dropdown.OptionData("Crash"));
                report.DescriptionInput = scene.Make<InputField>("description", form);
                report.AttachSaveFilesToggle = scene.Make<Toggle>("saves", form);
                report.AttachLogFilesToggle = scene.Make<Toggle>("logs", form);
                // The cancel and screenshot buttons get persistent listeners by method name on the
                // report.
                scene.Make<Button>("cancel", form).onClick.AddPersistentCall(report, "BackButtonPressed");
                report.SubmitButton = scene.Make<Button>("submit", form);
                scene.Make<Button>("screenshot", form).onClick.AddPersistentCall(report, "CaptureScreenshotButtonPressed");

                report.GetComponent<UiScreenBhv>().OnFinishedOpening();
                Keyboard.Press("downArrow");
                // Changing the dropdown value reads the new option, "Crash".
                report.CategoryDropdown.value = 1;
                Keyboard.Press("downArrow");
                report.DescriptionInput.isFocused = true;
                // Ctrl+Enter with the description focused moves on to the save-files toggle, read
                // as off. Switching it on then reads it again as on.
                Keyboard.Press("Ctrl+Enter");
                report.AttachSaveFilesToggle.isOn = true;
                Keyboard.Press("downArrow");
                Keyboard.Press("downArrow");
                Keyboard.Press("downArrow");
                // The last four Down presses read the log toggle, Cancel, Submit with the summary
                // label as its value, and the screenshot button.
                Keyboard.Press("downArrow");
                Assert.Equal(new[]
                {
                    "[" + Loc.ReportTitle + "]",
                    Loc.Get("menu_selection_value", "[" + Loc.ReportAvailable + "]", Loc.Get("menu_selection_value", "[" + Loc.ReportSummaryLabel + "]", Loc.Get("setting_state"))),
                    "Bug", "Crash",
                    Loc.Get("menu_selection_value", "[" + Loc.ReportDescriptionLabel + "]", Loc.Get("setting_state")),
                    Loc.Get("menu_selection_value", "[" + Loc.ReportAttachSaveFiles + "]", Loc.Get("toggle_off")),
                    Loc.Get("menu_selection_value", "[" + Loc.ReportAttachSaveFiles + "]", Loc.Get("toggle_on")),
                    Loc.Get("menu_selection_value", "[" + Loc.ReportAttachLogFiles + "]", Loc.Get("toggle_off")),
                    "[" + Loc.ReportCancel + "]",
                    Loc.Get("menu_selection_value", "[" + Loc.ReportSubmit + "]", "[" + Loc.ReportSummaryLabel + "]"),
                    "[" + Loc.ReportAddScreenshot + "]"
                }, ScreenReader.Spoken);

                // Closed with focus left behind on the report: focus goes back to the button the
                // report was opened from, which is read; no failure cue, and the report's toggles are
                // no longer read.
                ScreenReader.Clear();
                scene.Pop(report);
                report.GetComponent<UiScreenBhv>().OnFinishedClosing();
                report.AttachLogFilesToggle.isOn = true;
                Assert.Same(opener.gameObject, scene.Selected);
                Assert.Equal(new[] { "Report a problem" }, ScreenReader.Spoken);
            }
        }

        [Fact]
        public void CinematicSkipPromptIsSpokenOncePerShowingOfASkippableVideo()
        {
            using (var scene = new MenuScene())
            {
                VideoPlayerControllerBhv video = scene.Make<VideoPlayerControllerBhv>("video");
                MovieScreenBhv movie = scene.Make<MovieScreenBhv>("movie");

                video.Play("intro", null, true, default, GameModeType.MAIN_MENU);
                // Starting a skippable video says the skippable line.
                video.OnPlayCinematic();
                movie.SetSkipDialogVisible(true);
                // Showing the skip dialog twice in a row gives one prompt. Hiding it and showing
                // it again gives a second.
                movie.SetSkipDialogVisible(true);
                movie.SetSkipDialogVisible(false);
                movie.SetSkipDialogVisible(true);
                video.Play("credits", null, false, default, GameModeType.MAIN_MENU);
                // The credits video is played with skippable false, and starting it adds nothing.
                video.OnPlayCinematic();
                string skip = Loc.Get("cinematic.skip_prompt");
                Assert.Equal(new[] { Loc.Get("cinematic.skippable"), skip, skip }, ScreenReader.Spoken);
            }
        }

        [Fact]
        public void ButtonPromptSpeaksItsTextWithTheActionButNeverTheActionAlone()
        {
            // No scene is used here, so the reader is cleared by hand before and after.
            ScreenReader.Clear();
            PromptAccessibilityHandler.HandleReadablePrompt("Save the game", "Enter");
            PromptAccessibilityHandler.HandleReadablePrompt(" ", "Enter");
            PromptAccessibilityHandler.HandleIconOnlyPrompt("Submit");
            // The whitespace-only prompt and the icon-only prompt add nothing, so one line
            // remains. It begins with the prompt text and ends with the action.
            string spoken = ScreenReader.Spoken.Single();
            Assert.StartsWith("Save the game", spoken);
            Assert.EndsWith("Enter", spoken);
            ScreenReader.Clear();
        }

        /// <summary>
        /// Builds one pooled achievement row whose data context holds the title and description
        /// under the keys the summary reads. The object is returned so a caller can deactivate it.
        /// </summary>
        private static GameObject Achievement(MenuScene scene, GameObjectPoolBhv pool, string title, string description)
        {
            DataContextBhv row = scene.Make<DataContextBhv>(title, pool);
            row.SetValue(new DataContextValue { Key = "ui_profile_achievements_name_title_label", StringValue = title });
            row.SetValue(new DataContextValue { Key = "ui_profile_achievements_desc_value", StringValue = description });
            return row.gameObject;
        }
    }
}
