/*
 * Drives the hero select, loadout editor, boss select and embark screens through their lifecycle
 * hooks, key presses and focus changes, then checks what ScreenReader recorded and which object
 * the event system holds as selected. Each test builds a fresh KingdomAndHeroSelectJobsScene in a
 * using block, sets the global game mode (and GameTypeMgr where the kingdom roster matters), and
 * assembles components with the private helpers at the end of the class. Enter or open hooks run
 * before the selections they should voice, and ScreenReader.Clear splits a test into phases so
 * each assertion sees only its own phase's speech. Exit or close hooks come last to check that the
 * job goes quiet.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Affinity;
using Assets.Code.Affinity.Events;
using Assets.Code.Boss;
using Assets.Code.Campaign;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Roster.Events;
using Assets.Code.UI;
using Assets.Code.UI.HeroSelect;
using Assets.Code.UI.Items;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Dd2Accessibility.Tests
{
    /// <summary>
    /// Hero select (cards, controls, navigation and first focus, its inventory panel),
    /// the skill loadout editor, boss select and the embark screen.
    /// </summary>
    public sealed partial class KingdomAndHeroSelectJobsTests
    {
        [Fact]
        public void HeroCardsAndControlsAreSpokenOnceEachUntilThePartyIsConfirmed()
        {
            using KingdomAndHeroSelectJobsScene scene = new KingdomAndHeroSelectJobsScene();
            // Mode and game type are globals that the jobs read. The KINGDOM type goes with the
            // roster-preferred guid set filled in below.
            GameModeMgr.CurrentMode = GameModeType.HERO_SELECT;
            GameTypeMgr.Instance = new GameTypeMgr { CurrentGameType = GameType.KINGDOM };
            HeroSelectBhv heroSelect = scene.Make<HeroSelectBhv>("hero select");
            scene.Text("hero_raider", "Raider");
            scene.Text("hero_wanderer", "Wanderer");
            scene.Text("hero_minstrel", "Minstrel");
            // The six cards cover each case in the expected list: selected, preferred, plain,
            // roster slot holding a hero, empty roster slot (guid 0 gives no ActorInstance in
            // Hero), and a card whose instance is removed.
            HeroSelectActorUIBhv raider = Hero(scene, heroSelect, 1, "hero_raider", false);
            HeroSelectActorUIBhv wanderer = Hero(scene, heroSelect, 2, "hero_wanderer", false);
            HeroSelectActorUIBhv minstrel = Hero(scene, heroSelect, 3, "hero_minstrel", false);
            HeroSelectActorUIBhv rosterMinstrel = Hero(scene, heroSelect, 3, "hero_minstrel", true);
            HeroSelectActorUIBhv emptySlot = Hero(scene, heroSelect, 0, null, true);
            HeroSelectActorUIBhv lost = Hero(scene, heroSelect, 9, null, false);
            // A non-roster card with no ActorInstance has no entry in the expected list, so
            // selecting it should say nothing.
            lost.ActorInstance = null;
            // Marks are matched by guid: guid 1 is expected as "Raider, selected" and guid 2 as
            // "Wanderer, preferred".
            heroSelect.m_selectedActorGuids.Add(1);
            heroSelect.m_kingdomRosterPreferredActorGuids.Add(2);
            Button back = scene.Button("back", heroSelect);
            // The back button is stored in heroSelect's m_BackButton member by name. The final
            // focus move lands on it and is expected to read "Back".
            TestScene.Set(heroSelect, "m_BackButton", back);
            // The enter hook runs before any selection. After the exit hook further down, the same
            // kind of event is expected to be silent.
            heroSelect.OnGameModeEnterStart(GameModeType.HERO_SELECT);

            // Nine focus actions give seven strings. The immediate second raider select and the
            // lost card add nothing. Raider selected again after other cards is read again.
            raider.OnSelect();
            raider.OnSelect();
            wanderer.OnSelect();
            minstrel.OnSelect();
            // rosterMinstrel shares guid 3 and data id with minstrel, yet it is read separately
            // with a "Roster: " prefix, so the two cards are told apart.
            rosterMinstrel.OnSelect();
            emptySlot.OnSelect();
            lost.OnSelect();
            raider.OnSelect();
            scene.Events.SetSelectedGameObject(back.gameObject);

            Assert.Equal(new[] { "Raider, selected", "Wanderer, preferred", "Minstrel", "Roster: Minstrel", "Empty roster slot", "Raider, selected", "Back" }, ScreenReader.Spoken);

            ScreenReader.Clear();
            // Focus now sits on Back, not on a hero, so confirming the party is expected to report
            // that no hero is focused.
            EventRosterConfirmParty.Trigger();
            Assert.Equal(new[] { "No hero focused." }, ScreenReader.Spoken);

            // After the exit hook the same confirm event is expected to produce no speech at all.
            heroSelect.OnGameModeExitComplete(GameModeType.HERO_SELECT);
            ScreenReader.Clear();
            EventRosterConfirmParty.Trigger();
            Assert.Empty(ScreenReader.Spoken);
        }

        [Fact]
        public void LoadoutEntriesOnHeroSelectAreReadByNameAndAction()
        {
            using KingdomAndHeroSelectJobsScene scene = new KingdomAndHeroSelectJobsScene();
            GameModeMgr.CurrentMode = GameModeType.HERO_SELECT;
            HeroSelectBhv heroSelect = scene.Make<HeroSelectBhv>("hero select");
            // The expected "Rename, Vanguard" is the rename label, then the comma separator text
            // ", ", then the loadout name.
            scene.Text("gamepad_click_to_rename_label", "Rename");
            scene.Text("comma_seperator", ", ");
            LoadoutSelectBhv loadout = scene.Make<LoadoutSelectBhv>("party loadout", heroSelect);
            // Only PartyLoadout is set here, and the row is expected to read with a "Party
            // loadout:" prefix. The editor test below sets SkillLoadout instead.
            loadout.PartyLoadout = new object();
            loadout.gameObject.AddComponent<Button>();
            scene.Make<TMP_InputField>("name", loadout).text = "Vanguard";
            Button rename = scene.Button("rename", loadout);
            // This persistent call is the only link between the rename button and its loadout, yet
            // the button is expected to be read with that loadout's name.
            rename.onClick.AddPersistentCall(loadout, "OnEditNameButtonPressed");
            heroSelect.OnGameModeEnterStart(GameModeType.HERO_SELECT);

            scene.Events.SetSelectedGameObject(loadout.gameObject);
            scene.Events.SetSelectedGameObject(rename.gameObject);

            Assert.Contains("Party loadout: Vanguard", ScreenReader.Spoken);
            Assert.Contains("Rename, Vanguard", ScreenReader.Spoken);
            heroSelect.OnGameModeExitComplete(GameModeType.HERO_SELECT);
        }

        [Fact]
        public void ANavigationKeyWithNothingFocusedFocusesTheFirstHero()
        {
            using KingdomAndHeroSelectJobsScene scene = new KingdomAndHeroSelectJobsScene();
            GameModeMgr.CurrentMode = GameModeType.HERO_SELECT;
            HeroSelectBhv heroSelect = scene.Make<HeroSelectBhv>("hero select");
            // The roster slot and the non-interactable card come before first, so the downArrow
            // result shows that both are skipped when choosing the first hero.
            Hero(scene, heroSelect, 3, null, true).gameObject.AddComponent<Button>();
            HeroSelectActorUIBhv locked = Hero(scene, heroSelect, 4, null, false);
            locked.gameObject.AddComponent<Button>().interactable = false;
            HeroSelectActorUIBhv first = Hero(scene, heroSelect, 5, null, false);
            first.gameObject.AddComponent<Button>();
            HeroSelectActorUIBhv second = Hero(scene, heroSelect, 6, null, false);
            second.gameObject.AddComponent<Button>();

            Keyboard.Press("downArrow");
            Assert.Same(first.gameObject, scene.Selected);

            // A hero already focused is kept; focus held outside hero select is not taken.
            scene.Events.SetSelectedGameObject(second.gameObject);
            // numpad8 is treated as a navigation key here too, but it must leave an already
            // focused hero in place.
            Keyboard.Press("numpad8");
            Assert.Same(second.gameObject, scene.Selected);
            // A button under CommonUi stands for focus outside hero select, which a navigation key
            // must not take.
            Button overlay = scene.Button("overlay button", scene.CommonUi);
            scene.Events.SetSelectedGameObject(overlay.gameObject);
            Keyboard.Press("leftArrow");
            Assert.Same(overlay.gameObject, scene.Selected);
        }

        [Fact]
        public void CommittingAPathAndClosingThePathPanelFocusTheSpawnedHero()
        {
            using KingdomAndHeroSelectJobsScene scene = new KingdomAndHeroSelectJobsScene();
            GameModeMgr.CurrentMode = GameModeType.HERO_SELECT;
            HeroSelectBhv heroSelect = scene.Make<HeroSelectBhv>("hero select");
            // The spawned guid 5 leads to actor 5, whose path id "path_b" should pick pathB over
            // path_a.
            ActorInstance spawned = scene.Actor(5, "Ann");
            spawned.ActorDataPath = new ActorDataPath { Id = "path_b" };
            heroSelect.m_spawnedActorGuid = 5;
            HeroSelectActorUIBhv hero = Hero(scene, heroSelect, 5, null, false);
            hero.gameObject.AddComponent<Button>();
            PathEntry(scene, heroSelect, "path_a");
            ActorPathSelectBhv pathB = PathEntry(scene, heroSelect, "path_b");

            heroSelect.SetSelectedActorPath();
            // Focus is checked only after queued coroutines have run.
            MonoBehaviour.RunCoroutines();
            Assert.Same(pathB.gameObject, scene.Selected);

            // Opening the panel moves nothing; closing it brings focus back to the hero.
            heroSelect.TogglePathSelectionPanel();
            MonoBehaviour.RunCoroutines();
            Assert.Same(pathB.gameObject, scene.Selected);
            // The second toggle closes the panel, and focus returns to the hero card whose guid
            // matches the spawned actor.
            heroSelect.TogglePathSelectionPanel();
            MonoBehaviour.RunCoroutines();
            Assert.Same(hero.gameObject, scene.Selected);
        }

        [Fact]
        public void TheNextPageKeyOnAKingdomHeroReportsAPageThatDidNotChange()
        {
            using KingdomAndHeroSelectJobsScene scene = new KingdomAndHeroSelectJobsScene();
            GameModeMgr.CurrentMode = GameModeType.HERO_SELECT;
            GameTypeMgr.Instance = new GameTypeMgr { CurrentGameType = GameType.KINGDOM };
            HeroSelectBhv heroSelect = scene.Make<HeroSelectBhv>("hero select");
            HeroSelectActorUIBhv hero = Hero(scene, heroSelect, 5, "hero_raider", false);
            HeroSelectActorUIBhv slot = Hero(scene, heroSelect, 6, "hero_minstrel", true);
            // The hero under focus is a preferred kingdom card. That is the case where the page
            // key is expected to report that the page did not change.
            heroSelect.m_kingdomRosterPreferredActorGuids.Add(5);

            scene.Events.SetSelectedGameObject(hero.gameObject);
            ScreenReader.Clear();
            Keyboard.Press("Ctrl+Shift+End");
            Assert.Equal(new[] { "Could not change the page." }, ScreenReader.Spoken);

            // On a roster slot the key is not taken by hero select.
            scene.Events.SetSelectedGameObject(slot.gameObject);
            ScreenReader.Clear();
            // The same key on a roster slot must not give the hero select message. Other speech is
            // allowed, so only that string is checked.
            Keyboard.Press("Ctrl+Shift+End");
            Assert.DoesNotContain("Could not change the page.", ScreenReader.Spoken);
        }

        [Fact]
        public void TheHeroSelectInventoryFocusesTheFirstItemAndLinksThePlayersItems()
        {
            using KingdomAndHeroSelectJobsScene scene = new KingdomAndHeroSelectJobsScene();
            GameModeMgr.CurrentMode = GameModeType.HERO_SELECT;
            UiScreenBhv screen = scene.Make<UiScreenBhv>("inventory screen");
            InventoryUiBhv inventory = scene.Make<InventoryUiBhv>("inventory", screen);
            inventory.ItemContainerBhv = scene.Make<PlayerInventoryItemContainerBhv>("items", inventory);
            // The active inventory is set directly on CommonUi here, not by pushing a screen as
            // InnJobsScene.Inventory does.
            scene.CommonUi.m_activeInventoryInstance = screen;
            PlayerInventoryItemBhv ember = Item(scene, inventory, "ember", 2);
            // A zero-quantity item sits between ember and herb. The navigation asserts show it is
            // skipped: ember goes down to herb, herb goes up to ember, and herb has no down link.
            Item(scene, inventory, "empty", 0);
            PlayerInventoryItemBhv herb = Item(scene, inventory, "herb", 1);

            inventory.OnScreenOpenCompleted();

            // With nothing focused, the open hook focuses the first item with a quantity.
            Assert.Same(ember.gameObject, scene.Selected);
            Button emberButton = ember.GetComponent<Button>();
            Button herbButton = herb.GetComponent<Button>();
            Assert.Same(herbButton, emberButton.navigation.selectOnDown);
            Assert.Same(emberButton, herbButton.navigation.selectOnUp);
            Assert.Null(herbButton.navigation.selectOnDown);

            // A player item that already has focus keeps it.
            scene.Events.SetSelectedGameObject(herb.gameObject);
            inventory.OnScreenOpenCompleted();
            Assert.Same(herb.gameObject, scene.Selected);

            // Outside hero select the panel is left to the other inventory helpers.
            GameModeMgr.CurrentMode = GameModeType.INN;
            scene.Events.SetSelectedGameObject(null);
            inventory.OnScreenOpenCompleted();
            Assert.NotSame(ember.gameObject, scene.Selected);
        }

        [Fact]
        public void TheLoadoutEditorReadsItsHeadingRowsAndButtonsAsFocusMoves()
        {
            using KingdomAndHeroSelectJobsScene scene = new KingdomAndHeroSelectJobsScene();
            UiScreenBhv screen = scene.Make<UiScreenBhv>("loadout screen");
            // The screen is pushed onto the scene's stack before the widget opens.
            scene.Push(screen);
            SkillLoadoutWidgetBhv widget = scene.Make<SkillLoadoutWidgetBhv>("loadouts", screen);
            scene.Label("Skill loadouts", widget);
            LoadoutSelectBhv brawlers = LoadoutRow(scene, widget, "Brawlers");
            LoadoutSelectBhv healers = LoadoutRow(scene, widget, "Healers");
            scene.Button("SaveLoadout", widget, "Save");
            Button close = scene.Button("CloseBtn", widget, "Close");

            widget.OnScreenOpenStart();

            // Opening reads the heading label and then the focused Close button, in that order.
            Assert.Equal(new[] { "Skill loadouts", "Close" }, ScreenReader.Spoken);
            Assert.Same(close.gameObject, scene.Selected);

            ScreenReader.Clear();
            // Traced from Close: down reaches the Brawlers row, two rights reach its rename and
            // delete buttons, down reaches the Healers delete button, and left reaches its rename
            // button. Each button is read as its action plus the row's name.
            Keyboard.Press("downArrow");
            Keyboard.Press("rightArrow");
            Keyboard.Press("rightArrow");
            Keyboard.Press("downArrow");
            Keyboard.Press("leftArrow");
            Assert.Equal(new[] { "Brawlers", "Rename Brawlers", "Delete Brawlers", "Delete Healers", "Rename Healers" }, ScreenReader.Spoken);

            // The editor's own actions speak their prompts with the entry's name.
            ScreenReader.Clear();
            widget.OnAddLoadoutButton();
            widget.OnDeleteLoadoutButton(healers);
            brawlers.OnEditNameComplete();
            // The Healers name field is emptied before its submit. The four editor actions must
            // give exactly these four prompts in this order.
            healers.GetComponentInChildren<TMP_InputField>().text = string.Empty;
            healers.OnClickSubmit();
            Assert.Equal(new[] { "Enter a loadout name.", "Name unchanged: Healers", "Brawlers selected", "Delete this loadout?" }, ScreenReader.Spoken);

            // Once closed, its rows are no longer read as loadout entries.
            widget.OnScreenCloseStart();
            ScreenReader.Clear();
            brawlers.OnSelect(null);
            Assert.Empty(ScreenReader.Spoken);
        }

        [Fact]
        public void BossOptionsAreReadOnceEachAndTheConfirmNamesTheLastOne()
        {
            using KingdomAndHeroSelectJobsScene scene = new KingdomAndHeroSelectJobsScene();
            BossSelectWidgetBhv widget = scene.Make<BossSelectWidgetBhv>("boss select");
            SelectBossOptionBhv court = BossOption(scene, widget, "The Red Court", true);
            SelectBossOptionBhv mistfall = BossOption(scene, widget, "The Mistfall", false);
            SelectBossOptionBhv blank = BossOption(scene, widget, " ", true);

            // Opening is expected to speak exactly one string. Its text is not checked.
            widget.OnScreenOpenCompleted();
            Assert.Single(ScreenReader.Spoken);

            ScreenReader.Clear();
            // The repeated court select adds nothing. The whitespace-labelled option is silent,
            // yet court after it is read again, so moving to the blank option still counts as
            // leaving court.
            court.OnSelected();
            court.OnSelected();
            blank.OnSelected();
            court.OnSelected();
            Assert.Equal(new[] { "The Red Court", "The Red Court" }, ScreenReader.Spoken);

            // A locked option is read through its own format (a hidden string), and the confirm
            // names the last option read (also a hidden format here).
            ScreenReader.Clear();
            // Mistfall is non-interactable, so it reads through a locked format. The confirm adds
            // a second string, and neither string is the bare name.
            mistfall.OnSelected();
            widget.OnConfirm();
            Assert.Equal(2, ScreenReader.Spoken.Count);
            Assert.DoesNotContain("The Mistfall", ScreenReader.Spoken);

            // Reopening forgets the choice: a confirm with no option read says nothing.
            widget.OnScreenOpenCompleted();
            ScreenReader.Clear();
            widget.OnConfirm();
            Assert.Empty(ScreenReader.Spoken);
        }

        [Fact]
        public void TheEmbarkScreenReadsItsRequirementAndEachRelationshipOnce()
        {
            using KingdomAndHeroSelectJobsScene scene = new KingdomAndHeroSelectJobsScene();
            GameModeMgr.CurrentMode = GameModeType.EMBARK;
            scene.Actor(1, "Anna");
            scene.Actor(2, "Bertram");
            scene.Actor(3, "Cora");
            // With this format, pair 1 and 2 with "rel_rivals" reads "Anna and Bertram are now
            // rivals". Names come from the scene actors by guid.
            scene.Text("relationship_transition", "{0} and {1} are now {2}");
            scene.Text("rel_rivals", "rivals");
            scene.Text("rel_friends", "friends");
            EmbarkUiBhv embark = scene.Make<EmbarkUiBhv>("embark");
            GameObject entourage = scene.Make("entourage button", embark);
            DataContextBhv requirement = entourage.AddComponent<DataContextBhv>();
            // The requirement reaches the screen through a DataContextBhv value keyed
            // "lead_requirement_failed" on the button stored in m_ActiveEntourageButton. Init
            // reads its string.
            requirement.SetValue(new DataContextValue { Key = "lead_requirement_failed", StringValue = "A leader must be chosen" });
            TestScene.Set(embark, "m_ActiveEntourageButton", entourage);

            embark.Init();
            Assert.Equal(new[] { "A leader must be chosen" }, ScreenReader.Spoken);

            // A revealed pair is spoken at its reveal and not again when applied; a pair applied
            // without a reveal is spoken then; a loaded pair is not spoken.
            ScreenReader.Clear();
            AffinityConnection revealed = new AffinityConnection
            {
                ActorGuids = new List<uint> { 1, 2 },
                m_pendingOrCurrentRelationship = new AffinityRelationshipDefinition { m_Id = "rel_rivals" }
            };
            // Trace: the reveal of pair 1 and 2 is spoken, the later apply of the same pair is
            // not, pair 2 and 3 applied without a reveal is spoken, and pair 1 and 3 with the flag
            // true (loaded) is silent.
            EventRelationshipTestShowing.Trigger(revealed, EventRelationshipTestShowing.State.Revealing);
            EventAffinityRelationshipApplied.Trigger(new List<uint> { 1, 2 }, "rel_rivals", false);
            EventAffinityRelationshipApplied.Trigger(new List<uint> { 2, 3 }, "rel_friends", false);
            EventAffinityRelationshipApplied.Trigger(new List<uint> { 1, 3 }, "rel_friends", true);
            Assert.Equal(new[] { "Anna and Bertram are now rivals", "Bertram and Cora are now friends" }, ScreenReader.Spoken);

            // The help key says that the gamepad advance key does nothing here.
            ScreenReader.Clear();
            Keyboard.Press("Ctrl+Shift+H");
            // Only the ending of the first spoken string is checked.
            Assert.EndsWith("does not advance here", ScreenReader.Spoken[0]);

            // After the exit hook an apply event that was spoken before is now silent.
            embark.OnGameModeExitStart(GameModeType.EMBARK);
            ScreenReader.Clear();
            EventAffinityRelationshipApplied.Trigger(new List<uint> { 2, 3 }, "rel_friends", false);
            Assert.Empty(ScreenReader.Spoken);
        }

        [Fact]
        public void OnAGamepadTheFirstOpenRelationshipIsFocusedAndRelationshipsAreDescribed()
        {
            using KingdomAndHeroSelectJobsScene scene = new KingdomAndHeroSelectJobsScene(InputSystemBhv.InputDevice.GAMEPAD);
            GameModeMgr.CurrentMode = GameModeType.EMBARK;
            scene.Actor(1, "Anna");
            scene.Actor(2, "Bertram");
            scene.Actor(3, "Cora");
            scene.Text("relationship_outcome_hidden", "outcome unknown");
            scene.Text("relationship_transition", "{0} and {1} are now {2}");
            scene.Text("rel_rivals", "rivals");
            EmbarkUiBhv embark = scene.Make<EmbarkUiBhv>("embark");
            EmbarkRelationshipBtnBhv settled = Relationship(scene, embark, 1, 3, "rel_rivals");
            settled.m_isApplied = true;
            EmbarkRelationshipBtnBhv open = Relationship(scene, embark, 1, 2, null);
            // The list puts settled first. Because it is already applied, the open pair is the one
            // expected to get focus on a gamepad.
            TestScene.Set(embark, "_connections", new List<EmbarkRelationshipBtnBhv> { settled, open });
            TestScene.Set(embark, "selectedDetails", scene.Button("accept", embark).gameObject);
            TestScene.Set(embark, "_context", scene.Button("proceed", embark).gameObject);
            embark.Init();

            embark.OnIntroFinished();

            Assert.Same(open.gameObject, scene.Selected);
            // The open pair has no current relationship, so it is read with the hidden-outcome
            // text after the two actor names.
            Assert.Equal(new[] { "outcome unknown", "Anna, Bertram, outcome unknown" }, ScreenReader.Spoken);
            ScreenReader.Clear();
            scene.Events.SetSelectedGameObject(settled.gameObject);
            // An applied pair with a relationship is read through the transition format with
            // "rivals".
            Assert.Equal(new[] { "Anna and Cora are now rivals" }, ScreenReader.Spoken);
            embark.OnGameModeExitStart(GameModeType.EMBARK);
        }

        /// <summary>
        /// A null relationship id gives a null definition, which makes the connection open. The
        /// object name joins the guids without a space, as in "relationship 12".
        /// </summary>
        private static EmbarkRelationshipBtnBhv Relationship(KingdomAndHeroSelectJobsScene scene, EmbarkUiBhv embark, uint first, uint second, string relationship)
        {
            EmbarkRelationshipBtnBhv button = scene.Make<EmbarkRelationshipBtnBhv>("relationship " + first + second, embark);
            button.gameObject.AddComponent<Button>();
            AffinityRelationshipDefinition definition = relationship == null ? null : new AffinityRelationshipDefinition { m_Id = relationship };
            TestScene.Set(button, "_connection", new AffinityConnection { ActorGuids = new List<uint> { first, second }, m_currentRelationship = definition });
            return button;
        }

        /// <summary>
        /// Guid 0 gives no ActorInstance, which stands for an empty roster slot. dataId may be
        /// null, so such a card has no text key.
        /// </summary>
        private static HeroSelectActorUIBhv Hero(KingdomAndHeroSelectJobsScene scene, HeroSelectBhv heroSelect, uint guid, string dataId, bool rosterSlot)
        {
            HeroSelectActorUIBhv hero = scene.Make<HeroSelectActorUIBhv>("hero " + guid, heroSelect);
            hero.ActorGuid = guid;
            hero.IsRosterSlot = rosterSlot;
            hero.ActorInstance = guid == 0 ? null : new ActorInstance { ActorGuid = guid, ActorDataId = dataId };
            return hero;
        }

        /// <summary>
        /// PathId is what SetSelectedActorPath is expected to match against the spawned actor's
        /// ActorDataPath.Id.
        /// </summary>
        private static ActorPathSelectBhv PathEntry(KingdomAndHeroSelectJobsScene scene, HeroSelectBhv heroSelect, string pathId)
        {
            ActorPathSelectBhv path = scene.Make<ActorPathSelectBhv>("path " + pathId, heroSelect);
            path.PathId = pathId;
            path.gameObject.AddComponent<Button>();
            return path;
        }

        /// <summary>
        /// Unlike InnJobsScene.AddItem, this sets no ItemIndex and adds nothing to a
        /// PlayerInventory, and the quantity is taken as given, so 0 is allowed.
        /// </summary>
        private static PlayerInventoryItemBhv Item(KingdomAndHeroSelectJobsScene scene, InventoryUiBhv inventory, string id, int qty)
        {
            PlayerInventoryItemBhv item = scene.Make<PlayerInventoryItemBhv>("item " + id, inventory.ItemContainerBhv);
            item.Item = new ItemInstance(new ItemDefinition { m_id = id }, qty, 0, false);
            item.Selectable = item.gameObject.AddComponent<Button>();
            item.ItemContainer = inventory.ItemContainerBhv;
            inventory.ItemContainerBhv.m_elements.Add(item);
            return item;
        }

        /// <summary>
        /// Child names "EditNameButton" and "DeleteButton" carry the actions. Rename calls the
        /// row's handler and delete calls the widget's, and both are read with the row's name.
        /// </summary>
        private static LoadoutSelectBhv LoadoutRow(KingdomAndHeroSelectJobsScene scene, SkillLoadoutWidgetBhv widget, string name)
        {
            LoadoutSelectBhv row = scene.Make<LoadoutSelectBhv>("loadout " + name, widget);
            row.SkillLoadout = new object();
            row.gameObject.AddComponent<Button>();
            scene.Make<TMP_InputField>("name", row).text = name;
            scene.Button("EditNameButton", row).onClick.AddPersistentCall(row, "OnEditNameButtonPressed");
            scene.Button("DeleteButton", row).onClick.AddPersistentCall(widget, "OnDeleteLoadoutButton");
            return row;
        }

        /// <summary>
        /// The open flag becomes the button's interactable state, which the boss test uses to tell
        /// a locked option from an open one. The label text is the option's name.
        /// </summary>
        private static SelectBossOptionBhv BossOption(KingdomAndHeroSelectJobsScene scene, BossSelectWidgetBhv widget, string name, bool open)
        {
            SelectBossOptionBhv option = scene.Make<SelectBossOptionBhv>("boss " + name, widget);
            option.gameObject.AddComponent<Button>().interactable = open;
            option.m_bossDefinition = new BossDefinition();
            scene.Label(name, option);
            return option;
        }
    }
}
