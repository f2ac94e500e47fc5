/*
 * Runs end-to-end checks of debug-mode features and of speech for several game screens. These
 * cover the F6 debug toggle and the Ctrl+F6 menu, key and screen-text logging that appears only in
 * debug mode, the scene traverser, tooltip and glossary screens, effect descriptions, the modded
 * profile copy, patch notes, credits, tutorial pages and F2 screen reading. Each test builds its
 * scene objects and sets the game singletons it needs, drives the code through key events or
 * lifecycle calls, and then checks the captured speech or console output. Singletons and debug
 * mode are put back in finally blocks, so a failing assertion does not carry state into other
 * tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Assets.Code.Actor;
using Assets.Code.Buff;
using Assets.Code.Condition;
using Assets.Code.Effect;
using Assets.Code.Inputs;
using Assets.Code.Library;
using Assets.Code.Profile;
using Assets.Code.Source;
using Assets.Code.Story;
using Assets.Code.UI.DataContext;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Dd2Accessibility.UI;
using Diagnostics;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using GameLocalization = Assets.Code.Locale.Localization;

namespace Dd2Accessibility.Tests
{
    public sealed partial class StoryStoreAndDebugJobsTests
    {
        [Fact]
        public void F6TogglesDebugModeAndCtrlF6OpensTheMenuOnlyInDebugMode()
        {
            try
            {
                // Before debug mode is on, Ctrl+F6 must not open the menu and says a single line.
                Keyboard.Press("Ctrl+F6");
                Assert.False(ModConfig.DebugMode);
                Assert.Single(ScreenReader.Spoken);
                ScreenReader.Clear();

                Keyboard.Press("F6");
                // F6 must set both the config flag and ModLog's flag, which is also what the
                // SetDebugMode helper below does.
                Assert.True(ModConfig.DebugMode && ModLog.DebugMode);
                Assert.Equal(new[] { "Debug mode on." }, ScreenReader.Spoken);
                ScreenReader.Clear();

                // With debug mode on, the menu opens. The opening, the two arrows and escape must
                // total four spoken lines.
                Keyboard.Press("Ctrl+F6");
                Keyboard.Press("<Keyboard>/downArrow");
                Keyboard.Press("<Keyboard>/upArrow");
                Keyboard.Press("<Keyboard>/escape");
                Assert.Equal(4, ScreenReader.Spoken.Count);
                ScreenReader.Clear();
                // Once escape has closed the menu, the arrow is no longer taken by it, so nothing
                // is spoken.
                Keyboard.Press("<Keyboard>/downArrow");
                Assert.Empty(ScreenReader.Spoken);

                Keyboard.Press("F6");
                Assert.Equal(new[] { "Debug mode off." }, ScreenReader.Spoken);
            }
            finally
            {
                // Runs in finally so debug mode ends off whatever happens, which keeps the other
                // tests' quiet-log expectations valid.
                SetDebugMode(false);
            }
        }

        [Fact]
        public void SubmitKeyIsLoggedWithTheFocusPathOnlyInDebugMode()
        {
            Make<EventSystem>("Events");
            Button play = Make<Button>("Play", Make<Transform>("Menu"));
            EventSystem.current.SetSelectedGameObject(play.gameObject);

            // The first capture runs with debug mode off and must not contain the submit line. The
            // second, taken with debug mode on, must contain it.
            string quiet = CaptureLog(() => UnityEngine.Event.SendKey(KeyCode.Return));
            SetDebugMode(true);
            string logged;
            try
            {
                logged = CaptureLog(() => UnityEngine.Event.SendKey(KeyCode.Return));
            }
            finally
            {
                SetDebugMode(false);
            }

            Assert.DoesNotContain("Keyboard submit", quiet);
            // No screen stack or input field exists here, so both read none; the selected path
            // joins the parent and child names with a slash.
            Assert.Contains("Keyboard submit Return: screen=none, input focus=none, selected=Menu/Play", logged);
        }

        [Fact]
        public void ScreenTextSnapshotsGoToTheLogOnlyInDebugMode()
        {
            HeroStoryIntroPresentationBhv intro = Make<HeroStoryIntroPresentationBhv>("Hero intro");
            Make<TextMeshProUGUI>("Line", intro).text = "Once, a hero";

            // With debug mode off, finishing the intro timeline must not log the snapshot. With it
            // on, the snapshot id and the object's name appear.
            string quiet = CaptureLog(() => intro.OnTimelineComplete());
            SetDebugMode(true);
            string logged;
            try
            {
                logged = CaptureLog(() =>
                {
                    intro.OnTimelineComplete();
                    // The scene load is expected to add a Verbose line naming the scene and the
                    // Single load mode.
                    SceneManager.RaiseSceneLoaded("Town");
                });
            }
            finally
            {
                SetDebugMode(false);
            }

            Assert.DoesNotContain("hero_story_intro_ready", quiet);
            Assert.Contains("hero_story_intro_ready", logged);
            Assert.Contains("Hero intro", logged);
            // Splitting by line requires all three words to appear on one log line, not spread
            // across the output.
            Assert.Contains(logged.Split('\n'), line => line.Contains("[Verbose]") && line.Contains("Town") && line.Contains("Single"));
        }

        [Fact]
        public void SceneTraverserReadsTheToggledEntryAndErrorsAndGivesFocusBack()
        {
            // The options screen is put on top of the stack and the device is the controller
            // before the traverser button is pressed.
            UiScreenBhv options = Make<UiScreenBhv>("Options");
            OptionsMenuUiBhv optionsMenu = options.gameObject.AddComponent<OptionsMenuUiBhv>();
            Button traverserButton = Make<Button>("Scene traverser", options);
            ScreenStackBhv stack = Make<ScreenStackBhv>("Stack");
            stack.m_screens.Add(new ScreenStackBhv.ScreenOrderItem { m_screenObj = options.gameObject });
            ScreenStackBhv.Instance = stack;
            InputSystemBhv.Instance = Make<InputSystemBhv>("Input");
            InputSystemBhv.Instance.ActiveInputDevice = InputSystemBhv.InputDevice.CONTROLLER;
            Make<EventSystem>("Events");
            DebugSceneTraverserUiBhv traverser = Make<DebugSceneTraverserUiBhv>("Traverser");
            TraversableGameObjectUiElement entry = Make<TraversableGameObjectUiElement>("Entry", traverser);
            TextMeshProUGUI title = Make<TextMeshProUGUI>("Title", entry);
            title.text = "Lantern";
            GameObject marker = Make<Transform>("Marker", entry).gameObject;
            Button select = Make<Button>("Select", entry);
            // These private fields are what the entry's code reads for its title, its state marker
            // and its select button.
            SetField(entry, "title", title);
            SetField(entry, "stateMarker", marker);
            SetField(entry, "selectButton", select);
            try
            {
                EventSystem.current.SetSelectedGameObject(traverserButton.gameObject);
                // The press happens while the traverser button holds focus, which is the object
                // OnFinishedClosing must later hand focus back to.
                optionsMenu.OnSceneTraverserButton();
                EventSystem.current.SetSelectedGameObject(select.gameObject);
                ScreenReader.Clear();
                // Expected trace: pushing the screen reads the focused entry as "Lantern: on",
                // each toggle flips the spoken state, the first error is read, and the blank error
                // is not spoken.
                traverser.OnScreenPushed();
                entry.ToggleActiveState();
                entry.ToggleActiveState();
                traverser.ShowError("Object not found");
                traverser.ShowError(" ");
                Assert.Equal(new[] { "Lantern: on", "Lantern: off", "Lantern: on", "Object not found" }, ScreenReader.Spoken);

                // Focus is cleared first, so the assert shows that closing restored it rather than
                // focus never having moved.
                EventSystem.current.SetSelectedGameObject(null);
                traverser.OnFinishedClosing();
                Assert.Same(traverserButton.gameObject, EventSystem.current.currentSelectedGameObject);
            }
            finally
            {
                ScreenStackBhv.Instance = null;
                InputSystemBhv.Instance = null;
            }
        }

        [Fact]
        public void TooltipTestAndGlossaryScreensReachTheirControllersWhichNeedHiddenMemberNames()
        {
            Make<EventSystem>("Events");
            InputSystemBhv.Instance = Make<InputSystemBhv>("Input");
            // The tooltip widget sits on a child object, while the glossary widget sits on the
            // screen object itself.
            UiScreenBhv tooltipScreen = Make<UiScreenBhv>("Tooltip test");
            Make<DebugTooltipTestScreenWidgetBhv>("Widget", tooltipScreen);
            UiScreenBhv glossaryScreen = Make<UiScreenBhv>("Glossary");
            glossaryScreen.gameObject.AddComponent<TokenGlossaryWidgetBhv>();
            Make<Button>("Entry", glossaryScreen);
            ScreenStackBhv stack = Make<ScreenStackBhv>("Stack");
            stack.m_screens.Add(new ScreenStackBhv.ScreenOrderItem { m_screenObj = glossaryScreen.gameObject });
            ScreenStackBhv.Instance = stack;
            try
            {
                // Opening the tooltip test screen must speak exactly one line.
                tooltipScreen.OnFinishedOpening();
                Assert.Single(ScreenReader.Spoken);
                tooltipScreen.OnFinishedClosing();
                ScreenReader.Clear();

                // The glossary on top of the stack must speak nothing on open or close and must
                // leave no object selected, although an Entry button exists.
                glossaryScreen.OnFinishedOpening();
                glossaryScreen.OnFinishedClosing();
                Assert.Empty(ScreenReader.Spoken);
                Assert.Null(EventSystem.current.currentSelectedGameObject);
            }
            finally
            {
                ScreenStackBhv.Instance = null;
                InputSystemBhv.Instance = null;
            }
        }

        [Fact]
        public void EffectDescriptionHidesRedundantConditionsDropsTheDanglingAndAndNamesTheTagClass()
        {
            GameLocalization localization = new GameLocalization();
            // The separator key gives the text placed between conditions. in_camp and skeleton get
            // readable names, while the wild tag has no entry and is expected to appear as its key
            // tag_wild.
            localization.m_localizedStrings["effect_condition_and_seperator"] = new List<string> { " and " };
            localization.m_localizedStrings["in_camp"] = new List<string> { "In camp" };
            localization.m_localizedStrings["skeleton"] = new List<string> { "Skeleton" };
            Singleton<GameLocalization>.Instance = localization;
            Library<string, ActorDataClass> classes = new Library<string, ActorDataClass>();
            // Only skeleton carries the beast tag, so a beast condition can be named after that
            // one class. Wild is shared by wolf and boar, so it cannot be.
            classes.Add("skeleton", new ActorDataClass { Id = "skeleton", Tags = { "beast" } });
            classes.Add("wolf", new ActorDataClass { Id = "wolf", Tags = { "wild" } });
            classes.Add("boar", new ActorDataClass { Id = "boar", Tags = { "wild" } });
            SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance = classes;
            try
            {
                // The second condition is built without the IsVisible flag that the Condition
                // helper sets, and it is expected to be missing from the text.
                SourceDefinition<EffectDefinition> camp = Effect(new BuffDefinition[0], Condition(ConditionType.BUFF_TAG_AMOUNT, "in_camp", 1), new ConditionDefinition { ConditionString = "secret" });
                SourceDefinition<EffectDefinition> bleed = Effect(
                    new[] { new BuffDefinition { m_Id = "bleed", Tags = { "marked" } } },
                    Condition(ConditionType.TAG, "beast", 0),
                    Condition(ConditionType.BUFF_TAG_AMOUNT, "marked", 0),
                    Condition(ConditionType.TAG, "wild", 0));

                string description = ActorDataEffectDescription.GetDescription(new[] { camp, bleed }, ActorDataEffectType.FRIENDLY_DEATH);

                // Expected trace: the camp effect gives "In camp". The bleed effect gives
                // Skeleton, tag_wild, and bleed (the effect's own buff carrying the marked tag),
                // joined by the separator. The two effects' texts meet with no separator between
                // them, and no separator is left at the end.
                Assert.Equal("In campSkeleton and tag_wild and bleed", description);
            }
            finally
            {
                Singleton<GameLocalization>.Instance = null;
                SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance = null;
            }
        }

        [Fact]
        public void ModProfileCopyWritesKingdomSavesToTheNewModdedProfile()
        {
            ProfileBhv profiles = Make<ProfileBhv>("Profiles");
            profiles.m_currentProfile = new ProfileInstance { ProfileGuid = 3 };
            profiles.m_saveRoot = "saves/";
            SetField(profiles, "m_NextProfileGuid", 9u);

            profiles.CopyProfileToMod();

            // With the next profile guid 9, both the expedition and the kingdom saves go under the
            // save root as mod_profile_9; the current guid 3 does not appear.
            Assert.Equal(new[] { "saves/mod_profile_9_EXPEDITION", "saves/mod_profile_9_KINGDOM" }, profiles.m_modCopyDestinations);
        }

        [Fact]
        public void PatchNotesAreReadLineByLineAndF11TurnsBackAPage()
        {
            InputSystemBhv.Instance = Make<InputSystemBhv>("Input");
            UiScreenBhv screen = Make<UiScreenBhv>("Patch notes");
            PatchNotesWidgetBhv widget = Make<PatchNotesWidgetBhv>("Widget", screen);
            // The first page mixes plain and carriage-return line breaks around a blank line,
            // which must split into "Fixes:", "Faster load" and "Fewer crashes".
            SetField(widget, "m_pageChunks", new[] { "Fixes:\nFaster load\r\n\nFewer crashes", "Older notes" });
            // Starting on the second page lets F11 turn back once and then reach the first page,
            // where it has nowhere further to go.
            SetField(widget, "m_currentPageIndex", 1);
            try
            {
                // Trace: opening reads "Older notes". PageDown hits its end. F11 turns back and
                // reads "Fixes:". Three PageDowns read the next two lines and the end, a fourth
                // repeats the end, and PageUp returns to "Faster load". F11 on the first page says
                // "No previous page."
                screen.OnFinishedOpening();
                Send(KeyCode.PageDown);
                Send(KeyCode.F11);
                Send(KeyCode.PageDown);
                Send(KeyCode.PageDown);
                Send(KeyCode.PageDown);
                Send(KeyCode.PageDown);
                Send(KeyCode.PageUp);
                Send(KeyCode.F11);
                screen.OnFinishedClosing();
                // After the screen closes, F11 is no longer taken, so the event is not marked
                // used.
                Assert.False(Send(KeyCode.F11));

                Assert.Equal(
                    new[] { "Older notes", "End of patch notes.", "Fixes:", "Faster load", "Fewer crashes", "End of patch notes.", "End of patch notes.", "Faster load", "No previous page." },
                    ScreenReader.Spoken);
            }
            finally
            {
                InputSystemBhv.Instance = null;
            }
        }

        [Fact]
        public void CreditsAreSpokenInChunksWhenTheirScreenOpens()
        {
            UiScreenBhv screen = Make<UiScreenBhv>("Credits");
            CreditsScreenWidgetBhv credits = Make<CreditsScreenWidgetBhv>("Widget", screen);
            // The expected single line shows the labels joined in order, with tags removed and
            // line breaks turned into spaces, the blank label skipped, and "Credits:" in front.
            Make<TextMeshProUGUI>("Team", credits).text = "Director\n<b>Ada</b>";
            Make<TextMeshProUGUI>("Empty", credits).text = " ";
            Make<TextMeshProUGUI>("Music", credits).text = "Music: Bo";

            screen.OnFinishedOpening();
            screen.OnFinishedClosing();
            // Closing the credits and opening another screen must add nothing to the spoken
            // output.
            Make<UiScreenBhv>("Other").OnFinishedOpening();

            Assert.Equal(new[] { "Credits: Director Ada Music: Bo" }, ScreenReader.Spoken);
        }

        [Fact]
        public void TutorialArchivePageIsSpokenWhenItsDescriptionChanges()
        {
            UiDisplayTextBhv display = Make<UiDisplayTextBhv>("Tutorial description");
            display.DataContext = Context(display, ("tutorial_title", "Torches"), ("tutorial_description", "Light <i>drives</i> back the dark."));

            // A title change alone speaks nothing, while a description change speaks the title and
            // description with the italic tags stripped.
            display.OnChange(display.DataContext.GetValue("tutorial_title"));
            display.OnChange(display.DataContext.GetValue("tutorial_description"));
            // The same description again is not repeated, and the blank title and description
            // speak nothing. After that blank page, the same text is spoken a second time.
            display.OnChange(display.DataContext.GetValue("tutorial_description"));
            Context(display, ("tutorial_title", ""), ("tutorial_description", " "));
            display.OnChange(display.DataContext.GetValue("tutorial_description"));
            Context(display, ("tutorial_title", "Torches"), ("tutorial_description", "Light drives back the dark."));
            display.OnChange(display.DataContext.GetValue("tutorial_description"));

            Assert.Equal(new[] { "Torches, Light drives back the dark.", "Torches, Light drives back the dark." }, ScreenReader.Spoken);
        }

        [Fact]
        public void F2ReadsTheTopScreenLineByLineWhileShiftF2StaysSpeechHistory()
        {
            UiScreenBhv screen = Make<UiScreenBhv>("Inn");
            Make<TextMeshProUGUI>("Title", screen).text = "Inn";
            // The body repeats a line and the label sits under a button, so the reader is given a
            // duplicate line and a control label.
            Make<TextMeshProUGUI>("Body", screen).text = "Rest your heroes\nRest your heroes";
            Make<TextMeshProUGUI>("Label", Make<Button>("Leave", screen)).text = "Leave";
            ScreenStackBhv stack = Make<ScreenStackBhv>("Stack");
            stack.m_screens.Add(new ScreenStackBhv.ScreenOrderItem { m_screenObj = screen.gameObject });
            ScreenStackBhv.Instance = stack;
            try
            {
                // F2 must be taken and speak one line, while Shift+F2 speaks one line from the
                // speech history instead.
                Assert.True(Send(KeyCode.F2));
                Assert.Single(ScreenReader.Spoken);
                ScreenReader.Clear();

                Keyboard.Press("Shift+F2");
                Assert.Single(ScreenReader.Spoken);
                // With Shift and Control held together, PageDown is not taken.
                Assert.False(Send(KeyCode.PageDown, EventModifiers.Shift | EventModifiers.Control));
                ScreenReader.Clear();

                // Each of the four paging keys must be taken and the four must speak four lines in
                // all.
                Assert.True(Send(KeyCode.PageDown));
                Assert.True(Send(KeyCode.PageDown));
                Assert.True(Send(KeyCode.PageUp));
                Assert.True(Send(KeyCode.PageUp));
                Assert.Equal(4, ScreenReader.Spoken.Count);
            }
            finally
            {
                ScreenStackBhv.Instance = null;
                // F2 is pressed again with the stack already gone; the asserts below then require
                // PageDown to be left alone and to speak nothing.
                Send(KeyCode.F2);
            }

            ScreenReader.Clear();
            Assert.False(Send(KeyCode.PageDown));
            Assert.Empty(ScreenReader.Spoken);
        }

        [Fact]
        public void LongTextRulesChunkAtTheLimitAndDropOnlyConsecutiveRepeats()
        {
            // With a limit of 12, "alpha beta" (10 characters) cannot take "gamma" as well, since
            // together they run to 16. The 26-letter word is cut into 12, 12 and 2 characters, and
            // the blank line is dropped.
            Assert.Equal(
                new[] { "Credits:", "alpha beta", "gamma", "abcdefghijkl", "mnopqrstuvwx", "yz" },
                CreditsLineSpeech.BuildChunks(new[] { "alpha beta", " ", "gamma", "abcdefghijklmnopqrstuvwxyz" }, 12));
            Assert.Equal(new[] { "No credits text." }, CreditsLineSpeech.BuildChunks(new string[0], 12));
            // The second B follows a B and is dropped and the null is skipped, but the last A is
            // kept because the line before it is B.
            Assert.Equal(new[] { "A", "B", "A" }, PageTextLineBuilder.BuildLines(new[] { "A\r\nB", "B", null, "A" }));
            // Index 3 lies past the single page, so the fallback text is returned.
            Assert.Equal("Fallback", PatchNotesPageTextSelector.Select(new[] { "Page 1" }, 3, "Fallback"));
        }

        /// <summary>
        /// True only when a handler consumed the key and marked the event Used.
        /// </summary>
        private static bool Send(KeyCode key, EventModifiers modifiers = EventModifiers.None)
        {
            return UnityEngine.Event.SendKey(key, modifiers).type == EventType.Used;
        }

        /// <summary>
        /// Sets both flags, matching what the F6 test shows the key doing, because the logging
        /// checks depend on ModLog.DebugMode.
        /// </summary>
        private static void SetDebugMode(bool enabled)
        {
            ModConfig.SetDebugMode(enabled);
            ModLog.DebugMode = enabled;
        }

        private static string CaptureLog(Action action)
        {
            // Swaps Console.Out for a StringWriter while the action runs and restores the old
            // writer in finally, even if the action throws.
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }

            return log.ToString();
        }

        /// <summary>
        /// Every condition made here is visible, so the effect test builds its one hidden condition
        /// directly.
        /// </summary>
        private static ConditionDefinition Condition(ConditionType type, string text, float number)
        {
            return new ConditionDefinition { ConditionType = type, ConditionString = text, ConditionNumber = number, IsVisible = true };
        }

        /// <summary>
        /// Wraps the buffs and all conditions in the source definition form that GetDescription
        /// takes.
        /// </summary>
        private static SourceDefinition<EffectDefinition> Effect(BuffDefinition[] buffs, params ConditionDefinition[] conditions)
        {
            return new SourceDefinition<EffectDefinition> { Definition = new EffectDefinition { Buffs = buffs, AllConditions = conditions } };
        }
    }
}
