/*
 * Drives the accessibility plugin's kingdom hooks through a scene of real game components, then
 * checks what the screen reader spoke and which object holds focus. Each test creates a
 * KingdomAndHeroSelectJobsScene in a using block, so the scene is disposed when the test ends.
 * Tests on the map go through the nested MapScene, which links presentation, camera, map root,
 * kingdom UI and KingdomBhv.Instance before any cells are added. Game events are raised with their
 * static Trigger methods or by calling the hook methods directly, and keys are simulated with
 * Keyboard.Press. ScreenReader.Spoken is cleared between phases so that each assertion sees only
 * that phase's utterances.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Game;
using Assets.Code.Inn;
using Assets.Code.Item;
using Assets.Code.Inputs;
using Assets.Code.Kingdom;
using Assets.Code.Kingdom.Events;
using Assets.Code.Kingdom.Presentation;
using Assets.Code.Kingdom.UI;
using Assets.Code.Library;
using Assets.Code.Loot;
using Assets.Code.Resource;
using Assets.Code.UI.Events;
using Assets.Code.UI.Items;
using Assets.Code.UI.Kingdom;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Tooltips;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Dd2Accessibility.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Dd2Accessibility.Tests
{
    /// <summary>
    /// The kingdom main menu and creation steps, save selection, the kingdom map (cells,
    /// location panel, alt view), its events, the results screen and siege results.
    /// </summary>
    [Collection("Plugin")]
    public sealed partial class KingdomAndHeroSelectJobsTests
    {
        /// <summary>
        /// The constructor only checks that the shared fixture loaded the plugin, so a missing
        /// plugin fails here rather than in later speech or focus assertions.
        /// </summary>
        public KingdomAndHeroSelectJobsTests(PluginFixture fixture)
        {
            Assert.NotNull(fixture.Plugin);
        }

        /// <summary>
        /// Focus must go to the first interactable button, and it must not move when the selection
        /// is already inside the menu.
        /// </summary>
        [Fact]
        public void KingdomMainMenuFocusesTheFirstUsableButton()
        {
            using KingdomAndHeroSelectJobsScene scene = new KingdomAndHeroSelectJobsScene();
            KingdomMainMenuUIBhv menu = scene.Make<KingdomMainMenuUIBhv>("kingdom main menu");
            // Continue comes first but is disabled, so focus must skip it and land on New kingdom.
            scene.Button("continue", menu, "Continue").interactable = false;
            Button start = scene.Button("new kingdom", menu, "New kingdom");
            Button settings = scene.Button("settings", menu, "Settings");

            menu.Show();

            Assert.Same(start.gameObject, scene.Selected);
            // Focusing the button also speaks its label.
            Assert.Contains("New kingdom", ScreenReader.Spoken);

            // A selection already inside the menu is kept; returning from creation refocuses only
            // after the hide event, and only when focus left the menu.
            scene.Events.SetSelectedGameObject(settings.gameObject);
            // Settings is already selected inside the menu, so showing the menu again must leave
            // it selected rather than jump to the first button.
            menu.Show();
            Assert.Same(settings.gameObject, scene.Selected);
            // The selection is cleared so focus has left the menu; the creation screen's show
            // event alone must not refocus.
            scene.Events.SetSelectedGameObject(null);
            menu.HandleEventShowKingdomSaveCreate(new EventShowKingdomSaveCreate { m_IsShowing = true });
            Assert.Null(scene.Selected);
            // Only the hide event, with m_IsShowing false, restores focus, again to the first
            // usable button.
            menu.HandleEventShowKingdomSaveCreate(new EventShowKingdomSaveCreate { m_IsShowing = false });
            Assert.Same(start.gameObject, scene.Selected);
        }

        /// <summary>
        /// With a gamepad active, menu focus stays with the game, while items in the creation flow
        /// are still described.
        /// </summary>
        [Fact]
        public void MenuFocusIsLeftToTheGamepadAndCreationItemsAreDescribed()
        {
            using KingdomAndHeroSelectJobsScene scene = new KingdomAndHeroSelectJobsScene(InputSystemBhv.InputDevice.GAMEPAD);
            KingdomMainMenuUIBhv menu = scene.Make<KingdomMainMenuUIBhv>("kingdom main menu");
            scene.Button("new kingdom", menu, "New kingdom");
            menu.Show();
            // Show selected nothing because the scene was built with the gamepad as the active
            // device.
            Assert.Null(scene.Selected);

            // A map toggle of the creation flow is read by its map's title.
            KingdomCreationFlowBhv flow = scene.Make<KingdomCreationFlowBhv>("creation flow", menu);
            // The toggle sits under the creation flow, which sits under the menu.
            KingdomMapToggleBhv toggle = scene.Make<KingdomMapToggleBhv>("map toggle", flow);
            // A Toggle is a Unity UI Selectable, so the EventSystem can select this object.
            toggle.gameObject.AddComponent<Toggle>();
            // The spoken title comes from the map resource's TitleLocId, which scene.Text resolves
            // to the text registered for it.
            toggle.Value = new ResourceKingdomMap { TitleLocId = "map_title_coast" };
            scene.Text("map_title_coast", "The Grey Coast");
            scene.Events.SetSelectedGameObject(toggle.gameObject);

            // StartsWith is used because the spoken text may carry more after the title.
            Assert.Contains(ScreenReader.Spoken, text => text.StartsWith("The Grey Coast"));
        }

        /// <summary>
        /// Covers the initial focus, the explicit up and down chain, a delete, and the cleanup when
        /// the list closes.
        /// </summary>
        [Fact]
        public void SaveSelectionFocusesTheFirstSaveAndKeepsFocusAcrossADelete()
        {
            using KingdomAndHeroSelectJobsScene scene = new KingdomAndHeroSelectJobsScene();
            KingdomMainMenuUIBhv menu = scene.Make<KingdomMainMenuUIBhv>("kingdom main menu");
            Button menuButton = scene.Button("new kingdom", menu, "New kingdom");
            // The menu's m_btNewSave is set to this button, so the hook disables and later
            // re-enables the same object that the assertions check.
            TestScene.Set(menu, "m_btNewSave", menuButton);
            KingdomSaveSelectUIBhv saves = scene.Make<KingdomSaveSelectUIBhv>("save select", menu);
            KingdomSaveItemBhv alpha = SaveItem(scene, saves, "Alpha", "save_a");
            KingdomSaveItemBhv beta = SaveItem(scene, saves, "Beta", "save_b");
            KingdomSaveItemBhv gamma = SaveItem(scene, saves, "Gamma", "save_c");
            // An item with an empty directory name must be left out of the explicit navigation
            // chain, as checked after Show.
            KingdomSaveItemBhv empty = SaveItem(scene, saves, "Unused", string.Empty);

            saves.Show();

            // While the save list is shown, the menu button behind it is not interactable.
            Assert.False(menuButton.interactable);
            Assert.Same(alpha.gameObject, scene.Selected);
            Assert.Contains(ScreenReader.Spoken, text => text.StartsWith("Alpha"));
            // Explicit links: Alpha goes down to Beta. Gamma's down link points to itself because
            // the empty item after it is skipped. Alpha's up link points to itself because it is
            // the top of the list.
            Assert.Same(beta.m_selectable, alpha.m_selectable.navigation.selectOnDown);
            Assert.Same(gamma.m_selectable, gamma.m_selectable.navigation.selectOnDown);
            Assert.Same(alpha.m_selectable, alpha.m_selectable.navigation.selectOnUp);
            Assert.NotEqual(Navigation.Mode.Explicit, empty.m_selectable.navigation.mode);

            // The down arrow follows the navigation set up above and reads Beta.
            Keyboard.Press("downArrow");
            Assert.Same(beta.gameObject, scene.Selected);
            Assert.Contains(ScreenReader.Spoken, text => text.StartsWith("Beta"));

            // Deleting Beta: the list is refreshed without it, and once the confirmation closes
            // focus goes to the save now at Beta's place.
            beta.OnDeleteSavePressed();
            UnityEngine.Object.Destroy(beta.gameObject);
            saves.RefreshSaves();
            // Clearing here leaves only what the dialog's closing produces.
            ScreenReader.Clear();
            // A screen holding a ConfirmationDialogBhv is the dialog whose OnFinishedClosing
            // triggers the refocus.
            UiScreenBhv dialog = scene.Make<UiScreenBhv>("delete dialog");
            scene.Make<ConfirmationDialogBhv>("dialog", dialog);
            dialog.OnFinishedClosing();
            // After Beta is removed, Gamma is second in the list, the index Beta held.
            Assert.Same(gamma.gameObject, scene.Selected);
            Assert.Contains(ScreenReader.Spoken, text => text.StartsWith("Gamma"));

            // Hiding the list and raising its hide event re-enables the menu button and removes
            // the explicit navigation from the save items.
            saves.Hide();
            menu.HandleEventShowKingdomSaveSelect(new EventShowKingdomSaveSelect { m_IsShowing = false });
            Assert.True(menuButton.interactable);
            Assert.NotEqual(Navigation.Mode.Explicit, alpha.m_selectable.navigation.mode);
        }

        /// <summary>
        /// After a rename and a refresh, focus goes back to the renamed save, not to the first one.
        /// </summary>
        [Fact]
        public void ARenameKeepsFocusOnTheRenamedSave()
        {
            using KingdomAndHeroSelectJobsScene scene = new KingdomAndHeroSelectJobsScene();
            KingdomMainMenuUIBhv menu = scene.Make<KingdomMainMenuUIBhv>("kingdom main menu");
            KingdomSaveSelectUIBhv saves = scene.Make<KingdomSaveSelectUIBhv>("save select", menu);
            SaveItem(scene, saves, "Alpha", "save_a");
            KingdomSaveItemBhv beta = SaveItem(scene, saves, "Beta", "save_b");
            saves.Show();

            // The name edit finishes, the selection is cleared, and the list is refreshed; the
            // refresh alone must put focus back on Beta.
            beta.OnEditNameComplete();
            scene.Events.SetSelectedGameObject(null);
            saves.RefreshSaves();

            Assert.Same(beta.gameObject, scene.Selected);
            // The list is closed the same way as in the delete test.
            saves.Hide();
            menu.HandleEventShowKingdomSaveSelect(new EventShowKingdomSaveSelect { m_IsShowing = false });
        }

        /// <summary>
        /// Panels, cell screens and a gamepad must each turn off the plugin's cell navigation;
        /// closing a panel or screen restores it.
        /// </summary>
        [Fact]
        public void CellNavigationStepsAsideForPanelsScreensAndTheGamepad()
        {
            using KingdomAndHeroSelectJobsScene scene = new KingdomAndHeroSelectJobsScene();
            // MapScene builds the presentation, camera, root, UI and kingdom before any cells are
            // added.
            MapScene map = new MapScene(scene);
            KingdomMapCellBhv first = map.Inn(new Vector2Int(0, 0), "Ashford");
            KingdomMapCellBhv second = map.Inn(new Vector2Int(1, 0), "Brightwater");
            Button firstButton = first.GetComponent<Button>();
            // User control is on before opening, so the test can see whether a panel takes it
            // away.
            map.Camera.AllowUserControl = true;
            map.Open();
            // The second cell is selected, so resuming on it can be told apart from a reset to the
            // first cell.
            scene.Events.SetSelectedGameObject(second.gameObject);

            // A panel opening hands the map back to the mouse; closing it resumes on the same cell.
            map.Presentation.HandleUiWidgetToggled(new EventOnUiScreenWidgetToggle { m_opening = true });
            Assert.Equal(Navigation.Mode.None, firstButton.navigation.mode);
            Assert.True(map.Camera.AllowUserControl);
            // The selection is cleared first, so the closing event must restore the remembered
            // cell, not the current selection.
            scene.Events.SetSelectedGameObject(null);
            map.Presentation.HandleUiWidgetToggled(new EventOnUiScreenWidgetToggle { m_opening = false });
            Assert.Equal(Navigation.Mode.Explicit, firstButton.navigation.mode);
            Assert.Same(second.gameObject, scene.Selected);

            // An activated cell's screen does the same; a gamepad keeps the game's navigation.
            map.Ui.HandleEventKingdomActivateMapCell();
            Assert.Equal(Navigation.Mode.None, firstButton.navigation.mode);
            map.Ui.HandleOnScreenClosed();
            Assert.Equal(Navigation.Mode.Explicit, firstButton.navigation.mode);
            // The active device is changed on the input system, and then the change event is sent
            // to the presentation.
            InputSystemBhv.Instance.ActiveInputDevice = InputSystemBhv.InputDevice.GAMEPAD;
            map.Presentation.HandleEventActiveInputDeviceChanged(new EventActiveInputDeviceChanged { m_inputDevice = InputSystemBhv.InputDevice.GAMEPAD });
            // Once the gamepad is active, the camera keeps user control.
            Assert.True(map.Camera.AllowUserControl);
            map.Close();
        }

        /// <summary>
        /// The alt view reads the water escalation and siege context, reads timeline and sidebar
        /// tooltips, and takes the arrow keys; Down leaves it.
        /// </summary>
        [Fact]
        public void AltViewReadsItsContextAndTheArrowKeysDriveItsCursor()
        {
            using KingdomAndHeroSelectJobsScene scene = new KingdomAndHeroSelectJobsScene();
            MapScene map = new MapScene(scene);
            KingdomMapCellBhv cell = map.Inn(new Vector2Int(0, 0), "Ashford");
            scene.Text("kingdom.cell.status.separator", ", ");
            scene.Text("kingdom.siege.starts", "siege begins");
            scene.Text("kingdom.siege.delay", "in {0} days");
            // The water escalation group and its label are read first in the alt view's context
            // utterance.
            GameObject water = scene.Make("water escalation", map.Ui);
            scene.Label("The tide rises", water.transform);
            TestScene.Set(map.Ui, "m_MapWaterGangEscalationGroupObj", water);
            // The sidebar's siege tooltip text is read after the water label.
            KingdomMapEventsSidebarBhv sidebar = scene.Make<KingdomMapEventsSidebarBhv>("sidebar", map.Ui);
            TestScene.Set(map.Ui, "m_KingdomMapEventsSidebar", sidebar);
            TestScene.Set(sidebar, "m_SiegeEventTextTooltip", Tooltip(scene, sidebar, "Two sieges ahead"));
            // The siege at (0,0) with Delay 2 is read as the name of the cell there, then
            // kingdom.siege.starts, then the delay format with {0} = 2: "Ashford,siege begins,in 2
            // days".
            KingdomSiegeEventObjectBhv siegeEvent = scene.Make<KingdomSiegeEventObjectBhv>("siege event", sidebar);
            siegeEvent.KingdomSiegeInstance = new KingdomSiegeInstance { m_Coordinates = new Vector2Int(0, 0), Delay = 2 };
            TestScene.Set(sidebar, "m_SidebarEventGameObjects", new List<GameObject> { siegeEvent.gameObject });
            KingdomMapTimelineBhv timeline = scene.Make<KingdomMapTimelineBhv>("timeline", map.Ui);
            TestScene.Set(map.Ui, "m_KingdomMapTimeline", timeline);
            // There are two day markers, each a text tooltip, in timeline order.
            TestScene.Set(timeline, "m_DayMarkerGameObjects", new List<GameObject>
            {
                Tooltip(scene, timeline, "Day 3: quiet").gameObject,
                Tooltip(scene, timeline, "Day 4: storm").gameObject
            });
            map.Open();
            ScreenReader.Clear();

            // The more-info input and then SetAltViewUI enter the alt view.
            map.Ui.HandleInputMoreInfo(new InputActionDelegateValues(true, false, false, 1f, "more info"));
            map.Ui.SetAltViewUI();

            Assert.True(map.Ui.InAltView);
            // The context comes as a single utterance: the water label, then the sidebar tooltip.
            Assert.Equal(new[] { "The tide rises,Two sieges ahead" }, ScreenReader.Spoken);
            // Inside the alt view the cells have no navigation, so the arrow keys are free for the
            // cursor.
            Assert.Equal(Navigation.Mode.None, cell.GetComponent<Button>().navigation.mode);

            // Timeline and sidebar tooltips are read when shown, each new text once.
            ScreenReader.Clear();
            // The second identical call adds nothing; the expected list holds "Day 3" only once.
            timeline.ShowActiveDayTooltip();
            timeline.ShowActiveDayTooltip();
            // The selected timeline index is set directly before the tooltip for the next day is
            // shown; "Day 4" is expected.
            TestScene.Set(timeline, "m_CurrentlySelectedTimelineObjIndex", 1);
            timeline.ShowNextDayTooltip();
            // Both sidebar calls concern the only siege, and the expected list holds its text
            // once.
            sidebar.ShowActiveSiegeTooltip();
            sidebar.ShowNextSiegeTooltip();
            Assert.Equal(new[] { "Day 3: quiet", "Day 4: storm", "Ashford,siege begins,in 2 days" }, ScreenReader.Spoken);

            // Up cycles the events (the current one is read again), Down resets the cursor,
            // leaving the alt view.
            ScreenReader.Clear();
            // With one siege, cycling lands on the same event, and its text is spoken again.
            Keyboard.Press("upArrow");
            sidebar.ShowActiveSiegeTooltip();
            Assert.Equal(new[] { "Ashford,siege begins,in 2 days" }, ScreenReader.Spoken);
            // Left and right move the cursor but do not leave the alt view.
            Keyboard.Press("leftArrow");
            Keyboard.Press("rightArrow");
            Assert.True(map.Ui.InAltView);
            Keyboard.Press("downArrow");
            Assert.False(map.Ui.InAltView);

            ScreenReader.Clear();
            // The exit text is registered only now; SetAltViewUI outside the alt view speaks it
            // and returns focus to the cell.
            scene.Text("kingdom.map.altViewExited", "World view");
            map.Ui.SetAltViewUI();
            Assert.Contains("World view", ScreenReader.Spoken);
            Assert.Same(cell.gameObject, scene.Selected);
            map.Close();
        }

        /// <summary>
        /// The escalation tooltip is read only in the alt view, and while open it hides the
        /// timeline tooltip.
        /// </summary>
        [Fact]
        public void GangEscalationIsReadAndHidesTheOtherTooltipsOutsideTheAltViewNothingIsRead()
        {
            using KingdomAndHeroSelectJobsScene scene = new KingdomAndHeroSelectJobsScene();
            MapScene map = new MapScene(scene);
            map.Inn(new Vector2Int(0, 0), "Ashford");
            scene.Text("kingdom.cell.status.separator", ", ");
            KingdomMapTimelineBhv timeline = scene.Make<KingdomMapTimelineBhv>("timeline", map.Ui);
            TestScene.Set(map.Ui, "m_KingdomMapTimeline", timeline);
            KingdomMapGangEscalationBhv escalation = scene.Make<KingdomMapGangEscalationBhv>("escalation", map.Ui);
            // The title and the description labels are joined into one utterance when the tooltip
            // opens.
            TestScene.Set(escalation, "m_GangEscalationTitleText", scene.Label("Brigands grow bold", escalation));
            TestScene.Set(escalation, "m_GangEscalationDescriptionText", scene.Label("Raids every second day", escalation));
            map.Open();

            // Outside the alt view the tooltip and the arrow keys are left to the game.
            ScreenReader.Clear();
            // Toggling open and closed, with a down arrow in between, speaks nothing before the
            // alt view is entered.
            escalation.ToggleTooltip();
            Keyboard.Press("downArrow");
            escalation.ToggleTooltip();
            Assert.Empty(ScreenReader.Spoken);

            // Here only the more-info input is sent, without SetAltViewUI, and the tooltip is then
            // read.
            map.Ui.HandleInputMoreInfo(new InputActionDelegateValues(true, false, false, 1f, "more info"));
            ScreenReader.Clear();
            escalation.ToggleTooltip();
            Assert.Equal(new[] { "Brigands grow bold,Raids every second day" }, ScreenReader.Spoken);
            // Opening the escalation tooltip hides the timeline's tooltip.
            Assert.False(timeline.IsTooltipVisible);
            escalation.ToggleTooltip();
            // Closing it makes the timeline tooltip visible again without another utterance.
            Assert.True(timeline.IsTooltipVisible);
            Assert.Single(ScreenReader.Spoken);
            map.Close();
        }

        /// <summary>
        /// Each kingdom event becomes one utterance, built from the registered format strings, the
        /// cell names and the item library.
        /// </summary>
        [Fact]
        public void KingdomEventsAreAnnouncedWithTheirDayPlaceAndItems()
        {
            using KingdomAndHeroSelectJobsScene scene = new KingdomAndHeroSelectJobsScene();
            MapScene map = new MapScene(scene);
            map.Inn(new Vector2Int(0, 0), "Ashford");
            map.Inn(new Vector2Int(1, 0), "Brightwater");
            // Actor 7 is named Anna, for the transfer event.
            scene.Actor(7, "Anna");
            scene.Text("kingdom_accessibility_day_format", "Day {0}");
            scene.Text("kingdom_accessibility_coach_forecast_destination_format", "Coach heads to {0}");
            scene.Text("kingdom_accessibility_coach_arrival_destination_format", "Coach arrived at {0}");
            scene.Text("kingdom_accessibility_route_fast_travel_announced", "Fast travel");
            scene.Text("kingdom_map_cell_description_separator", ", ");
            scene.Text("kingdom_accessibility_treasure_opened_format", "Treasure: {0}");
            scene.Text("kingdom_accessibility_route_title", "Route");
            scene.Text("map_title_coast", "The Grey Coast");
            // The kingdom id "coast" resolves through the map resource database to the title "The
            // Grey Coast".
            map.Root.KingdomID = "coast";
            ResourceDatabaseKingdomMap.Instance = new ResourceDatabaseKingdomMap();
            ResourceDatabaseKingdomMap.Instance.m_resources["coast"] = new ResourceKingdomMap { TitleLocId = "map_title_coast" };
            // Day 3 gives the opening utterance "Route,The Grey Coast,Day 3".
            map.Kingdom.KingdomManager.Day = 3;
            ItemDefinition ember = new ItemDefinition { m_id = "ember" };
            ItemDefinition herb = new ItemDefinition { m_id = "herb" };
            // Both loot ids are in the item library, so the treasure can name them.
            SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance = new Library<string, ItemDefinition>();
            SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.Add("ember", ember);
            SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.Add("herb", herb);
            LootCollectResult loot = new LootCollectResult();
            // Three embers and one herb are read as "Treasure: ember 3,herb": a quantity of 1 is
            // not spoken.
            loot.m_lootRewardsList.Add(new Reward<LootType> { m_id = "ember", m_qty = 3 });
            loot.m_lootRewardsList.Add(new Reward<LootType> { m_id = "herb", m_qty = 1 });
            map.Manager.m_currentMapCell.TreasureInstance = new KingdomTreasureInstance { LootCollectResults = { loot } };

            EventKingdomMapOpenChange.Trigger(true, map.Presentation);
            // The day changes to 4 from 3, and only the new day is read.
            EventKingdomDayChanged.Trigger(4, 3);
            EventKingdomStageCoachTravelScheduled.Trigger(new Vector2Int(1, 0), false);
            // The second schedule to the same cell has the flag set and is read with the "Fast
            // travel" prefix.
            EventKingdomStageCoachTravelScheduled.Trigger(new Vector2Int(1, 0), true);
            // The coach moves to (1,0) from (0,0), and the arrival names the inn at the new
            // coordinates, Brightwater.
            EventKingdomStageCoachCoordinatesChanged.Trigger(new Vector2Int(1, 0), new Vector2Int(0, 0));
            EventKingdomTreasureCollected.Trigger();
            // Actor 7 moves to (1,0), and the sentence uses the actor's name and the destination's
            // inn name.
            EventKingdomActorTransferApplied.Trigger(7, new Vector2Int(1, 0), new Vector2Int(0, 0));
            EventKingdomMapOpenChange.Trigger(false, map.Presentation);

            Assert.Equal(new[]
            {
                "Route,The Grey Coast,Day 3",
                "Day 4",
                "Coach heads to Brightwater",
                "Fast travel,Coach heads to Brightwater",
                "Coach arrived at Brightwater",
                "Treasure: ember 3,herb",
                "Anna moved to Brightwater.",
                "Map closed."
            }, ScreenReader.Spoken);
            // These singletons are reset by hand; the scene's Dispose clears only
            // KingdomBhv.Instance.
            ResourceDatabaseKingdomMap.Instance = null;
            SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance = null;
        }

        /// <summary>
        /// Each event that cannot be described still produces an utterance, so the user knows
        /// something happened.
        /// </summary>
        [Fact]
        public void AnEventThatCannotBeReadSaysSoInsteadOfStayingSilent()
        {
            using KingdomAndHeroSelectJobsScene scene = new KingdomAndHeroSelectJobsScene();
            MapScene map = new MapScene(scene);
            map.Inn(new Vector2Int(0, 0), "Ashford");
            // The actor's name is empty.
            scene.Actor(7, string.Empty);

            // A map with no known title; a cell that is not on the map; an actor with neither name
            // nor class.
            EventKingdomMapOpenChange.Trigger(true, map.Presentation);
            EventKingdomStageCoachCoordinatesChanged.Trigger(new Vector2Int(5, 5), new Vector2Int(0, 0));
            EventKingdomActorTransferApplied.Trigger(7, new Vector2Int(0, 0), new Vector2Int(0, 0));

            // Exactly three copies, one for each event, in order.
            Assert.Equal(Enumerable.Repeat("Kingdom information unavailable.", 3), ScreenReader.Spoken);
            map.Close();
        }

        /// <summary>
        /// The result summary is spoken after the score presentation ends; while results are shown,
        /// the help key repeats it.
        /// </summary>
        [Fact]
        public void ResultsAreSpokenOnlyAfterThePresentationAndTheHelpKeyTakesThemWhileShown()
        {
            using KingdomAndHeroSelectJobsScene scene = new KingdomAndHeroSelectJobsScene();
            // The global mode is RESULTS, but the screen is told it entered INN, so the hook only
            // gives the failure notice.
            GameModeMgr.CurrentMode = GameModeType.RESULTS;
            KingdomResultsScreenBhv results = scene.Make<KingdomResultsScreenBhv>("kingdom results");
            results.OnGameModeEnterStart(GameModeType.INN);
            // The coroutine is drained by MoveNext here instead of being run by Unity.
            System.Collections.IEnumerator ignored = results.PlayScorePresentation();
            while (ignored.MoveNext())
            {
            }

            // A screen that did not enter the results mode gets only the failure notice.
            Assert.Single(ScreenReader.Spoken);
            ScreenReader.Clear();

            // A C# iterator does not run its body until the first MoveNext, so nothing is spoken
            // when the presentation is only created.
            results.OnGameModeEnterStart(GameModeType.RESULTS);
            System.Collections.IEnumerator presentation = results.PlayScorePresentation();
            Assert.Empty(ScreenReader.Spoken);
            while (presentation.MoveNext())
            {
            }

            // The summary's fields and texts are hidden strings here, so only one utterance shows.
            Assert.Single(ScreenReader.Spoken);
            ScreenReader.Clear();
            // While the results are shown, the help key speaks a single utterance.
            Keyboard.Press("Ctrl+Shift+H");
            Assert.Single(ScreenReader.Spoken);

            // After the results mode is exited, the help key falls back to the general "Nothing is
            // focused." reply.
            results.OnGameModeExitComplete(GameModeType.RESULTS);
            ScreenReader.Clear();
            Keyboard.Press("Ctrl+Shift+H");
            Assert.Contains("Nothing is focused.", ScreenReader.Spoken);
        }

        /// <summary>
        /// One utterance holds title, subtitle, result, info, visible loot and enabled buttons, and
        /// focus goes to the first loot item.
        /// </summary>
        [Fact]
        public void SiegeResultsReadTheResultLootAndButtonsAndFocusTheFirstItem()
        {
            using KingdomAndHeroSelectJobsScene scene = new KingdomAndHeroSelectJobsScene();
            UiScreenBhv screen = scene.Make<UiScreenBhv>("siege results screen");
            // The screen is active and pushed, so the widget's results are on top for the help
            // key.
            screen.ScreenState = UiScreenState.Active;
            scene.Push(screen);
            SiegeResultsWidgetBhv widget = scene.Make<SiegeResultsWidgetBhv>("siege results", screen);
            Assets.Code.Data.DataContextBhv data = scene.Make<Assets.Code.Data.DataContextBhv>("data", widget);
            Value(data, "CitySiegeTitle", "Siege of Ashford");
            Value(data, "CitySiegeSubtitle", "Day 12");
            // The result value is a localization id, and it is spoken as the text registered for
            // it.
            Value(data, "CitySiegeResult", "siege_result_held");
            Value(data, "CitySiegeInfo", "Walls intact");
            // Info and SubInfo are equal, so the text is spoken only once.
            Value(data, "CitySiegeSubInfo", "Walls intact");
            scene.Text("siege_result_held", "The defenders held");
            LootInventoryItemContainerBhv loot = scene.Make<LootInventoryItemContainerBhv>("loot", widget);
            LootInventoryItemBhv ember = Loot(scene, loot, "ember", 3);
            Loot(scene, loot, "herb", 1);
            // The inactive loot item must not be read.
            Loot(scene, loot, "hidden", 1).gameObject.SetActive(false);
            TestScene.Set(widget, "m_uiScreen", screen);
            TestScene.Set(widget, "m_dataContext", data);
            TestScene.Set(widget, "m_lootItemContainer", loot);
            TestScene.Set(widget, "m_takeAll", scene.Button("take all", widget, "Take all"));
            Button next = scene.Button("continue", widget, "Continue");
            // The disabled Continue button is left out of the utterance.
            next.interactable = false;
            TestScene.Set(widget, "m_continue", next);

            // Opening completes and the plugin builds the utterance and sets focus.
            widget.OnScreenOpenCompleted();

            // The parts come in this order; the repeated info, the hidden loot and the disabled button are left out.
            string spoken = ScreenReader.Spoken[0];
            int at = 0;
            foreach (string part in new[] { "Siege of Ashford", "Day 12", "The defenders held", "Walls intact", "ember, quantity 3", "herb, quantity 1", "Take all" })
            {
                at = spoken.IndexOf(part, at, System.StringComparison.Ordinal);
                Assert.True(at >= 0, part);
            }

            // The first and last positions of "Walls intact" are the same, so the text appears
            // once.
            Assert.Equal(spoken.IndexOf("Walls intact", System.StringComparison.Ordinal), spoken.LastIndexOf("Walls intact", System.StringComparison.Ordinal));
            Assert.DoesNotContain("hidden", spoken);
            Assert.DoesNotContain("Continue", spoken);
            Assert.Same(ember.gameObject, scene.Selected);

            // The help key repeats the heading while the results are on top; not once closed.
            ScreenReader.Clear();
            // While the results are on top, the help key speaks the heading "Siege results".
            Keyboard.Press("Ctrl+Shift+H");
            Assert.Equal("Siege results", ScreenReader.Spoken[0]);
            widget.OnScreenCloseCompleted();
            ScreenReader.Clear();
            Keyboard.Press("Ctrl+Shift+H");
            Assert.DoesNotContain("Siege results", ScreenReader.Spoken);
        }

        /// <summary>
        /// Without data or loot, the heading still comes first and focus goes to the Continue
        /// button.
        /// </summary>
        [Fact]
        public void AnEmptyResultSpeaksTheHeadingAndFocusFallsToTheButtons()
        {
            using KingdomAndHeroSelectJobsScene scene = new KingdomAndHeroSelectJobsScene();
            UiScreenBhv screen = scene.Make<UiScreenBhv>("siege results screen");
            SiegeResultsWidgetBhv widget = scene.Make<SiegeResultsWidgetBhv>("siege results", screen);
            // This Continue button has no label and stays interactable.
            Button next = scene.Button("continue", widget);
            TestScene.Set(widget, "m_uiScreen", screen);
            TestScene.Set(widget, "m_continue", next);

            // No data context is assigned. The only text registered is under the key
            // CitySiegeResult, and it is what is spoken first.
            scene.Text("CitySiegeResult", "The siege is over");

            widget.OnScreenOpenCompleted();

            Assert.Equal("The siege is over", ScreenReader.Spoken[0]);
            // With no loot items, focus goes to the button.
            Assert.Same(next.gameObject, scene.Selected);
        }

        /// <summary>
        /// Stores a string under a key in the data context, where the siege widget reads its
        /// fields.
        /// </summary>
        private static void Value(Assets.Code.Data.DataContextBhv data, string key, string text)
        {
            data.SetValue(new Assets.Code.Data.DataContextValue { Key = key, StringValue = text });
        }

        /// <summary>
        /// Builds a loot item with a Button, an item of the given id and quantity, and its
        /// container, and adds it to the container's m_elements list, where the widget finds it.
        /// </summary>
        private static LootInventoryItemBhv Loot(KingdomAndHeroSelectJobsScene scene, LootInventoryItemContainerBhv container, string id, int qty)
        {
            LootInventoryItemBhv item = scene.Make<LootInventoryItemBhv>("loot " + id, container);
            item.gameObject.AddComponent<Button>();
            item.Item = new ItemInstance(new ItemDefinition { m_id = id }, qty, 0, false);
            item.ItemContainer = container;
            container.m_elements.Add(item);
            return item;
        }

        /// <summary>
        /// Makes a text tooltip under the parent with m_TextToDisplay set; this is the text the
        /// hooks speak.
        /// </summary>
        private static TextTooltipBhv Tooltip(KingdomAndHeroSelectJobsScene scene, Component parent, string text)
        {
            TextTooltipBhv tooltip = scene.Make<TextTooltipBhv>("tooltip " + text, parent);
            TestScene.Set(tooltip, "m_TextToDisplay", text);
            return tooltip;
        }

        /// <summary>
        /// Makes a save item with a Button as its selectable and the given name and directory, then
        /// calls Init with default stats.
        /// </summary>
        private static KingdomSaveItemBhv SaveItem(KingdomAndHeroSelectJobsScene scene, KingdomSaveSelectUIBhv saves, string name, string directory)
        {
            KingdomSaveItemBhv item = scene.Make<KingdomSaveItemBhv>("save " + name, saves);
            item.m_selectable = item.gameObject.AddComponent<Button>();
            item.SaveName = name;
            item.DirectoryName = directory;
            item.Init(new KingdomSaveStats());
            return item;
        }

        /// <summary>
        /// When the map opens, the coach's cell is focused and read, the camera loses user control,
        /// and Ctrl+Shift+S repeats the cell.
        /// </summary>
        [Fact]
        public void OpeningTheMapFocusesTheCoachCellAndReadsIt()
        {
            using KingdomAndHeroSelectJobsScene scene = new KingdomAndHeroSelectJobsScene();
            MapScene map = new MapScene(scene);
            map.Inn(new Vector2Int(0, 0), "Ashford");
            KingdomMapCellBhv coach = map.Inn(new Vector2Int(1, 0), "Brightwater");
            // The inactive third cell must be neither focused nor read.
            map.Inn(new Vector2Int(2, 0), "Hidden Hollow").gameObject.SetActive(false);
            // The coach is at (1,0), so focus goes to Brightwater even though Ashford was added
            // first and is the manager's current cell.
            map.Manager.CurrentStageCoachCoordinates = new Vector2Int(1, 0);
            map.Camera.AllowUserControl = true;

            map.Open();

            Assert.Same(coach.gameObject, scene.Selected);
            // Opening the map takes user control from the camera while the cells are navigated.
            Assert.False(map.Camera.AllowUserControl);
            Assert.Contains(ScreenReader.Spoken, text => text.StartsWith("Brightwater"));
            // Only the focused cell is read, not every cell on the map.
            Assert.DoesNotContain(ScreenReader.Spoken, text => text.Contains("Ashford"));

            // Ctrl+Shift+S repeats the selected cell.
            ScreenReader.Clear();
            Keyboard.Press("Ctrl+Shift+S");
            Assert.StartsWith("Brightwater", ScreenReader.Spoken[0]);

            // A spell without map input keeps the camera's own setting for the close.
            map.Presentation.EnableMapInput(false);
            map.Presentation.EnableMapInput(true);
            map.Close();
            Assert.True(map.Camera.AllowUserControl);
        }

        /// <summary>
        /// The panel's visible labels are read once each, in order, and focus goes to the close
        /// button.
        /// </summary>
        [Fact]
        public void TheLocationPanelReadsItsLabelsOnceAndFocusesItsCloseButton()
        {
            using KingdomAndHeroSelectJobsScene scene = new KingdomAndHeroSelectJobsScene();
            UiScreenBhv screen = scene.Make<UiScreenBhv>("inn location screen");
            ScreenKingdomMapInnPanel panel = scene.Make<ScreenKingdomMapInnPanel>("inn panel", screen);
            scene.Label("Ashford", panel);
            scene.Label("Three guests rest here", panel);
            // The duplicate label is spoken once, and the inactive label after it is skipped.
            scene.Label("Three guests rest here", panel);
            scene.Label("Stale text", panel).gameObject.SetActive(false);
            Button close = scene.Button("close", panel, "Close");
            TestScene.Set(panel, "m_btn_close", close);
            // The description label text is registered, and the expected result shows it is not
            // used to join the parts.
            scene.Text("kingdom_event_description_label", "Event description");

            screen.OnFinishedOpening();

            // The parts are joined with the default separator, not the description label.
            Assert.Equal(KingdomMapCellSpeechContent.Build(new[] { "Ashford", "Three guests rest here" }, null), ScreenReader.Spoken[0]);
            Assert.Same(close.gameObject, scene.Selected);
        }

        /// <summary>
        /// A screen that is not a map panel says nothing, a label-less panel speaks a fallback, and
        /// a gamepad hears nothing.
        /// </summary>
        [Fact]
        public void TheLocationPanelFallsBackToThePromptAndLeavesOtherScreensAlone()
        {
            using KingdomAndHeroSelectJobsScene scene = new KingdomAndHeroSelectJobsScene();
            UiScreenBhv other = scene.Make<UiScreenBhv>("other screen");
            scene.Label("Not a map panel", other);
            // A plain screen finishing opening must not be read as a location panel.
            other.OnFinishedOpening();
            Assert.Empty(ScreenReader.Spoken);

            // A panel with no readable label speaks the prompt; a gamepad hears nothing.
            UiScreenBhv screen = scene.Make<UiScreenBhv>("inn location screen");
            // This panel has no labels and no close button.
            scene.Make<ScreenKingdomMapInnPanel>("inn panel", screen);
            screen.OnFinishedOpening();
            Assert.Contains("Location information unavailable.", ScreenReader.Spoken);

            ScreenReader.Clear();
            // With a gamepad active, reopening the same panel speaks nothing.
            InputSystemBhv.Instance.ActiveInputDevice = InputSystemBhv.InputDevice.GAMEPAD;
            screen.OnFinishedOpening();
            Assert.Empty(ScreenReader.Spoken);
        }

        /// <summary>
        /// A kingdom map of inn cells: the presentation with its camera and map root, and the
        /// game's kingdom with the matching map cells.
        /// </summary>
        private sealed class MapScene
        {
            /// <summary>
            /// The scene that Inn uses to create each cell's GameObject.
            /// </summary>
            private readonly KingdomAndHeroSelectJobsScene _scene;

            public MapScene(KingdomAndHeroSelectJobsScene scene)
            {
                _scene = scene;
                Presentation = scene.Make<KingdomPresentationBhv>("kingdom presentation");
                // The map counts as open from construction on; Close clears this flag before
                // raising the close event.
                Presentation.IsMapOpen = true;
                Camera = scene.Make<KingdomMapCameraBhv>("map camera", Presentation);
                Presentation.MapCamera = Camera;
                // The same map root is the camera's MapRoot, this object's Root and, below, the
                // manager's KingdomMapRoot.
                Camera.MapRoot = Root = scene.Make<KingdomMapRootBhv>("map root", Presentation);
                Ui = scene.Make<KingdomUiBhv>("kingdom ui", Presentation);
                // The kingdom is made the global instance, and the scene's Dispose clears it
                // again.
                KingdomBhv.Instance = Kingdom = scene.Make<KingdomBhv>("kingdom");
                Manager.KingdomMapRoot = Root;
            }

            public KingdomPresentationBhv Presentation { get; }

            public KingdomMapCameraBhv Camera { get; }

            public KingdomMapRootBhv Root { get; }

            public KingdomUiBhv Ui { get; }

            public KingdomBhv Kingdom { get; }

            /// <summary>
            /// Read through the kingdom on every access instead of being cached.
            /// </summary>
            public KingdomMapManager Manager => Kingdom.KingdomMapManager;

            /// <summary>
            /// Adds an inn both as a view cell under the map root and as a data cell in the kingdom
            /// map, keyed by the same coordinates. Reusing coordinates replaces both entries.
            /// </summary>
            public KingdomMapCellBhv Inn(Vector2Int coordinates, string name)
            {
                KingdomMapCellBhv cell = _scene.Make<KingdomMapCellBhv>("cell " + name, Root);
                cell.gameObject.AddComponent<Button>();
                cell.Coordinates = coordinates;
                Root.m_cells[coordinates] = cell;
                KingdomMapCellInnContainer inn = new KingdomMapCellInnContainer { Coordinates = coordinates, InnInstance = new InnInstance { Name = name } };
                Manager.KingdomMap.m_cells[coordinates] = inn;
                // Only the first inn added becomes the current map cell; later calls keep it.
                Manager.m_currentMapCell = Manager.m_currentMapCell ?? inn;
                return cell;
            }

            /// <summary>
            /// Raises the map-open event and then enables map input, the order in which the tests
            /// expect focus and camera control to be set.
            /// </summary>
            public void Open()
            {
                EventKingdomMapOpenChange.Trigger(true, Presentation);
                Presentation.EnableMapInput(true);
            }

            /// <summary>
            /// IsMapOpen is cleared before the close event is raised, so the handlers see the map
            /// as closed.
            /// </summary>
            public void Close()
            {
                Presentation.IsMapOpen = false;
                EventKingdomMapOpenChange.Trigger(false, Presentation);
            }
        }
    }
}
