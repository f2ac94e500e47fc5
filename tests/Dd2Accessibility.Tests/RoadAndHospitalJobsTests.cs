/*
 * Drives the plug-in's road and hospital behaviour through hand-built Unity objects, checking the
 * lines ScreenReader.Spoken collects and which object ends up selected. Each test opens a
 * TestScene with a game mode and input device and builds game widgets with Make. It writes their
 * private fields by name with TestScene.Set and points static singletons at its own data, with
 * OnDispose callbacks that reset them when the scene is disposed. It then calls the game's own
 * methods in sequence and asserts the spoken lines in full, by count or by content. Private
 * helpers at the end build the battle-continue dialog, its reward rows, stage coach slots and
 * inventory rows.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Boss;
using Assets.Code.Combat;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Library;
using Assets.Code.Map;
using Assets.Code.Map.Events;
using Assets.Code.Map.Generation;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Minimap;
using Assets.Code.Profile;
using Assets.Code.Quirk;
using Assets.Code.Roster;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.UI;
using Assets.Code.UI.Banter;
using Assets.Code.UI.Items;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Tooltips;
using Assets.Code.UI.Widgets;
using Assets.Code.Unlock;
using Assets.Code.Utils;
using Dd2Accessibility.UI;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Dd2Accessibility.Tests
{
    /// <summary>
    /// Intersection route choices, minimap, region overview, stage coach cues and
    /// configuration, node entry and battle-continue dialogs, hospital, hero ribbon, driving
    /// inventory and torch completion.
    /// </summary>
    [Collection("Plugin")]
    public sealed class RoadAndHospitalJobsTests
    {
        [Fact]
        public void TorchCompletionReadsUnviewedFlamesFocusesTheFirstRewardAndReadsItOnce()
        {
            using TestScene scene = new TestScene(GameModeType.INN, InputSystemBhv.InputDevice.KEYBOARD);
            // Only the title key and the two boss names get text; boss_c has none.
            scene.Text("infernal_torch_boss_completion_title", "Valley cleared");
            scene.Text("boss_a.name", "Red Knight");
            scene.Text("boss_b.name", "Hollow Queen");
            // boss_a and boss_b are valley bosses and boss_c has no biome; only boss_a and boss_b
            // appear in the description line, boss_a first.
            Library<string, BossDefinition> bosses = new Library<string, BossDefinition>();
            bosses.Add("boss_a", new BossDefinition { m_Id = "boss_a", m_SelectBiomeType = BiomeType.VALLEY });
            bosses.Add("boss_c", new BossDefinition { m_Id = "boss_c" });
            bosses.Add("boss_b", new BossDefinition { m_Id = "boss_b", m_SelectBiomeType = BiomeType.VALLEY });
            // All three items share unlock id u1, which the unlock track below lists; the third is
            // flagged hidden in the collection.
            ItemDefinition red = new ItemDefinition { m_id = "Red flame", m_UnlockId = "u1", m_description = "Burns red" };
            ItemDefinition blue = new ItemDefinition { m_id = "Blue flame", m_UnlockId = "u1" };
            Library<string, ItemDefinition> items = new Library<string, ItemDefinition>();
            items.Add(red.m_id, red);
            items.Add(blue.m_id, blue);
            items.Add("hidden", new ItemDefinition { m_id = "hidden", m_UnlockId = "u1", m_hideInCollection = true });
            Library<string, UnlockTrackDefinition> tracks = new Library<string, UnlockTrackDefinition>();
            tracks.Add("infernal_trial_unlock_track", new UnlockTrackDefinition { Unlocks = { new UnlockDefinition { m_Id = "u1" } } });
            ProfileInstance profile = new ProfileInstance();
            // Flame ids pair a boss id with an item id. Of these five, only boss_a/Red flame and
            // boss_b/Blue flame are read: boss_a's blue flame is marked viewed, and boss_c's and
            // the hidden item's are left out too.
            profile.m_bossVictoryFlameItemIds.UnionWith(new[] { "boss_a/Red flame", "boss_b/Blue flame", "boss_a/Blue flame", "boss_c/Red flame", "boss_a/hidden" });
            profile.m_viewedBossVictoryFlameItemIds.Add("boss_a/Blue flame");
            SingletonMonoBehaviour<Library<string, BossDefinition>>.Instance = bosses;
            SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance = items;
            SingletonMonoBehaviour<Library<string, UnlockTrackDefinition>>.Instance = tracks;
            ProfileBhv.Instance = scene.Make<ProfileBhv>("profile");
            ProfileBhv.Instance.m_currentProfile = profile;
            // These singletons are static and outlive the scene, so disposal clears them before
            // the next test.
            scene.OnDispose(() =>
            {
                SingletonMonoBehaviour<Library<string, BossDefinition>>.Instance = null;
                SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance = null;
                SingletonMonoBehaviour<Library<string, UnlockTrackDefinition>>.Instance = null;
                ProfileBhv.Instance = null;
            });
            TorchCompletionWidgetBhv widget = scene.Make<TorchCompletionWidgetBhv>("torch completion");
            GameObject plainFlame = scene.Make("plain flame", widget);
            UninteractableRewardItemBhv reward = scene.Make<UninteractableRewardItemBhv>("red reward", widget);
            TestScene.Set(reward, "m_item", red);
            // The flame list holds a null, an object with no reward and the reward. The title
            // counts all three entries, giving "3 flames", and the single task row gives "1
            // tasks"; focus still lands on the reward.
            TestScene.Set(widget, "m_BossFlames", new List<GameObject> { null, plainFlame, reward.gameObject });
            TestScene.Set(widget, "m_TaskRows", new List<GameObject> { scene.Make("task", widget) });

            widget.OnScreenOpenStart();
            widget.OnScreenOpenCompleted();
            // Selecting the reward twice must read it only once.
            reward.OnSelect();
            reward.OnSelect();

            // The last line is the red flame's description, then each valley boss with whether it
            // holds the red flame: boss_a earned it, boss_b did not.
            Assert.Equal(
                new[]
                {
                    "Valley cleared. 3 flames, 1 tasks",
                    "Red Knight: Red flame",
                    "Hollow Queen: Blue flame",
                    "Burns red Red Knight: complete Hollow Queen: missing"
                },
                ScreenReader.Spoken);
            Assert.Equal(reward.gameObject, scene.Selected);
        }

        [Fact]
        public void NodeEntryReadsTheFirstVisibleText()
        {
            using TestScene scene = new TestScene(GameModeType.DRIVING, InputSystemBhv.InputDevice.KEYBOARD);
            EnterNodeScreenWidgetBhv screen = scene.Make<EnterNodeScreenWidgetBhv>("enter node");
            // A whitespace-only text and an inactive one are passed over, so "Ruined chapel" is
            // the first visible text.
            scene.Make<TextMeshProUGUI>("blank", screen).text = " ";
            TextMeshProUGUI hidden = scene.Make<TextMeshProUGUI>("hidden", screen);
            hidden.text = "Old prompt";
            hidden.gameObject.SetActive(false);
            scene.Make<TextMeshProUGUI>("prompt", screen).text = "Ruined chapel";
            EnterNodeScreenWidgetBhv query = scene.Make<EnterNodeScreenWidgetBhv>("enter node query");
            // The expected line reads "Enter", without the question mark on the button.
            scene.Make<TextMeshProUGUI>("button", query).text = "Enter?";

            screen.OnScreenOpenStart();
            query.OnScreenOpenStart();

            Assert.Equal(new[] { "Node entry: Ruined chapel", "Node entry: Enter" }, ScreenReader.Spoken);
        }

        [Fact]
        public void BattleContinueDialogReadsProgressRewardsAndChoicesAndFocusesContinue()
        {
            using TestScene scene = new TestScene(GameModeType.COMBAT, InputSystemBhv.InputDevice.GAMEPAD);
            // With three battles, Show(1) is read as battle 2 of 3.
            GameTypeMgr.Instance = new GameTypeMgr { CombatScenarioData = new CombatScenarioData("b1", null, default) { TotalNumberOfBattles = 3 } };
            // Builds the message, title, reward rows and both buttons; confirm receives the
            // continue button.
            DungeonConfirmationDialogBhv dialog = DungeonDialog(scene, out GameObject confirm);

            dialog.Show(1, null);
            dialog.OnConfirm();
            // Exactly one line follows the dialog text, and it names the continue button.
            // Declining after OnScreenCloseStart adds nothing, even with the object active again.
            dialog.OnScreenCloseStart();
            dialog.gameObject.SetActive(true);
            dialog.OnDecline();

            // The inactive Spent reward is missing from the claimed list, rewards are read as name
            // and quantity, and the continue label carries a key hint.
            Assert.Equal(
                new[]
                {
                    "Crypt depths Three wolfs Battle 2 of 3. Claimed: Gold, quantity 30, Bone, quantity 2. Upcoming: Relic, quantity 1. Press on: Ctrl+Shift+G. Retreat.",
                    "Press on, button"
                },
                ScreenReader.Spoken);
            // On gamepad, focus ends on the continue button.
            Assert.Equal(confirm, scene.Selected);
        }

        [Fact]
        public void RegionOverviewSpeaksOnOpenOnlyAndSaysUnavailableWithoutItsKey()
        {
            using TestScene scene = new TestScene(GameModeType.DRIVING, InputSystemBhv.InputDevice.KEYBOARD);
            GameUIBhv gameUi = scene.Make<GameUIBhv>("game ui");
            DataContextBhv biome = scene.Make<DataContextBhv>("biome", gameUi);
            // The biome modifier description comes from this data context; the spoken overview
            // must contain it.
            biome.SetValue(new DataContextValue { Key = "biome_modifier_description", StringValue = "Fog thickens" });
            GameObject rewards = scene.Make("rewards", gameUi);
            rewards.SetActive(false);
            UninteractableRewardItemBhv rewardItem = scene.Make<UninteractableRewardItemBhv>("reward item", gameUi);
            rewardItem.gameObject.SetActive(false);
            GameObject hiddenGoal = scene.Make("goal 2", gameUi);
            hiddenGoal.SetActive(false);
            TestScene.Set(gameUi, "m_biomeName", biome);
            TestScene.Set(gameUi, "m_biomeModifierName", scene.Make<TextMeshProUGUI>("modifier", gameUi));
            TestScene.Set(gameUi, "m_biomeRewards", rewards);
            TestScene.Set(gameUi, "m_biomeRewardItem", rewardItem);
            TestScene.Set(gameUi, "m_biomePlayerGoals", new List<GameObject> { scene.Make("goal 1", gameUi), hiddenGoal });
            TestScene.Set(gameUi, "m_biomeContainer", biome);
            RosterManager roster = new RosterManager();
            roster.m_partyActors = new List<ActorInstance> { new ActorInstance { ActorName = "Ann", RunGoal = new RunGoalDefinition { m_Id = "Slay the beast", m_Score = 3 } } };
            GameTypeMgr.Instance = new GameTypeMgr { BiomeManager = new BiomeManager { CurrentBiomeModifier = new BiomeModifierDefinition() }, RosterManager = roster };
            InputAction overview = new InputAction("BiomeOverview");
            overview.AddBinding("<Keyboard>/b");
            // The overview action gets a B binding here; clearing the action table below removes
            // it again.
            InputSystemBhv.Instance.m_inputActions["BiomeOverview"] = overview;

            // Open, close, then open without the action. The first call speaks the overview, the
            // close is silent, and the last open speaks the unavailable notice.
            gameUi.ToggleBiomeGoalPanel();
            gameUi.ToggleBiomeGoalPanel();
            InputSystemBhv.Instance.m_inputActions.Clear();
            gameUi.ToggleBiomeGoalPanel();

            Assert.Equal(2, ScreenReader.Spoken.Count);
            Assert.Contains("Fog thickens", ScreenReader.Spoken[0]);
            Assert.Equal("Biome overview unavailable.", ScreenReader.Spoken[1]);
        }

        [Fact]
        public void MinimapLocksDrivingReadsEachNewNodeAndSaysWhenDrivingCannotBeLocked()
        {
            using TestScene scene = new TestScene(GameModeType.DRIVING, InputSystemBhv.InputDevice.KEYBOARD);
            scene.Text("node_dungeon", "Crypt");
            scene.Text("node_store_east", "East market");
            // Tooltip keys live on shared NodeType values. The expected "East market" comes from
            // node_store_east, the store key joined with the subtype east.
            NodeType.DUNGEON.m_minimapIconTooltipLocKey = "node_dungeon";
            NodeType.STORE.m_minimapIconTooltipLocKey = "node_store";
            // Reset on dispose because these NodeType values are shared by every test.
            scene.OnDispose(() => NodeType.DUNGEON.m_minimapIconTooltipLocKey = NodeType.STORE.m_minimapIconTooltipLocKey = null);
            scene.CommonUi.IsMinimapActive = true;
            MapMgrBhv.Instance = scene.Make<MapMgrBhv>("map");
            // Showing the minimap adds a can-drive delegate to this vehicle that answers false;
            // hiding takes it away, leaving none.
            MapMgrBhv.Instance.m_vehicleControl = new AVehicleControl();
            AVehicleControl vehicle = MapMgrBhv.Instance.m_vehicleControl;
            scene.OnDispose(() => MapMgrBhv.Instance = null);
            MinimapMgrBhv minimap = scene.Make<MinimapMgrBhv>("minimap");
            DataContextBhv label = scene.Make<DataContextBhv>("label", minimap);
            label.SetValue(new DataContextValue { Key = "location_data", StringValue = "Sunken valley" });
            TestScene.Set(minimap, "m_biomeLabel", label);
            TestScene.Set(minimap, "m_currentTooltip", new MinimapIcon { m_nodeType = NodeType.DUNGEON });

            minimap.ShowMinimap();
            bool canDriveWhileShown = vehicle.m_canDriveDelegates[0]();
            TestScene.Set(minimap, "m_currentTooltip", new MinimapIcon { m_nodeType = NodeType.STORE, m_nodeSubType = "east" });
            // Moving twice onto the same store icon reads it once.
            minimap.MoveToDirection();
            minimap.MoveToDirection();
            // An icon with a tooltip is read by the tooltip's text, "Crypt, cleared", rather than
            // by its node name "Crypt".
            MinimapIcon cleared = new MinimapIcon { m_nodeType = NodeType.DUNGEON, m_tooltip = scene.Make<LocalizedTextTooltipBhv>("tooltip") };
            cleared.m_tooltip.Text = "Crypt, cleared";
            TestScene.Set(minimap, "m_currentTooltip", cleared);
            minimap.MoveToDirection();
            minimap.HideMinimap();
            int delegatesAfterHide = vehicle.m_canDriveDelegates.Count;
            // With no map manager there is no vehicle to lock, so the second show ends with the
            // warning line.
            MapMgrBhv.Instance = null;
            minimap.ShowMinimap();

            Assert.False(canDriveWhileShown);
            Assert.Equal(0, delegatesAfterHide);
            // Five lines in all; only the second, third and fifth are checked.
            Assert.Equal(5, ScreenReader.Spoken.Count);
            Assert.Equal(new[] { "East market", "Crypt, cleared" }, ScreenReader.Spoken.Skip(1).Take(2));
            Assert.Equal("Driving could not be locked while the minimap is open.", ScreenReader.Spoken[4]);
        }

        [Fact]
        public void HospitalSpeaksItsTitleAndEachTreatmentOnceWhileOpen()
        {
            using TestScene scene = new TestScene(GameModeType.INN, InputSystemBhv.InputDevice.KEYBOARD);
            HospitalScreenBhv hospital = scene.Make<HospitalScreenBhv>("hospital");
            hospital.m_screenName = "Clinic";
            // Treatment events are spoken only while the hospital is flagged active; the last
            // heal, after the flag is cleared, is silent.
            scene.CommonUi.IsHospitalActive = true;
            scene.CommonUi.m_activeHospitalInstance = hospital;
            // The third argument, when given, is the name the lines use; actor 8 has none and is
            // named by its second.
            scene.Actor(7, "Ann", "Duelist");
            scene.Actor(8, "Ben");
            Library<string, QuirkDefinition> quirks = new Library<string, QuirkDefinition>();
            quirks.Add("Fever", new QuirkDefinition { Id = "Fever" });
            quirks.Add("Skeptic", new QuirkDefinition { Id = "Skeptic" });
            SingletonMonoBehaviour<Library<string, QuirkDefinition>>.Instance = quirks;
            scene.OnDispose(() => SingletonMonoBehaviour<Library<string, QuirkDefinition>>.Instance = null);

            hospital.OnScreenPushed();
            EventHospitalHealActor.Trigger(7, false);
            // A repeated heal for the same actor is spoken once; actor 8's heal with the flag set
            // is still spoken.
            EventHospitalHealActor.Trigger(7, false);
            EventHospitalHealActor.Trigger(8, true);
            EventHospitalDiseaseTreated.Trigger(7, "Fever");
            // A disease id missing from the quirk library is not spoken.
            EventHospitalDiseaseTreated.Trigger(7, "Unknown");
            // The flag picks the verb, true giving "locked" and false "treated"; with a different
            // flag the second event is not taken as a repeat.
            EventHospitalQuirkTreated.Trigger(7, true, "Skeptic");
            EventHospitalQuirkTreated.Trigger(7, false, "Skeptic");
            scene.CommonUi.IsHospitalActive = false;
            EventHospitalHealActor.Trigger(7, true);

            Assert.Equal(
                new[] { "Clinic", "Duelist healed.", "Ben healed.", "Duelist: Fever treated.", "Duelist: Skeptic locked.", "Duelist: Skeptic treated." },
                ScreenReader.Spoken);
        }

        [Fact]
        public void TorchTooltipKeyReadsTheRegisteredTorchUntilItsListenersGo()
        {
            using TestScene scene = new TestScene(GameModeType.DRIVING, InputSystemBhv.InputDevice.KEYBOARD);
            StageCoachTorchUiBhv torch = scene.Make<StageCoachTorchUiBhv>("torch");
            UIHoverStateBhv hover = scene.Make<UIHoverStateBhv>("hover", torch);
            DataContextBhv data = scene.Make<DataContextBhv>("data", torch);
            // The held count is an int and the required count a string; the blank next town name
            // is left out of the spoken line.
            data.SetValue(new DataContextValue { Key = "torch_count", CurrentDataType = DataContextValue.DataType.INT, IntValue = 2 });
            data.SetValue(new DataContextValue { Key = "torch_count_required", StringValue = "3" });
            data.SetValue(new DataContextValue { Key = "town_name", StringValue = "Village" });
            data.SetValue(new DataContextValue { Key = "next_town_name", StringValue = " " });
            TestScene.Set(torch, "m_dataContext", data);
            TestScene.Set(torch, "m_uiHoverState", hover);
            // Only the first flag is set here, and these values count as a press the torch key
            // answers.
            InputActionDelegateValues performed = new InputActionDelegateValues(true, false, false, 1f, "Keyboard");

            torch.AddEventListeners();
            hover.HandleInputHotKey("ShowTorch", performed);
            // A different action, and a ShowTorch call with only the third flag set, speak
            // nothing.
            hover.HandleInputHotKey("ShowMinimap", performed);
            hover.HandleInputHotKey("ShowTorch", new InputActionDelegateValues(false, false, true, 1f, "Keyboard"));
            // An empty required count makes the reading unavailable.
            data.SetValue(new DataContextValue { Key = "torch_count_required", StringValue = string.Empty });
            hover.HandleInputHotKey("ShowTorch", performed);
            // Once the listeners are removed no torch is registered, yet the hotkey still answers,
            // with the unavailable line.
            torch.RemoveEventListeners();
            hover.HandleInputHotKey("ShowTorch", performed);

            Assert.Equal(
                new[] { "3 torches needed, 2 held. Current town: Village.", "Torch count unavailable.", "Torch count unavailable." },
                ScreenReader.Spoken);
        }

        [Fact]
        public void TorchChangesAreSpokenOnlyInsideABattleStall()
        {
            using TestScene scene = new TestScene(GameModeType.COMBAT, InputSystemBhv.InputDevice.KEYBOARD);
            GameTypeMgr.Instance = new GameTypeMgr { IsGameTypeStarted = true, CurrentGameType = GameType.EXPEDITION };
            // The postfix raises torch events from inside HandleEventBattleStall; unpatching by
            // owner id on dispose removes it before the next test.
            Harmony harmony = new Harmony("tests.stall");
            scene.OnDispose(() => harmony.UnpatchAll("tests.stall"));
            harmony.Patch(
                AccessTools.Method(typeof(BattleStateMachine), nameof(BattleStateMachine.HandleEventBattleStall)),
                postfix: new HarmonyMethod(typeof(RoadAndHospitalJobsTests), nameof(StallCostsTorch)));

            EventRunValueChanged.Trigger(RunValueType.TORCH, 50f, 38f, false);
            BattleStateMachine.HandleEventBattleStall();
            EventRunValueChanged.Trigger(RunValueType.TORCH, 38f, 30f, false);

            // Only the two lines from inside the stall are expected; the identical 50 to 38 drop
            // before the stall and the change after it are silent.
            Assert.Equal(new[] { "Torch lost 12, now 38.", "Torch gained 1, now 39." }, ScreenReader.Spoken);
        }

        /// <summary>
        /// What the stall handler does here: torch changes, one rounded away, one a reset.
        /// </summary>
        private static void StallCostsTorch()
        {
            EventRunValueChanged.Trigger(RunValueType.TORCH, 50f, 38f, false);
            // 38.2 and 37.9 both round to 38, so no change is spoken.
            EventRunValueChanged.Trigger(RunValueType.TORCH, 38.2f, 37.9f, false);
            // Flagged as a reset, so not spoken.
            EventRunValueChanged.Trigger(RunValueType.TORCH, 38f, 100f, true);
            // Not a torch value, so it is ignored.
            EventRunValueChanged.Trigger(RunValueType.STAGE_COACH_ARMOR, 5f, 3f, false);
            EventRunValueChanged.Trigger(RunValueType.TORCH, 38f, 39f, false);
        }

        [Fact]
        public void StageCoachConfigFocusesAnEmptySlotThenThePurchaseButtonThenACompatibleSlot()
        {
            using TestScene scene = new TestScene(GameModeType.INN, InputSystemBhv.InputDevice.GAMEPAD);
            scene.CommonUi.m_isStageCoachActiveAndEditable = true;
            ItemSlotType armorSlot = new ItemSlotType("ARMOR");
            ItemSlotType wheelSlot = new ItemSlotType("WHEEL");
            StageCoachConfigUiBhv config = scene.Make<StageCoachConfigUiBhv>("stage coach");
            config.IsEditable = true;
            InventoryItemContainerStageCoachUpgradeBhv armor = scene.Make<InventoryItemContainerStageCoachUpgradeBhv>("armor", config);
            armor.SlotType = armorSlot;
            InventoryItemContainerStageCoachUpgradeBhv wheels = scene.Make<InventoryItemContainerStageCoachUpgradeBhv>("wheels", config);
            wheels.SlotType = wheelSlot;
            // Each container gets a filled slot, then an empty one. The armor container comes
            // first, so opening focuses its empty slot.
            UpgradeSlot(scene, armor, armorSlot, new ItemDefinition { m_id = "Iron plates", m_slot = armorSlot });
            GameObject emptyArmor = UpgradeSlot(scene, armor, armorSlot, null);
            UpgradeSlot(scene, wheels, wheelSlot, new ItemDefinition { m_id = "Spoked wheels", m_slot = wheelSlot });
            GameObject emptyWheel = UpgradeSlot(scene, wheels, wheelSlot, null);
            // The inactive buy button is passed over, so the filter step focuses the visible one.
            GameObject hiddenBuy = scene.Make<RunValueTransactionButtonBhv>("buy hidden", config).gameObject;
            hiddenBuy.AddComponent<Button>();
            hiddenBuy.SetActive(false);
            GameObject buy = scene.Make<RunValueTransactionButtonBhv>("buy armor", config).gameObject;
            buy.AddComponent<Button>();
            PlayerInventoryItemBhv picked = scene.Make<PlayerInventoryItemBhv>("picked wheel");
            // The picked item fits the wheel slot type. Asking the armor container leaves focus on
            // the buy button, while the wheels container moves it to its empty slot.
            picked.Item = new ItemInstance(new ItemDefinition { m_id = "Iron wheels", m_slot = wheelSlot }, 1, 0, false);
            EventBeginInventoryItemSlotSelect select = new EventBeginInventoryItemSlotSelect { m_inventoryItem = picked, m_itemType = ItemType.STAGE_COACH_UPGRADE };

            config.OnFinishedOpening();
            GameObject afterOpen = scene.Selected;
            config.HandleNextFilter(new InputActionDelegateValues(true, false, false, 1f, "Gamepad"));
            GameObject afterFilter = scene.Selected;
            armor.HandleBeginInventoryItemSlotSelect(select);
            GameObject afterOtherSlot = scene.Selected;
            wheels.HandleBeginInventoryItemSlotSelect(select);

            Assert.Equal(emptyArmor, afterOpen);
            Assert.Equal(buy, afterFilter);
            Assert.Equal(buy, afterOtherSlot);
            Assert.Equal(emptyWheel, scene.Selected);
        }

        /// <summary>
        /// Adds an upgrade slot under the container with a Button so it can take focus; a null
        /// definition leaves the slot empty.
        /// </summary>
        private static GameObject UpgradeSlot(TestScene scene, Component container, ItemSlotType slot, ItemDefinition equipped)
        {
            InventoryItemStageCoachUpgradeBhv item = scene.Make<InventoryItemStageCoachUpgradeBhv>("slot", container);
            item.SlotType = slot;
            item.Item = equipped == null ? null : new ItemInstance(equipped, 1, 0, false);
            item.gameObject.AddComponent<Button>();
            return item.gameObject;
        }

        [Fact]
        public void DrivingInventoryTakesKeyboardFocusBlocksDrivingAndRefocusesAfterAFilterChange()
        {
            using TestScene scene = new TestScene(GameModeType.DRIVING, InputSystemBhv.InputDevice.KEYBOARD);
            UiScreenBhv screen = scene.Make<UiScreenBhv>("inventory screen");
            scene.Push(screen);
            InventoryUiBhv inventory = scene.Make<InventoryUiBhv>("inventory", screen);
            inventory.ItemContainerBhv = scene.Make<PlayerInventoryItemContainerBhv>("items", inventory);
            scene.CommonUi.m_activeInventoryInstance = screen;
            // The zero-quantity row comes first but is skipped, so opening focuses the bandage
            // row.
            PlayerInventoryItemBhv empty = InventoryRow(scene, inventory, "Empty", 0);
            PlayerInventoryItemBhv bandage = InventoryRow(scene, inventory, "Bandage", 2);
            PlayerInventoryItemBhv torch = InventoryRow(scene, inventory, "Torch", 1);
            // Read before the inventory is flagged active; the open must then turn the driving
            // blocker on.
            bool blockedBefore = scene.CommonUi.IsDrivingInputBlockerActive;
            scene.CommonUi.IsInventoryActive = true;

            inventory.OnScreenOpenCompleted();
            GameObject afterOpen = scene.Selected;
            // With a row already selected, reopening keeps it. A filter change puts focus back on
            // the bandage row, the first with a quantity.
            scene.Events.SetSelectedGameObject(torch.gameObject);
            inventory.OnScreenOpenCompleted();
            GameObject afterReopen = scene.Selected;
            inventory.HandleFilterChagned();

            Assert.False(blockedBefore);
            Assert.True(scene.CommonUi.IsDrivingInputBlockerActive);
            Assert.Equal(bandage.gameObject, afterOpen);
            Assert.Equal(torch.gameObject, afterReopen);
            Assert.Equal(bandage.gameObject, scene.Selected);
            Assert.NotEqual(empty.gameObject, scene.Selected);
        }

        /// <summary>
        /// Registers the row in the container's element list and links it back to the container,
        /// with a Button so it can take focus.
        /// </summary>
        private static PlayerInventoryItemBhv InventoryRow(TestScene scene, InventoryUiBhv inventory, string name, int qty)
        {
            PlayerInventoryItemBhv item = scene.Make<PlayerInventoryItemBhv>(name, inventory.ItemContainerBhv);
            item.Item = new ItemInstance(new ItemDefinition { m_id = name }, qty, 0, false);
            item.ItemContainer = inventory.ItemContainerBhv;
            item.gameObject.AddComponent<Button>();
            inventory.ItemContainerBhv.m_elements.Add(item);
            return item;
        }

        /// <summary>
        /// The road indicators' and the hero ribbon's fields are read by hidden names, which
        /// no stand-in can carry: the arrival speaks only its fallback line, the rest stays silent.
        /// </summary>
        [Fact]
        public void RouteChoicesAndHeroRibbonWithoutTheirHiddenFieldsSpeakOnlyTheArrivalFallback()
        {
            using TestScene scene = new TestScene(GameModeType.DRIVING, InputSystemBhv.InputDevice.GAMEPAD);
            TriggerIntersectionBhv intersection = scene.Make<TriggerIntersectionBhv>("intersection");
            RoadIndicatorUIBhv left = scene.Make<RoadIndicatorUIBhv>("left", intersection);
            left.IsHeld = true;
            TestScene.Set(intersection, "m_PreviewIcons", new List<RoadIndicatorUIBhv> { left, scene.Make<RoadIndicatorUIBhv>("right", intersection) });
            HeroRibbonContainerBhv ribbon = scene.Make<HeroRibbonContainerBhv>("ribbon");
            ribbon.AreRibbonsActive = true;
            InputActionDelegateValues performed = new InputActionDelegateValues(true, false, false, 1f, "Gamepad");

            // Choices, hold, selection and both ribbon directions run here, and only one spoken
            // line may result.
            intersection.CalculatedChoices();
            left.InputSelectionHeld();
            EventRoadIntersectionOptionSelected.Trigger(0, null);
            ribbon.AddListeners();
            ribbon.HandleNextActor("next", performed);
            ribbon.HandlePrevActor("previous", performed);
            ribbon.RemoveListeners();

            Assert.Single(ScreenReader.Spoken);
            // With 1 as the second argument, 3 maps to Forward and 2 to Right; 4, and the pair (2,
            // 2), map to no direction.
            Assert.True(DrivingRouteOptionIndex.TryGetDirection(3, 1, out DrivingRouteDirection forward));
            Assert.True(DrivingRouteOptionIndex.TryGetDirection(2, 1, out DrivingRouteDirection right));
            Assert.False(DrivingRouteOptionIndex.TryGetDirection(4, 1, out _));
            Assert.False(DrivingRouteOptionIndex.TryGetDirection(2, 2, out _));
            Assert.Equal(new[] { DrivingRouteDirection.Forward, DrivingRouteDirection.Right }, new[] { forward, right });
        }

        [Fact]
        public void TorchCompletionWithoutTitleOrDescriptionSaysUnavailableAndIgnoresOtherRewards()
        {
            using TestScene scene = new TestScene(GameModeType.INN, InputSystemBhv.InputDevice.KEYBOARD);
            TorchCompletionWidgetBhv widget = scene.Make<TorchCompletionWidgetBhv>("torch completion");
            UninteractableRewardItemBhv reward = scene.Make<UninteractableRewardItemBhv>("reward", widget);
            // No title text, boss or profile data is set up, and the item has no description.
            TestScene.Set(reward, "m_item", new ItemDefinition { m_id = "Red flame" });
            TestScene.Set(widget, "m_BossFlames", new List<GameObject> { reward.gameObject });
            // This reward sits outside the widget, so selecting it speaks nothing.
            UninteractableRewardItemBhv elsewhere = scene.Make<UninteractableRewardItemBhv>("elsewhere");

            widget.OnScreenOpenStart();
            widget.OnScreenOpenCompleted();
            reward.OnSelect();
            elsewhere.OnSelect();

            // The opening and the selection fall back to the same notice, and focus still moves to
            // the reward.
            Assert.Equal(new[] { "Torch completion details unavailable", "Torch completion details unavailable" }, ScreenReader.Spoken);
            Assert.Equal(reward.gameObject, scene.Selected);
        }

        [Fact]
        public void BattleContinueDialogGuardsSpeakOneNoticeAndLeaveKeyboardFocusAlone()
        {
            using TestScene scene = new TestScene(GameModeType.COMBAT, InputSystemBhv.InputDevice.KEYBOARD);
            // With two battles, Show(2) gives only the unavailable notice, while Show(1) reads
            // battle 2 of 2.
            GameTypeMgr.Instance = new GameTypeMgr { CombatScenarioData = new CombatScenarioData("b1", null, default) { TotalNumberOfBattles = 2 } };
            DungeonConfirmationDialogBhv dialog = DungeonDialog(scene, out _);
            // This dialog is never shown, so its close and confirm add nothing.
            DungeonConfirmationDialogBhv other = scene.Make<DungeonConfirmationDialogBhv>("other dialog");

            dialog.Show(2, null);
            dialog.Show(1, null);
            other.OnScreenCloseStart();
            other.OnConfirm();
            // Declining the shown dialog speaks the decline button.
            dialog.OnDecline();

            Assert.Equal(3, ScreenReader.Spoken.Count);
            Assert.Equal("Dialog details unavailable.", ScreenReader.Spoken[0]);
            Assert.StartsWith("Crypt depths Three wolfs Battle 2 of 2.", ScreenReader.Spoken[1]);
            Assert.Equal("Retreat, button", ScreenReader.Spoken[2]);
            // On keyboard, focus is left unset.
            Assert.Null(scene.Selected);
        }

        /// <summary>
        /// Builds a dialog under a parent screen with a message, a title, claimed and upcoming
        /// reward rows and two buttons, writing each into the dialog's private fields by name.
        /// </summary>
        private static DungeonConfirmationDialogBhv DungeonDialog(TestScene scene, out GameObject confirm)
        {
            // Headings for the reward lists and labels for both buttons, as they appear in the
            // spoken lines.
            scene.Text("dungeon_loot_claimed_rewards_label", "Claimed");
            scene.Text("dungeon_loot_upcoming_rewards_label", "Upcoming");
            scene.Text("battle_advance_confirmation_label", "Press on");
            scene.Text("battle_advance_decline_label", "Retreat");
            UiScreenBhv parent = scene.Make<UiScreenBhv>("dungeon screen");
            DungeonConfirmationDialogBhv dialog = scene.Make<DungeonConfirmationDialogBhv>("dialog", parent);
            TextMeshProUGUI message = scene.Make<TextMeshProUGUI>("message", dialog);
            message.text = "Crypt depths";
            TextMeshProUGUI title = scene.Make<TextMeshProUGUI>("title", dialog);
            title.text = "Three wolfs";
            Transform claimed = scene.Make("claimed", dialog).transform;
            Transform upcoming = scene.Make("upcoming", dialog).transform;
            Reward(scene, claimed, "Gold", 30);
            // Inactive, so it is missing from the claimed list.
            Reward(scene, claimed, "Spent", 1).gameObject.SetActive(false);
            Reward(scene, claimed, "Bone", 2);
            Reward(scene, upcoming, "Relic", 1);
            confirm = scene.Make<Button>("continue", dialog).gameObject;
            TestScene.Set(dialog, "m_messageLbl", message);
            TestScene.Set(dialog, "m_titleLbl", title);
            TestScene.Set(dialog, "m_claimedLootParent", claimed);
            TestScene.Set(dialog, "m_upcomingLootParent", upcoming);
            TestScene.Set(dialog, "m_confirmButtonObj", confirm);
            TestScene.Set(dialog, "m_cancelButtonObj", scene.Make<Button>("decline", dialog).gameObject);
            TestScene.Set(dialog, "m_parentScreen", parent);
            return dialog;
        }

        /// <summary>
        /// Makes a reward row under the parent; its item id and quantity give lines such as "Gold,
        /// quantity 30".
        /// </summary>
        private static UninteractableRewardItemBhv Reward(TestScene scene, Transform parent, string name, int qty)
        {
            UninteractableRewardItemBhv reward = scene.Make<UninteractableRewardItemBhv>(name, parent);
            reward.Item = new ItemInstance(new ItemDefinition { m_id = name }, qty, 0, false);
            return reward;
        }
    }
}
