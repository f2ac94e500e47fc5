/*
 * Drives the inn's accessibility jobs through an InnJobsScene. Each test builds game widgets with
 * the scene helpers, then calls their own lifecycle methods, raises game events or presses keys.
 * It then checks three things: the selected object, the explicit navigation links and the
 * ScreenReader.Spoken list. The private helpers at the end build the upgrade buttons, matrix rows,
 * route cards, skill buttons, path rows and rest slots the tests share. Most of them add a Button,
 * which gives the game component something that can take focus. Several tests clear ScreenReader
 * before a step, so the count that follows covers only that step's speech.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Affinity;
using Assets.Code.Affinity.Events;
using Assets.Code.Game;
using Assets.Code.Inn;
using Assets.Code.Inn.Events;
using Assets.Code.Inn.Presentation;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Source;
using Assets.Code.UI;
using Assets.Code.UI.Items;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Dd2Accessibility.Tests
{
    /// <summary>
    /// Every test here runs in the Plugin collection, so xUnit runs them one at a time against the
    /// static state they set, such as GameModeMgr.CurrentMode, InnBhv.Instance,
    /// InputSystemBhv.Instance and ScreenReader.
    /// </summary>
    [Collection("Plugin")]
    public sealed class InnJobsTests
    {
        [Fact]
        public void ArrowWithNothingFocusedFocusesTheInventoryAndTheRestSlotReadsHeroAndStagedItem()
        {
            using InnJobsScene scene = new InnJobsScene();
            // The Inventory helper sets the quantities asserted below, 2 for Salve and 3 for
            // Tonic; this test does not set them.
            InventoryUiBhv inventory = scene.Inventory(InnJobsScene.Item("Salve"), InnJobsScene.Item("Tonic"));
            // Dust goes in with quantity 0. The second down arrow passes over it from Tonic
            // straight to the rest slot, as the spoken list shows.
            scene.AddItem(inventory.ItemContainerBhv, InnJobsScene.Item("Dust"), 0, 2);
            RestWidgetBhv widget = scene.Make<RestWidgetBhv>("rest widget");
            RestItemSlotBhv slot = Slot(scene, widget, "slot");
            // Actor 7 from the scene's library becomes the slot's target hero, whose name opens
            // the slot's spoken line.
            slot.m_targetActor = scene.Actors.GetLibraryElement(7);
            // The staged item is the inventory's first element, Salve, which the slot reads after
            // the hero.
            widget.m_stagingItem = inventory.ItemContainerBhv.GetElement(0);
            widget.m_targets.Add(slot);
            slot.Initialize(0);

            // Nothing is selected yet, so this keypad up press does not move anywhere. It focuses
            // the first inventory item, which gives three spoken lines for three presses.
            Keyboard.Press("<Keyboard>/numpad8");
            Keyboard.Press("downArrow");
            Keyboard.Press("downArrow");

            // Each inventory item reads as name and quantity. The slot reads hero, then staged
            // item, then its targeted state.
            Assert.Equal(new[] { "Salve, quantity 2", "Tonic, quantity 3", "Duelist: Salve, targeted" }, ScreenReader.Spoken);
            Assert.Equal(slot.gameObject, scene.Selected);
        }

        [Fact]
        public void SubmittingARestSlotMovesFocusToTheNextFreeTarget()
        {
            using InnJobsScene scene = new InnJobsScene();
            InventoryUiBhv inventory = scene.Inventory(InnJobsScene.Item("Salve"));
            RestWidgetBhv widget = scene.Make<RestWidgetBhv>("rest widget");
            // A limit of two targets; first and free together reach it by the end of the test.
            widget.m_maxTargets = 2;
            RestItemSlotBhv first = Slot(scene, widget, "first");
            RestItemSlotBhv taken = Slot(scene, widget, "taken");
            // A slot with HasItem false is not a free target: focus jumps over it from first to
            // free.
            taken.HasItem = false;
            RestItemSlotBhv free = Slot(scene, widget, "free");
            first.Initialize(0);
            taken.Initialize(1);
            free.Initialize(2);
            widget.m_stagingItem = inventory.ItemContainerBhv.GetElement(0);
            // Locking the staged item and refreshing its display moves focus onto the staged item.
            // The test then puts focus on first by hand and clears the speech, so only the
            // submit's speech is counted.
            widget.LockStagedItem();
            widget.m_stagingItem.IsReadyToUpdateDisplay = true;
            widget.m_stagingItem.UpdateDisplay();
            Assert.Equal(widget.m_stagingItem.gameObject, scene.Selected);
            scene.Events.SetSelectedGameObject(first.gameObject);
            ScreenReader.Clear();

            // Submitting first targets it and moves focus to the next free slot. Only the
            // localized empty-slot text is spoken for free.
            first.OnSubmit();

            Assert.Equal(free.gameObject, scene.Selected);
            Assert.True(widget.IsTargetted(first));
            Assert.Equal(new[] { Localization.Loc.Get("inn.inventory.emptySlot") }, ScreenReader.Spoken);
            // With first and free targeted the count equals m_maxTargets. After this submit no
            // staging item remains and focus stays on free.
            free.OnSubmit();
            Assert.Null(widget.TryGetStagingItem());
            Assert.Equal(free.gameObject, scene.Selected);
            scene.Inn.OnGameModeExitComplete(GameModeType.INN);
        }

        [Fact]
        public void InnStoreGetsKeyboardLinksWhenItOpensAndGivesThemBackWhenItIsPopped()
        {
            using InnJobsScene scene = new InnJobsScene();
            InnStoreUiBhv store = scene.Push<InnStoreUiBhv>("store");
            store.ItemContainerBhv = scene.Make<StoreInventoryItemContainerBhv>("wares", store);
            // Each ware gets a Button with Vertical navigation, placed 10 units below the previous
            // one (0, then -10), so the first ware sits on top.
            List<Button> wares = new List<Button>();
            foreach (string id in new[] { "Lantern", "Bandage" })
            {
                StoreInventoryItemBhv ware = scene.Make<StoreInventoryItemBhv>(id, store.ItemContainerBhv);
                ware.Item = new ItemInstance(InnJobsScene.Item(id), 1, 0, false);
                ware.Selectable = ware.gameObject.AddComponent<Button>();
                ware.transform.position = new Vector3(0f, -10f * wares.Count, 0f);
                Navigation navigation = ware.Selectable.navigation;
                navigation.mode = Navigation.Mode.Vertical;
                ware.Selectable.navigation = navigation;
                store.ItemContainerBhv.m_elements.Add(ware);
                wares.Add((Button)ware.Selectable);
            }

            // Opening selects the first ware and sets its explicit down link to the second.
            store.OnFinishedOpening();
            Assert.Equal(wares[0].gameObject, scene.Selected);
            Assert.Equal(wares[1], wares[0].navigation.selectOnDown);

            // Popping the store puts back the Vertical mode given at build time and clears the
            // down link.
            store.OnScreenPopped();
            Assert.Equal(Navigation.Mode.Vertical, wares[0].navigation.mode);
            Assert.Null(wares[0].navigation.selectOnDown);
        }

        [Fact]
        public void RestEventsSpeakOnceInARowAndARelationshipChangeCarriesItsNumbers()
        {
            using InnJobsScene scene = new InnJobsScene();
            InventoryUiBhv inventory = scene.Inventory(InnJobsScene.Item("Salve"));
            // Leaning 4 of LeaningMax 10 gives the "4 of 10" tail checked below; the +3 comes from
            // the delta passed to each trigger.
            AffinityConnection pair = new AffinityConnection { ActorGuids = new List<uint> { 7, 8 }, Leaning = 4, LeaningMax = 10 };

            // Seven triggers leave four lines. The repeated select adds nothing, and only one
            // leaning line is among the four; it is the last one, at index 3.
            EventInventoryItemSelected.Trigger(inventory.ItemContainerBhv.GetElement(0));
            EventInventoryItemSelected.Trigger(inventory.ItemContainerBhv.GetElement(0));
            EventRestItemApplied.Trigger(7, string.Empty);
            EventRestItemBlocked.Trigger(8, "shrine", SourceType.REST_ITEM);
            EventAffinityConnectionLeaningChange.Trigger(pair, 3, null, SourceType.COMBAT);
            EventAffinityConnectionLeaningChange.Trigger(pair, 3, null, SourceType.REST_ITEM);
            EventAffinityConnectionLeaningChange.Trigger(pair, 3, null, SourceType.REST_ITEM);
            Assert.Equal(4, ScreenReader.Spoken.Count);
            Assert.EndsWith(" +3, 4 of 10", ScreenReader.Spoken[3]);

            // With a single guid left in the pair, a -2 change is still spoken.
            pair.ActorGuids = new List<uint> { 7 };
            EventAffinityConnectionLeaningChange.Trigger(pair, -2, null, SourceType.REST_ITEM);
            Assert.Equal(5, ScreenReader.Spoken.Count);
            // Once GameModeMgr is in DRIVING, a rest event adds nothing.
            GameModeMgr.CurrentMode = GameModeType.DRIVING;
            EventRestItemApplied.Trigger(8, string.Empty);
            Assert.Equal(5, ScreenReader.Spoken.Count);
        }

        [Fact]
        public void StorageOpensOnItsFirstItemLinksThePlayerItemsAndHandsFocusBackOnClose()
        {
            using InnJobsScene scene = new InnJobsScene();
            InventoryUiBhv inventory = scene.Inventory(InnJobsScene.Item("Salve"));
            ItemDefinition relic = InnJobsScene.Item("Relic");
            // The relic cannot be discarded, which is what its submit below is checked against.
            relic.m_canDiscard = false;
            PlayerInventoryItemBhv relicItem = scene.AddItem(inventory.ItemContainerBhv, relic, 1, 1);
            // A fresh inn instance supplies the storage inventory given to the screen next.
            InnBhv.Instance = new InnBhv { m_innInstance = new InnInstance() };
            InnStorageBhv storage = scene.Push<InnStorageBhv>("storage");
            storage.StorageInventory = InnBhv.Instance.m_innInstance.StorageInventory;
            storage.StorageInventory.InventoryLimit = 4;
            PlayerInventoryItemContainerBhv stored = scene.Make<PlayerInventoryItemContainerBhv>("stored", storage);
            stored.Inventory = storage.StorageInventory;
            PlayerInventoryItemBhv torch = scene.AddItem(stored, InnJobsScene.Item("Torch"), 3, 0);
            PlayerInventoryItemBhv rope = scene.AddItem(stored, InnJobsScene.Item("Rope"), 2, 1);
            // Ash has quantity 0 and is left out of the links checked after opening.
            scene.AddItem(stored, InnJobsScene.Item("Ash"), 0, 2);

            // Opening focuses the first stored item and links torch down to rope. It links rope
            // down to the player's first item, and speaks the torch line.
            storage.OnScreenOpenCompleted();

            Assert.Equal(torch.gameObject, scene.Selected);
            Assert.Equal(rope.Selectable, torch.Selectable.navigation.selectOnDown);
            Assert.Equal(inventory.ItemContainerBhv.GetElement(0).Selectable, rope.Selectable.navigation.selectOnDown);
            Assert.Equal("Torch, quantity 3", ScreenReader.Spoken.Last());
            int spoken = ScreenReader.Spoken.Count;

            // Submitting the relic speaks one line. A second submit on it, and a submit on rope,
            // add nothing more.
            relicItem.OnSubmit();
            Assert.Equal(spoken + 1, ScreenReader.Spoken.Count);
            relicItem.OnSubmit();
            rope.OnSubmit();
            Assert.Equal(spoken + 1, ScreenReader.Spoken.Count);

            // The screen leaves the stack before its close completes. Focus then returns to the
            // player's first item, whose line is spoken.
            scene.Pop(storage);
            storage.OnScreenCloseCompleted();
            Assert.Equal(inventory.ItemContainerBhv.GetElement(0).gameObject, scene.Selected);
            Assert.Equal("Salve, quantity 2", ScreenReader.Spoken.Last());
        }

        [Fact]
        public void SubScreenCycleKeysGiveTheCueAndAnOpenedTabTakesTheInventoryLinksAway()
        {
            using InnJobsScene scene = new InnJobsScene();
            InventoryUiBhv inventory = scene.Inventory(InnJobsScene.Item("Salve"), InnJobsScene.Item("Tonic"));
            Selectable salve = inventory.ItemContainerBhv.GetElement(0).Selectable;
            SubScreenCollectionBhv tabs = scene.Make<SubScreenCollectionBhv>("tabs");
            SubScreenElementBhv tab = scene.Make<SubScreenElementBhv>("tab", tabs);
            // Opening the inventory selects its first item and gives it Explicit navigation.
            inventory.OnScreenOpenCompleted();
            Assert.Equal(salve.gameObject, scene.Selected);
            Assert.Equal(Navigation.Mode.Explicit, salve.navigation.mode);
            ScreenReader.Clear();

            // Two presses of the sub-screen cycle keys give two cues, one before EnableButtons and
            // one after.
            Keyboard.Press("Ctrl+Shift+Page Up");
            tabs.EnableButtons();
            Keyboard.Press("Ctrl+Shift+Page Down");
            Assert.Equal(2, ScreenReader.Spoken.Count);

            // Opening a tab sets the inventory item's navigation to None, so arrows no longer move
            // from it. Toggling the tab closed returns false and leaves the mode at None.
            Assert.True(tabs.ToggleSubScreenElement(tab));
            Assert.Equal(Navigation.Mode.None, salve.navigation.mode);
            Assert.False(tabs.ToggleSubScreenElement(tab));
            Assert.Equal(Navigation.Mode.None, salve.navigation.mode);

            // After the collection is disabled and GameModeMgr is in DRIVING, the cycle key speaks
            // nothing.
            tabs.OnDisable();
            GameModeMgr.CurrentMode = GameModeType.DRIVING;
            Keyboard.Press("Ctrl+Shift+Page Up");
            Assert.Equal(2, ScreenReader.Spoken.Count);
        }

        [Fact]
        public void UpgradeScreenFocusesTheFirstUpgradeReadsItsCostAndTheBuyKeyGivesTheCue()
        {
            using InnJobsScene scene = new InnJobsScene();
            // Upgrade names are looked up through the game's Localization instance. The scene's
            // text table is installed there, and two ids get display names.
            Assets.Code.Locale.Localization.Instance = scene.Texts;
            scene.Text("cellar", "Wine cellar");
            scene.Text("stables", "Stables");
            InnBhv.Instance = new InnBhv { m_innInstance = new InnInstance() };
            Assets.Code.UI.Inn.SubScreenInnUpgradeBhv screen = scene.Push<Assets.Code.UI.Inn.SubScreenInnUpgradeBhv>("upgrades");
            screen.ScreenState = UiScreenState.OPENED;
            // Locked is not interactable, so opening passes it and focuses cellar.
            Button locked = Upgrade(scene, screen, "locked", 5);
            locked.interactable = false;
            Button cellar = Upgrade(scene, screen, "cellar", 50);
            Button stables = Upgrade(scene, screen, "stables", 80);
            // Listing stables' definition in m_innUpgrades makes its spoken line leave out the
            // cost.
            InnBhv.Instance.m_innInstance.m_innUpgrades.Add(stables.GetComponent<Assets.Code.UI.Inn.InnUpgradeButtonBhv>().InnUpgradeDefinition);

            // Two lines follow: cellar's from opening, ending in its 50 gold cost, and stables'
            // from the manual selection, with no gold.
            screen.OnFinishedOpening();
            scene.Events.SetSelectedGameObject(stables.gameObject);

            // While the screen is open, Automatic replaces the Vertical mode the Upgrade helper
            // set.
            Assert.Equal(Navigation.Mode.Automatic, cellar.navigation.mode);
            Assert.Equal(2, ScreenReader.Spoken.Count);
            Assert.StartsWith("Wine cellar", ScreenReader.Spoken[0]);
            Assert.EndsWith("50 gold", ScreenReader.Spoken[0]);
            Assert.StartsWith("Stables", ScreenReader.Spoken[1]);
            Assert.DoesNotContain("gold", ScreenReader.Spoken[1]);
            ScreenReader.Clear();
            Keyboard.Press("Ctrl+Shift+Home");
            Assert.Single(ScreenReader.Spoken);

            // Starting the close puts back Vertical and stops the Home key cue.
            screen.OnScreenCloseStart();
            Assert.Equal(Navigation.Mode.Vertical, cellar.navigation.mode);
            ScreenReader.Clear();
            Keyboard.Press("Ctrl+Shift+Home");
            Assert.Empty(ScreenReader.Spoken);
        }

        [Fact]
        public void SkillScreenFocusesTheLowestSkillAndGamepadXOpensAndClosesTheClassList()
        {
            using InnJobsScene scene = new InnJobsScene();
            InnUpgradeSkillsBhv screen = scene.Push<InnUpgradeSkillsBhv>("skills");
            screen.ScreenState = UiScreenState.Open;
            // An index of -1 keeps this skill out of the focus order; of the other two, index 0 is
            // focused first.
            Skill(scene, screen, "hidden", -1);
            Selectable slash = Skill(scene, screen, "slash", 1);
            Selectable stab = Skill(scene, screen, "stab", 0);
            GameObject list = scene.Make("list", screen);
            Selectable warrior = Row(scene, list.transform, "warrior");
            Selectable wanderer = Row(scene, list.transform, "wanderer");
            Selectable select = scene.Make<Button>("SelectButton", screen);
            Selectable subclass = scene.Make<Button>("path", scene.Make("ExpandedContent", screen).transform);
            // Harmony's Traverse writes the private field _focusedUpgradeSkillButton, the row that
            // opening the class list should focus.
            Traverse.Create(screen).Field("_focusedUpgradeSkillButton").SetValue(wanderer.gameObject);

            screen.OnFinishedOpening();
            Assert.Equal(stab.gameObject, scene.Selected);
            Assert.Equal(slash, stab.navigation.selectOnDown);

            // Each check after this key follows RunCoroutines, so any coroutine the key started
            // has run. The class list opens on wanderer with links to warrior, the SelectButton
            // and the path under ExpandedContent.
            Keyboard.Press("Ctrl+Shift+G");
            MonoBehaviour.RunCoroutines();
            Assert.Equal(wanderer.gameObject, scene.Selected);
            Assert.Equal(select, wanderer.navigation.selectOnDown);
            Assert.Equal(warrior, wanderer.navigation.selectOnUp);
            Assert.Equal(subclass, warrior.navigation.selectOnLeft);
            Assert.Equal(wanderer, subclass.navigation.selectOnRight);

            // The second press closes the list, returns focus to stab and leaves
            // GetClassSelectExpanded false.
            Keyboard.Press("Ctrl+Shift+G");
            MonoBehaviour.RunCoroutines();
            Assert.Equal(stab.gameObject, scene.Selected);
            Assert.False(Traverse.Create(screen).Method("GetClassSelectExpanded").GetValue<bool>());
            ScreenReader.Clear();
            Keyboard.Press("Ctrl+Shift+Home");
            Keyboard.Press("Ctrl+Shift+S");
            // Home and S each give one cue.
            Assert.Equal(2, ScreenReader.Spoken.Count);
            // Starting the close returns stab to Automatic, Unity's default Button navigation
            // mode.
            screen.OnScreenCloseStart();
            Assert.Equal(Navigation.Mode.Automatic, stab.navigation.mode);
        }

        [Fact]
        public void RouteChoiceFocusesTheFirstUsableCardAndAnnouncesTheSelectedRoute()
        {
            using InnJobsScene scene = new InnJobsScene();
            // The gamepad is the active device for this route test.
            InputSystemBhv.Instance.ActiveInputDevice = InputSystemBhv.InputDevice.GAMEPAD;
            SubScreenBiomeChoiceBhv screen = scene.Push<SubScreenBiomeChoiceBhv>("routes");
            Button closed = Card(scene, screen, "Ruins", "Fog", "Find the relic", "3 gold");
            closed.interactable = false;
            Button grove = Card(scene, screen, "Sacred Grove", "Thorns", "Slay the beast", string.Empty);
            Button valley = Card(scene, screen, "Valley", string.Empty, string.Empty, "1 relic");
            // Grove's rewardText label is empty, so its reward is read from this child item, as
            // "Lantern, quantity 2".
            UninteractableRewardItemBhv reward = scene.Make<UninteractableRewardItemBhv>("reward", grove);
            reward.Item = new ItemInstance(InnJobsScene.Item("Lantern"), 2, 0, false);

            // Opening passes the closed card and focuses grove, linking it right to valley. Its
            // description reads name, modifier, goal and reward in that order; SetSelectedBiome
            // then adds the selected-route line.
            screen.OnFinishedOpening();
            screen.SetSelectedBiome();

            Assert.Equal(grove.gameObject, scene.Selected);
            Assert.Equal(valley, grove.navigation.selectOnRight);
            Assert.Equal(new[] { "Sacred Grove. Modifier: Thorns. Goal: Slay the beast. Reward: Lantern, quantity 2. ", "Selected route: Sacred Grove" }, ScreenReader.Spoken);
            scene.Events.SetSelectedGameObject(null);
            ScreenReader.Clear();
            // With nothing selected, SetSelectedBiome speaks nothing.
            screen.SetSelectedBiome();
            Assert.Empty(ScreenReader.Spoken);
        }

        [Fact]
        public void ClosingTheRouteScreenOnTheKeyboardFocusesTheInventory()
        {
            using InnJobsScene scene = new InnJobsScene();
            InventoryUiBhv inventory = scene.Inventory(InnJobsScene.Item("Salve"));
            SubScreenBiomeChoiceBhv routes = scene.Make<SubScreenBiomeChoiceBhv>("routes");
            // While m_hasSubScreensActive is true, popping the route screen leaves nothing
            // selected.
            scene.Inn.m_hasSubScreensActive = true;
            scene.Inn.OnSubScreenPop(routes);
            Assert.Null(scene.Selected);

            scene.Inn.m_hasSubScreensActive = false;
            // Popping another kind of sub-screen also leaves nothing selected. Only the route
            // screen with no sub-screens active hands focus to the inventory.
            scene.Inn.OnSubScreenPop(scene.Make<SubScreenElementBhv>("other"));
            Assert.Null(scene.Selected);
            scene.Inn.OnSubScreenPop(routes);

            Assert.Equal(inventory.ItemContainerBhv.GetElement(0).gameObject, scene.Selected);
            Assert.Equal(new[] { "Salve, quantity 2" }, ScreenReader.Spoken);
        }

        [Fact]
        public void TravelogueReadsItsVisibleTextOnceWhenItOpens()
        {
            using InnJobsScene scene = new InnJobsScene();
            SubScreenBiomeResultsBhv results = scene.Make<SubScreenBiomeResultsBhv>("results");
            scene.Label("Travelogue", results);
            // The inactive label is not read.
            scene.Label("Hidden", results).gameObject.SetActive(false);
            Assets.Code.UI.RunLog.LogEntryBhv entry = scene.Make<Assets.Code.UI.RunLog.LogEntryBhv>("entry", results);
            entry.gameObject.AddComponent<Assets.Code.Data.DataContextBhv>();
            scene.Label("The road was long.", entry);
            scene.Label("Travelogue", entry);
            scene.Label("Gold won", results);

            // Opening twice still gives one line. It starts with the title and holds the entry
            // text and "Gold won" joined with no separator; the entry's own Travelogue label does
            // not appear between them.
            results.OnScreenPushed(new UiScreenPushParams());
            results.OnFinishedOpening();
            results.OnFinishedOpening();

            Assert.Single(ScreenReader.Spoken);
            Assert.StartsWith("Travelogue", ScreenReader.Spoken[0]);
            Assert.Contains("The road was long.Gold won", ScreenReader.Spoken[0]);
        }

        [Fact]
        public void HireAndReplacementScreensSpeakTheirProblemOnceAndTheHireDialogHandsFocusBack()
        {
            using InnJobsScene scene = new InnJobsScene();
            InventoryUiBhv inventory = scene.Inventory(InnJobsScene.Item("Salve"), InnJobsScene.Item("Tonic"));
            Selectable salve = inventory.ItemContainerBhv.GetElement(0).Selectable;
            HunterPosterBhv poster = scene.Make<HunterPosterBhv>("poster");
            // Entering the mode and making the poster interactable speaks one line. It selects
            // nothing and leaves the inventory item's Explicit navigation in place.
            poster.OnGameModeEnterStart();
            poster.SetInteractable();
            Assert.Single(ScreenReader.Spoken);
            Assert.Null(scene.Selected);
            Assert.Equal(Navigation.Mode.Explicit, salve.navigation.mode);

            HunterHireScreenWidgetBhv hire = scene.Push<HunterHireScreenWidgetBhv>("hire");
            hire.OnScreenOpenStart();
            // Opening the hire screen and choosing a hero adds one line and sets the inventory
            // item's navigation to None.
            hire.SelectHero(1);
            Assert.Equal(2, ScreenReader.Spoken.Count);
            Assert.Equal(Navigation.Mode.None, salve.navigation.mode);
            // After the pop and close start, focus and speech go back to the inventory's first
            // item.
            scene.Pop(hire);
            hire.OnScreenCloseStart();
            Assert.Equal(salve.gameObject, scene.Selected);
            Assert.Equal("Salve, quantity 2", ScreenReader.Spoken.Last());

            ScreenReader.Clear();
            InnReplacementScreenWidgetBhv replacement = scene.Push<InnReplacementScreenWidgetBhv>("replacement");
            InnReplacementActorBhv hero = scene.Make<InnReplacementActorBhv>("hero", replacement);
            // One line for the opening; the add and the roster event after it add nothing.
            replacement.OnScreenOpenCompleted();
            hero.AddHeroToParty();
            Assets.Code.Actor.Events.EventRosterReplacementActorAddedToParty.Trigger(8, 7);
            Assert.Single(ScreenReader.Spoken);
            replacement.OnScreenCloseStart();
            // Opening again speaks its line again.
            replacement.OnScreenOpenCompleted();
            Assert.Equal(2, ScreenReader.Spoken.Count);
            replacement.OnScreenCloseStart();
        }

        [Fact]
        public void RelationshipMatrixSpeaksItsTitleAndFocusesTheActiveHero()
        {
            using InnJobsScene scene = new InnJobsScene();
            // A KINGDOM game type and a controller are set for the matrix.
            GameTypeMgr.Instance.CurrentGameType = GameType.KINGDOM;
            InputSystemBhv.Instance.ActiveInputDevice = InputSystemBhv.InputDevice.CONTROLLER;
            SubScreenRelationshipMatrixBhv matrix = scene.Push<SubScreenRelationshipMatrixBhv>("matrix");
            matrix.m_screenName = "Relationships";
            matrix.ActiveActorGuid = 8;
            Button ann = MatrixRow(scene, matrix, 7);
            Button ben = MatrixRow(scene, matrix, 8);

            // Pushing with ActiveActorGuid 8 speaks the title and focuses that hero's portrait,
            // whose line follows. Switching to 7 while a portrait is selected leaves focus on 8's
            // row.
            matrix.OnScreenPushed();
            matrix.ActiveActorGuid = 7;
            matrix.SwitchToHero();

            Assert.Equal(ben.gameObject, scene.Selected);
            Assert.Equal("Relationships", ScreenReader.Spoken[0]);
            Assert.StartsWith("Ben", ScreenReader.Spoken[1]);
            Assert.EndsWith("Warden", ScreenReader.Spoken[1]);
            scene.Events.SetSelectedGameObject(null);
            // With nothing selected, SwitchToHero focuses the active hero's portrait, now 7's.
            matrix.SwitchToHero();
            Assert.Equal(ann.gameObject, scene.Selected);

            ScreenReader.Clear();
            scene.Events.SetSelectedGameObject(null);
            matrix.m_screenName = " ";
            InputSystemBhv.Instance.ActiveInputDevice = InputSystemBhv.InputDevice.KEYBOARD;
            // With a blank title and the keyboard as device, pushing speaks nothing and selects
            // nothing.
            matrix.OnScreenPushed();
            Assert.Empty(ScreenReader.Spoken);
            Assert.Null(scene.Selected);
        }

        [Fact]
        public void EndRunFocusesTheScoreOnTheKeyboardAndGamepadXFindsNoHiddenHandler()
        {
            using InnJobsScene scene = new InnJobsScene();
            SubScreenInnEndRunBhv endRun = scene.Make<SubScreenInnEndRunBhv>("end run");
            ResultsScoreUIWidgetBhv score = scene.Make<ResultsScoreUIWidgetBhv>("score", endRun);
            List<GameObject> labels = new List<GameObject> { scene.Make("Kills", score), scene.Make("Gold", score) };
            // Traverse fills the private scoreLabels list with two labels; the first is what
            // opening focuses.
            Traverse.Create(score).Field("scoreLabels").SetValue(labels);

            endRun.OnScreenPushed(new UiScreenPushParams());
            endRun.OnFinishedOpening();
            Assert.Equal(labels[0], scene.Selected);

            // Ctrl+Shift+G leaves focus on the first score label and speaks nothing.
            Keyboard.Press("Ctrl+Shift+G");
            Assert.Equal(labels[0], scene.Selected);
            Assert.Empty(ScreenReader.Spoken);

            scene.Events.SetSelectedGameObject(null);
            InputSystemBhv.Instance.ActiveInputDevice = InputSystemBhv.InputDevice.GAMEPAD;
            // With the gamepad active, opening again selects nothing.
            endRun.OnFinishedOpening();
            Assert.Null(scene.Selected);
        }

        /// <summary>
        /// Builds an upgrade button whose definition costs gold of the item id "gold". Its
        /// navigation is Vertical, the mode the upgrade screen is checked to put back on close.
        /// </summary>
        private static Button Upgrade(InnJobsScene scene, Component screen, string id, int gold)
        {
            Assets.Code.UI.Inn.InnUpgradeButtonBhv upgrade = scene.Make<Assets.Code.UI.Inn.InnUpgradeButtonBhv>(id, screen);
            upgrade.InnUpgradeDefinition = new InnUpgradeDefinition { m_Id = id, CostDefinition = new Assets.Code.Cost.CostDefinition { m_itemQty = gold, ItemId = "gold" } };
            Button button = upgrade.gameObject.AddComponent<Button>();
            Navigation navigation = button.navigation;
            navigation.mode = Navigation.Mode.Vertical;
            button.navigation = navigation;
            return button;
        }

        /// <summary>
        /// The returned portrait Button is a child of a row carrying the hero's guid; the portrait
        /// is what takes focus.
        /// </summary>
        private static Button MatrixRow(InnJobsScene scene, Component matrix, uint guid)
        {
            RelationshipMatrixActorBhv row = scene.Make<RelationshipMatrixActorBhv>("hero " + guid, matrix);
            row.ActorGuid = guid;
            return scene.Make<Button>("portrait", row);
        }

        /// <summary>
        /// Builds a route card with four labels named biome_name, biome_buff, biome_purpose and
        /// rewardText, which supply the parts of the spoken description. The route name also names
        /// the card object.
        /// </summary>
        private static Button Card(InnJobsScene scene, Component screen, string route, string mutator, string goal, string reward)
        {
            BiomeChoiceBhv card = scene.Make<BiomeChoiceBhv>(route, screen);
            scene.Label(route, card).name = "biome_name";
            scene.Label(mutator, card).name = "biome_buff";
            scene.Label(goal, card).name = "biome_purpose";
            scene.Label(reward, card).name = "rewardText";
            return card.gameObject.AddComponent<Button>();
        }

        /// <summary>
        /// The index sets the focus order among the skill buttons; a negative index keeps the
        /// button out of that order.
        /// </summary>
        private static Selectable Skill(InnJobsScene scene, Component screen, string id, int index)
        {
            UpgradeSkillButton skill = scene.Make<UpgradeSkillButton>(id, screen);
            skill.SkillId = id;
            skill.SkillButtonIndex = index;
            return skill.gameObject.AddComponent<Button>();
        }

        /// <summary>
        /// Builds a class-list row with the given path id and returns its Button.
        /// </summary>
        private static Selectable Row(InnJobsScene scene, Component list, string pathId)
        {
            ActorPathSelectBhv row = scene.Make<ActorPathSelectBhv>(pathId, list);
            row.PathId = pathId;
            return row.gameObject.AddComponent<Button>();
        }

        /// <summary>
        /// Builds a rest slot that is active, applying and holding an item, so it counts as a free
        /// target. Its private m_restPhaseBhv is pointed back at the widget through Traverse.
        /// </summary>
        private static RestItemSlotBhv Slot(InnJobsScene scene, RestWidgetBhv widget, string name)
        {
            RestItemSlotBhv slot = scene.Make<RestItemSlotBhv>(name, widget);
            slot.gameObject.AddComponent<Button>();
            slot.IsActive = true;
            slot.ApplyingItem = true;
            slot.HasItem = true;
            Traverse.Create(slot).Field("m_restPhaseBhv").SetValue(widget);
            return slot;
        }
    }
}
