/*
 * Checks what the accessibility code speaks during combat. Each test builds a CombatSheetScene in
 * combat mode, then fires game events, calls UI components or presses hotkeys, and compares the
 * lines collected in ScreenReader.Spoken with texts built by Loc.Get. Every test disposes its
 * scene through using, and the OnDispose callbacks clear the static singletons and the listener
 * that a test sets. ScreenReader.Clear starts each checked phase, so earlier lines stay out of
 * later asserts. The Plugin collection keeps these xUnit tests from running in parallel with the
 * other tests in that collection, because they all share these statics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Actor;
using Assets.Code.Actor.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Combat;
using Assets.Code.Combat.Events;
using Assets.Code.Combat.Presentation;
using Assets.Code.Combat.Queries;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Library;
using Assets.Code.Skill;
using Assets.Code.Source;
using Assets.Code.Token;
using Assets.Code.Token.Events;
using Assets.Code.UI;
using Assets.Code.UI.Canvases;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using K = Dd2Accessibility.Localization.Loc.Keys;

namespace Dd2Accessibility.Tests
{
    /// <summary>
    /// Battle events, combat hover and skill details, combat actor hotkeys, academic
    /// view, combat keyboard parity and combat pop-text (altar and character sheet in the AltarSheet part).
    /// </summary>
    [Collection("Plugin")]
    public sealed partial class CombatAltarAndSheetJobsTests
    {
        /// <summary>
        /// Every test starts here. The scene gets guid 1 named Knight and guid 2 named Bandit, the
        /// names the expected lines use. Guids 3 and 9, used later, are never added, so they go
        /// through the unknown-actor paths. Keyboard is the default device; the parity test passes
        /// GAMEPAD instead.
        /// </summary>
        private static CombatSheetScene Combat(InputSystemBhv.InputDevice device = InputSystemBhv.InputDevice.KEYBOARD)
        {
            CombatSheetScene scene = new CombatSheetScene(GameModeType.COMBAT, device);
            scene.Actor(1, null, "Knight");
            scene.Actor(2, null, "Bandit");
            return scene;
        }

        [Fact]
        public void BattleEventsNameTheTurnTheSkillTheTargetAndThePassOnce()
        {
            using CombatSheetScene scene = Combat();

            EventBattleBegin.Trigger(null, 0, default);
            EventBattleStartRound.Trigger(2);
            // Taking the count after the battle begin and the round start lets the check below
            // skip those two opening lines, whatever their text.
            int opening = ScreenReader.Spoken.Count;
            EventBattleStateChanged.Trigger(1, BattleState.IN_TURN_SELECT);
            // The same state for the same actor a second time is expected to add nothing, because
            // the list below holds only one turn line for Knight.
            EventBattleStateChanged.Trigger(1, BattleState.IN_TURN_SELECT);
            EventSkillSelectionChanged.Trigger(1, true, false, "strike");
            EventSkillTargetSelected.Trigger(1, "strike", 2);
            // The pass speaks the name template with the actor passed, here Bandit.
            EventBattlePass.Trigger(2);
            // Guid 9 is not an actor of the scene, so the expected turn line carries the fallback
            // text in place of a name.
            EventBattleStateChanged.Trigger(9, BattleState.IN_TURN_SELECT);

            Assert.Equal(2, opening);
            Assert.Equal(new[]
            {
                Loc.Get(K.SKILL_TOOLTIP_SPEECH, "Knight"),
                Loc.Get(K.SKILL_TOOLTIP_FOCUS_SPEECH, "Knight", "strike"),
                Loc.Get(K.SKILL_TOOLTIP_TRIPLE_SPEECH, "Knight", "Bandit", "strike"),
                Loc.Get(K.SKILL_TOOLTIP_NAME_SPEECH, "Bandit"),
                Loc.Get(K.SKILL_TOOLTIP_SPEECH, Loc.Get(K.SKILL_TOOLTIP_FALLBACK))
            }, ScreenReader.Spoken.Skip(2));
        }

        [Fact]
        public void BattleEventRulesUserFocusResultAndRepeats()
        {
            using CombatSheetScene scene = Combat();
            EventBattleBegin.Trigger(null, 1, default);
            // Clearing after the battle begin leaves only the lines of the events below.
            ScreenReader.Clear();

            EventSkillSelectionChanged.Trigger(1, true, true, "strike");
            // A deselection adds no line. The five expected lines are strike, the pass naming
            // Knight, strike twice more and the completed result, so bash is silent.
            EventSkillSelectionChanged.Trigger(1, false, true, "bash");
            EventBattlePass.Trigger(1);
            EventSkillSelectionChanged.Trigger(1, true, true, "strike");
            EventBattleResult.Trigger(new BattleResult { IsBattleSequenceComplete = false });
            EventBattleResult.Trigger(null);
            // This strike follows the strike spoken before it, so it would count as a repeat. It
            // still gives Spoken[3] because the results in between cleared the last key.
            EventSkillSelectionChanged.Trigger(1, true, true, "strike");
            EventBattleResult.Trigger(new BattleResult { IsBattleSequenceComplete = true });

            // A, B, A speaks all three; a result clears the last key; only a completed battle speaks.
            Assert.Equal(5, ScreenReader.Spoken.Count);
            Assert.Equal(Loc.Get(K.SKILL_TOOLTIP_SKILL_SPEECH, "strike"), ScreenReader.Spoken[0]);
            Assert.Equal(Loc.Get(K.SKILL_TOOLTIP_NAME_SPEECH, "Knight"), ScreenReader.Spoken[1]);
            Assert.Equal(new[] { ScreenReader.Spoken[0], ScreenReader.Spoken[0] }, ScreenReader.Spoken.Skip(2).Take(2));
        }

        [Fact]
        public void SkillHoverSpeaksTheNameAndCtrlShiftXZStepThroughItsDetails()
        {
            using CombatSheetScene scene = Combat();
            Library<string, ActorDataSkill> skills = new Library<string, ActorDataSkill>();
            // The hover below is expected to speak "strike", the Id, as the name. The two result
            // strings are the details that Ctrl+Shift+X and Ctrl+Shift+Z step through.
            skills.Add("strike", new ActorDataSkill { Id = "strike", IsMoveSkill = true, m_ResultStrings = { "Deals 5 damage", "Stuns" } });
            SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance = skills;
            // Clears the library singleton on dispose, so later tests do not find this skill.
            scene.OnDispose(() => SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance = null);
            SkillButtonBhv button = scene.Make<SkillButtonBhv>("strike button");
            button.ActorGuid = 1;
            button.SkillId = "strike";
            button.Selected = true;
            // The detail keys work only while the focused button's skill matches the hovered
            // skill, as the SkillId change below shows.
            scene.Events.SetSelectedGameObject(button.gameObject);

            EventSkillSelectionHoverChanged.Trigger(1, true, "strike", SourceType.COMBAT);
            Assert.Equal(new[] { "strike" }, ScreenReader.Spoken);
            // Past the name: the validity line (a hidden text here) and the top bar line.
            Keyboard.Press("Ctrl+Shift+X");
            Keyboard.Press("Ctrl+Shift+X");
            ScreenReader.Clear();
            Keyboard.Press("Ctrl+Shift+X");
            Keyboard.Press("Ctrl+Shift+X");
            // The third X stays on the last detail, Stuns, and does not wrap. Z then steps back to
            // the first detail, which gives the four lines checked below.
            Keyboard.Press("Ctrl+Shift+X");
            Keyboard.Press("Ctrl+Shift+Z");
            Assert.Equal(new[] { "Deals 5 damage", "Stuns", "Stuns", "Deals 5 damage" }, ScreenReader.Spoken);

            // Focus on another skill leaves the keys unhandled; an unhover ends the details.
            ScreenReader.Clear();
            button.SkillId = "bash";
            Keyboard.Press("Ctrl+Shift+X");
            // SkillId goes back to strike, so the unhover, and not the mismatch, is what silences
            // the last press.
            button.SkillId = "strike";
            EventSkillSelectionHoverChanged.Trigger(1, false, "strike", SourceType.COMBAT);
            Keyboard.Press("Ctrl+Shift+X");
            Assert.Empty(ScreenReader.Spoken);
        }

        [Fact]
        public void HoverRulesSourceAcademicViewRepeatsAndFocusedActor()
        {
            using CombatSheetScene scene = Combat();
            CombatUiBhv.Instance = scene.Make<CombatUiBhv>("combat ui");
            scene.OnDispose(() => CombatUiBhv.Instance = null);
            ActorBhv knight = scene.Make<ActorBhv>("knight");
            // The actor views take their ActorInstance from the scene's library by guid, which is
            // why they read as Knight and Bandit.
            knight.ActorInstance = scene.Actors.GetLibraryElement(1);
            ActorBhv bandit = scene.Make<ActorBhv>("bandit");
            bandit.ActorInstance = scene.Actors.GetLibraryElement(2);

            // A hover from a DRIVING source, and a COMBAT hover while the academic view is active,
            // are both expected to speak nothing.
            EventSkillSelectionHoverChanged.Trigger(1, true, "strike", SourceType.DRIVING);
            CombatUiBhv.Instance.IsAcademicViewActive = true;
            EventSkillSelectionHoverChanged.Trigger(1, true, "strike", SourceType.COMBAT);
            Assert.Empty(ScreenReader.Spoken);

            // Actor hovers speak once per actor (the rank text is a hidden game text here).
            EventActorSelectionHoverChanged.Trigger(knight, true);
            EventActorSelectionHoverChanged.Trigger(knight, true);
            EventActorSelectionHoverChanged.Trigger(bandit, true);
            Assert.Equal(2, ScreenReader.Spoken.Count);
            // Focus on the knight's panel is read through the same repeat check (the focus path);
            // while it holds focus, a pointer hover on another actor is ignored.
            ActorInfoUiBhv panel = scene.Make<ActorInfoUiBhv>("knight panel");
            panel.ActorGuid = 1;
            panel.gameObject.AddComponent<Button>();
            scene.Events.SetSelectedGameObject(panel.gameObject);
            // Selecting the panel adds the third line. The knight is spoken again because the last
            // actor read was the bandit.
            Assert.Equal(3, ScreenReader.Spoken.Count);
            EventActorSelectionHoverChanged.Trigger(knight, true);
            // The knight's re-hover, the bandit's unhover and the bandit's hover add no line while
            // the panel stays selected.
            EventActorSelectionHoverChanged.Trigger(bandit, false);
            EventActorSelectionHoverChanged.Trigger(bandit, true);
            Assert.Equal(3, ScreenReader.Spoken.Count);
        }

        [Fact]
        public void CombatHotkeysNameTheNextActorTheFocusedActorAndTheActingHero()
        {
            using CombatSheetScene scene = Combat();
            ActorInstance knight = scene.Actors.GetLibraryElement(1);
            // 30.6 is expected as 30 in the focus line, so the HP is cut to a whole number rather
            // than rounded up to 31.
            knight.DisplayedHp = 30.6f;
            knight.DisplayedHpMax = 40f;
            knight.m_isStressEnabled = true;
            knight.Stress = 12f;
            knight.StressMax = 200f;
            CombatBhv.Instance = scene.Make<CombatBhv>("combat");
            CombatBhv.Instance.m_currentActor = knight;
            scene.OnDispose(() => CombatBhv.Instance = null);
            uint[] order = { 1, 2 };
            // The lambda captures the variable order, not its array, so assigning a new array
            // below changes what the next query is filled with.
            Action<QueryTurnOrder> turnOrder = query => query.m_RemainingTurnOrder.AddRange(order);
            EventManager.AddListener(turnOrder);
            scene.OnDispose(() => EventManager.RemoveListener(turnOrder));

            // With Knight as the current actor and the order 1, 2, the next actor is Bandit.
            // Ctrl+Shift+S reads the acting hero's HP and stress.
            Keyboard.Press("Ctrl+Shift+N");
            Keyboard.Press("Ctrl+Shift+S");
            Assert.Equal(new[]
            {
                Loc.Get(K.SKILL_TOOLTIP_PROP_SPEECH, "Bandit"),
                Loc.Get(K.SKILL_TOOLTIP_FOCUS_VALUE_SLOT_SPEECH, "Knight", 30, 40, 12, 200)
            }, ScreenReader.Spoken);

            // Ctrl+Shift+M needs an actor panel in focus; its summary is a hidden template here.
            ScreenReader.Clear();
            // With no actor panel in focus, Ctrl+Shift+M speaks nothing.
            Keyboard.Press("Ctrl+Shift+M");
            Assert.Empty(ScreenReader.Spoken);
            ActorInfoUiBhv panel = scene.Make<ActorInfoUiBhv>("bandit panel");
            panel.ActorGuid = 2;
            panel.gameObject.AddComponent<Button>();
            scene.Events.SetSelectedGameObject(panel.gameObject);
            ScreenReader.Clear();
            Keyboard.Press("Ctrl+Shift+M");
            Assert.Single(ScreenReader.Spoken);

            // One actor left: the next-actor key says there is none; a screen on top turns the keys off.
            order = new uint[] { 1 };
            ScreenReader.Clear();
            Keyboard.Press("Ctrl+Shift+N");
            Assert.Single(ScreenReader.Spoken);
            // Only the current actor remains, so the single line spoken is not a next-actor line
            // naming Knight.
            Assert.NotEqual(Loc.Get(K.SKILL_TOOLTIP_PROP_SPEECH, "Knight"), ScreenReader.Spoken[0]);
            scene.Push(scene.Make<Button>("pause"));
            ScreenReader.Clear();
            Keyboard.Press("Ctrl+Shift+N");
            Keyboard.Press("Ctrl+Shift+M");
            Assert.Empty(ScreenReader.Spoken);
        }

        [Fact]
        public void AcademicViewPopulateSpeaksOnceAndSetInactiveClearsItsTracking()
        {
            using CombatSheetScene scene = Combat();
            AcademicViewUiBhv view = scene.Make<AcademicViewUiBhv>("academic view");

            // The heading needs the game's rank format, a hidden key: the view reads its fallback line.
            view.Populate(2, false);
            // A second Populate with other arguments speaks its own line, and SetInactive adds
            // none, so two lines are expected in total.
            view.Populate(99, true);
            view.SetInactive();

            Assert.Equal(2, ScreenReader.Spoken.Count);
        }

        [Fact]
        public void CombatParityReselectsForTheControllerHandlesBackAndHoldsRetreat()
        {
            using CombatSheetScene scene = Combat(InputSystemBhv.InputDevice.GAMEPAD);
            SkillSelectionBhv bar = scene.Make<SkillSelectionBhv>("skill bar");
            SkillButtonBhv first = scene.Make<SkillButtonBhv>("first skill", bar);
            scene.Make<SkillButtonBhv>("second skill", bar);
            // The same waiting-for-input change is sent twice; only the skill bar's input state
            // differs between the two sends.
            EventCombatPresentationStateChanged waiting = new EventCombatPresentationStateChanged { m_ToState = CombatPresentationState.WaitingForPlayerInput };

            bar.CurrentInputState = SkillSelectionBhv.InputState.SKILL_SELECTION;
            bar.HandleEventCombatPresentationStateChanged(waiting);
            // In skill selection the bar leaves the selection alone, so nothing is selected. In
            // state None it selects the first skill button for the controller.
            Assert.Null(scene.Selected);
            bar.CurrentInputState = SkillSelectionBhv.InputState.None;
            bar.HandleEventCombatPresentationStateChanged(waiting);
            Assert.Same(first.gameObject, scene.Selected);

            // Back that cancels a target selection counts as handled only on keyboard and mouse.
            bar.CurrentInputState = SkillSelectionBhv.InputState.TARGET_SELECTION;
            // On gamepad, a back press during target selection is not reported as handled.
            Assert.False(scene.CommonUi.GoBack(true));
            InputSystemBhv.Instance.ActiveInputDevice = InputSystemBhv.InputDevice.KEYBOARD;
            // Set again so that the keyboard attempt starts from target selection, whatever the
            // gamepad call left behind.
            bar.CurrentInputState = SkillSelectionBhv.InputState.TARGET_SELECTION;
            Assert.True(scene.CommonUi.GoBack(true));
            Assert.Equal(SkillSelectionBhv.InputState.SKILL_SELECTION, bar.CurrentInputState);
            // Once the bar is back in skill selection, back is no longer handled.
            Assert.False(scene.CommonUi.GoBack(true));

            // Ctrl+Shift+G holds the battle info's cancel and lets it go with the key.
            BattleInfoUiBhv info = scene.Make<BattleInfoUiBhv>("battle info");
            // Before AddInitListeners the key does not reach the battle info, so the cancel flag
            // stays false.
            Keyboard.Press("Ctrl+Shift+G");
            Assert.False(info.LastButtonInput.m_canceled);
            info.AddInitListeners();
            Keyboard.Press("Ctrl+Shift+G");
            Assert.True(info.LastButtonInput.m_canceled);
            info.RemoveListeners();
            // None of these steps is expected to speak.
            Assert.Empty(ScreenReader.Spoken);
        }

        [Fact]
        public void SkillResultsAreOneMessageAndPopTextNamesTokensAndStress()
        {
            using CombatSheetScene scene = Combat();
            // The expected line for the "block" token reads Block, this text. The "marked" token
            // has no text given and is spoken by its id.
            scene.Text("yokaibit_instance_block", "Block");
            ActorBhv bandit = scene.Make<ActorBhv>("bandit");
            bandit.ActorInstance = scene.Actors.GetLibraryElement(2);
            EventTokenAdded.Trigger(2, 0, true, "marked");

            // All results of one skill become one line. It holds the crit and kill on Bandit, the
            // dodge by guid 3, which is no actor and reads as "target", and Knight's miss, named
            // with the skill id.
            PopTextManager.OnSkillActivated(new SkillPresentationData
            {
                PerformerGuid = 1,
                SkillId = "strike",
                SkillResults = new List<ActorResult>
                {
                    new ActorResult { m_TargetActorGuid = 2, IsDamaging = true, HealthDamage = 7f, IsCrit = true, IsKill = true },
                    new ActorResult { m_TargetActorGuid = 3, IsDodge = true },
                    new ActorResult { m_TargetActorGuid = 1, IsMiss = true }
                }
            });
            // The death is already part of the skill line, and the expected list holds no separate
            // death line.
            EventCombatActorDeath.Trigger(bandit, "bandit");
            EventTokenAdded.Trigger(1, 1, true, "block");
            // 10.5 is expected as "10.5", keeping the fraction, unlike the HP in the hotkey test.
            EventStressDamage.Trigger(1, 10.5f);
            // A blank token id adds no line.
            EventTokenAdded.Trigger(1, 1, true, " ");

            Assert.Equal(new[]
            {
                Loc.Get("AccessibilityPopTextTokenAdded", "Bandit", "marked"),
                "Bandit takes 7 damage (critical). Bandit dies. target dodged. Knight missed with strike",
                Loc.Get("AccessibilityPopTextTokenAdded", "Knight", "Block"),
                Loc.Get("AccessibilityPopTextStressDamage", "Knight", "10.5")
            }, ScreenReader.Spoken);
        }

        [Fact]
        public void PopTextRulesConsumedRemovalRepeatsBattleEndAndMode()
        {
            using CombatSheetScene scene = Combat();
            Library<string, TokenDefinition> tokens = new Library<string, TokenDefinition>();
            TokenDefinition counter = new TokenDefinition { m_Id = "counter", ShowName = true, m_ShowConsumePopText = true };
            tokens.Add("counter", counter);
            // The removals below pass the same definition object that the library holds; the
            // library is cleared on dispose.
            SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance = tokens;
            scene.OnDispose(() => SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance = null);
            ActorInstance knight = scene.Actors.GetLibraryElement(1);

            EventTokenConsumed.Trigger(1, TokenConsumeType.REACTIVE, "counter");
            // A removal right after a consumption of the same token is expected to be silent,
            // since the list holds no removal line in this phase.
            EventTokenRemoved.Trigger(knight, false, SourceType.COMBAT, 0, null, counter);
            EventStressHeal.Trigger(1, SourceType.COMBAT, 4f);
            // The second identical heal adds nothing, so only one heal line of 4 is expected.
            EventStressHeal.Trigger(1, SourceType.COMBAT, 4f);
            Assert.Equal(new[]
            {
                Loc.Get("AccessibilityPopTextTokenConsumed", "Knight", "counter"),
                Loc.Get("AccessibilityPopTextStressHeal", "Knight", "4")
            }, ScreenReader.Spoken);

            // The battle-end cleanup drops the pending suppression, so the next removal is spoken;
            // outside combat nothing is.
            ScreenReader.Clear();
            EventTokenConsumed.Trigger(1, TokenConsumeType.REACTIVE, "counter");
            // OnBattleEnd comes between the consumption and the removal, and that is what lets
            // this removal speak.
            knight.OnBattleEnd();
            EventTokenRemoved.Trigger(knight, false, SourceType.COMBAT, 0, null, counter);
            // Once the mode is INN, the stress damage is silent, so the expected list ends with
            // the removal.
            GameModeMgr.CurrentMode = GameModeType.INN;
            EventStressDamage.Trigger(1, 3f);
            Assert.Equal(new[]
            {
                Loc.Get("AccessibilityPopTextTokenConsumed", "Knight", "counter"),
                Loc.Get("AccessibilityPopTextTokenRemoved", "Knight", "counter")
            }, ScreenReader.Spoken);
        }
    }
}
