/*
 * Drives the accessibility layer through altar and character sheet components built in a
 * CombatSheetScene, then checks what ScreenReader.Spoken recorded and which object the scene
 * reports as selected. Each test builds its objects and calls the game's own methods in the order
 * the game would: sub-screen toggles, open and close callbacks, OnSelect, key chords sent through
 * Keyboard.Press. The Sheet helper gives the sheet tests a common start, a character sheet on the
 * stack with one panel for its tab. Nav reads the Selectable whose navigation links the focus
 * assertions inspect.
 */
using Assets.Code.Campaign;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Library;
using Assets.Code.UI;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Dd2Accessibility.Tests
{
    /// <summary>
    /// Altar screens and item reward; character sheet narration, keyboard focus, tabs
    /// and pages, tooltips and open behaviour.
    /// </summary>
    public sealed partial class CombatAltarAndSheetJobsTests
    {
        /// <summary>
        /// Labelled adds a Button when the object has no Selectable, so for labelled items this
        /// returns a control whose navigation can be compared with Assert.Same.
        /// </summary>
        private static Selectable Nav(Component item) => item.GetComponent<Selectable>();

        /// <summary>A character sheet on top of the stack, animated in, with one panel for the tab.</summary>
        private static CharacterSheetUiBhv Sheet(CombatSheetScene scene, CharacterSheetUiBhv.Tab tab, out Transform panel)
        {
            CharacterSheetUiBhv sheet = scene.Make<CharacterSheetUiBhv>("sheet");
            // The screen state is set before the push, so the sheet enters the stack already
            // animated in rather than mid-animation.
            sheet.gameObject.AddComponent<UiScreenBhv>().ScreenState = UiScreenState.ANIMATED_IN;
            panel = scene.Make("panel", sheet).transform;
            // The panel is registered for the tab before ActiveTab is set. Items parented under
            // the panel are then inside the active tab, while items parented straight under the
            // sheet are not, which the narration test relies on.
            sheet.m_tabPanels[tab] = panel.gameObject;
            sheet.ActiveTab = tab;
            // Pushing last puts a sheet on top whose tab and panel are already in place.
            scene.Push(sheet);
            return sheet;
        }

        [Fact]
        public void AltarSubScreensAreNamedOnceOffersGetARingAndFocusAndHelpIsTheAltars()
        {
            using CombatSheetScene scene = new CombatSheetScene(GameModeType.ALTAR_OF_HOPE, InputSystemBhv.InputDevice.KEYBOARD);
            AltarOfHopeUiBhv altar = scene.Make<AltarOfHopeUiBhv>("altar");
            // Entering the altar game mode here pairs with OnGameModeExitComplete at the end of
            // the test.
            altar.OnGameModeEnterStart(GameModeType.ALTAR_OF_HOPE, false);
            SubScreenCollectionBhv collection = scene.Make<SubScreenCollectionBhv>("collection");
            AltarMemorySubScreenBhv memories = scene.Make<AltarMemorySubScreenBhv>("memories", collection);
            memories.m_screenName = "Memories";
            AltarGeneralSubScreenBhv candles = scene.Make<AltarGeneralSubScreenBhv>("candles", collection);
            candles.m_screenName = "Candles";
            AltarGeneralSubScreenBhv unnamed = scene.Make<AltarGeneralSubScreenBhv>("unnamed", collection);
            // The x positions 0, 10 and 20 fix the order the linking is checked against: sea, then
            // road, then the milestone.
            AltarMemoryBhv sea = scene.Labelled<AltarMemoryBhv>("Memory of the sea", memories, 0f);
            AltarMemoryBhv road = scene.Labelled<AltarMemoryBhv>("Memory of the road", memories, 10f);
            ProgressTrackMilestoneBhv milestone = scene.Labelled<ProgressTrackMilestoneBhv>("First milestone", memories, 20f);

            // Three toggles of the same sub-screen give a single "Memories". The unnamed
            // sub-screen has no m_screenName and adds nothing, so only the two names are expected.
            collection.ToggleSubScreenElement(memories);
            collection.ToggleSubScreenElement(memories);
            collection.ToggleSubScreenElement(memories);
            collection.ToggleSubScreenElement(unnamed);
            collection.ToggleSubScreenElement(candles);
            Assert.Equal(new[] { "Memories", "Candles" }, ScreenReader.Spoken);

            // Opening the memory sub-screen links offers, then milestones, into one row and
            // focuses the first offer.
            memories.OnScreenPushed(null);
            // Both the push and the finished-opening callbacks run before focus is checked.
            memories.OnFinishedOpening();
            Assert.Same(sea.gameObject, scene.Selected);
            // Offers are linked vertically, and the last offer leads right into the milestone.
            // Both sit in the one row the links build.
            Assert.Same(Nav(road), Nav(sea).navigation.selectOnDown);
            Assert.Same(Nav(milestone), Nav(road).navigation.selectOnRight);
            // The milestone ends the row, so no link leads down from it.
            Assert.Null(Nav(milestone).navigation.selectOnDown);

            // The memory choice panel focuses its first option a frame after it opens.
            AltarMemorySelectionPanelBhv panel = scene.Make<AltarMemorySelectionPanelBhv>("choice", memories);
            AltarSelectMemoryBhv keep = scene.Labelled<AltarSelectMemoryBhv>("Keep", panel, 0f);
            AltarSelectMemoryBhv replace = scene.Labelled<AltarSelectMemoryBhv>("Replace", panel, 10f);
            panel.Open();
            // Running the pending coroutines advances the frame the panel waits for. Without it,
            // focus would not yet have moved to "Keep".
            MonoBehaviour.RunCoroutines();
            Assert.Same(keep.gameObject, scene.Selected);
            Assert.Same(Nav(replace), Nav(keep).navigation.selectOnRight);

            // Ctrl+Shift+H is answered by the altar's sub-screen help (a hidden template), not by
            // the focused control's label.
            ScreenReader.Clear();
            Keyboard.Press("Ctrl+Shift+H");
            // Exactly one line must answer the chord. Its text is only checked not to be the
            // focused control's label.
            Assert.Single(ScreenReader.Spoken);
            Assert.NotEqual("Keep", ScreenReader.Spoken[0]);
            // Leaves the altar mode entered at the start.
            altar.OnGameModeExitComplete(GameModeType.ALTAR_OF_HOPE);
        }

        [Fact]
        public void AltarItemRewardStaysSilentWithoutTheSubScreensActiveFlag()
        {
            using CombatSheetScene scene = new CombatSheetScene(GameModeType.ALTAR_OF_HOPE, InputSystemBhv.InputDevice.KEYBOARD);
            Library<string, ItemDefinition> items = new Library<string, ItemDefinition>();
            items.Add("sword", new ItemDefinition { m_id = "sword", m_description = "Sharp" });
            // The item library singleton holds a single "sword" definition. The dispose hook
            // resets it to null so later tests do not find it.
            SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance = items;
            scene.OnDispose(() => SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance = null);
            AltarItemSubScreenBhv reward = scene.Make<AltarItemSubScreenBhv>("item reward");

            // The active flag is read from a field whose name is a hidden string: it reads as off.
            reward.PlayRewardPresentation("sword");
            // "unknown" is not in the library. With the active flag reading off, neither the known
            // id nor the unknown id produces speech.
            reward.PlayRewardPresentation("unknown");

            Assert.Empty(ScreenReader.Spoken);
        }

        [Fact]
        public void CharacterSheetReadsTheTabAndTheSelectionsOfTheActiveTabOnce()
        {
            using CombatSheetScene scene = new CombatSheetScene(GameModeType.INN, InputSystemBhv.InputDevice.KEYBOARD);
            CharacterSheetUiBhv sheet = Sheet(scene, CharacterSheetUiBhv.Tab.Stats, out Transform panel);
            CharacterSheetTabBhv statsTab = scene.Labelled<CharacterSheetTabBhv>("Stats", sheet);
            CombatInventoryItemBhv salve = scene.Labelled<CombatInventoryItemBhv>("Healing salve", panel);
            CombatInventoryItemBhv empty = scene.Make<CombatInventoryItemBhv>("empty slot", panel);
            CharacterSheetRelationshipActorUiBhv ann = scene.Labelled<CharacterSheetRelationshipActorUiBhv>("Ann", sheet);

            // The screen has to be in its open state before selections are narrated. The same
            // sheet is silenced again after OnScreenCloseStart further down.
            sheet.OnScreenOpenStart();
            statsTab.Select();
            salve.OnSelect(null);
            salve.OnSelect(null);
            empty.OnSelect(null);
            salve.OnSelect(null);
            ann.OnSelect(null);
            sheet.ActiveTab = CharacterSheetUiBhv.Tab.Relationships;
            ann.OnSelect(null);
            // Trace of the selections. The tab gives "Stats". Salve gives "Healing salve", and its
            // immediate repeat adds nothing. The unlabelled slot is silent. Salve after it is read
            // again. Ann is silent while Stats is active and is read once the Relationships tab is
            // set.
            Assert.Equal(new[] { "Stats", "Healing salve", "Healing salve", "Ann" }, ScreenReader.Spoken);

            // Ctrl+Shift+S is the sheet's (its data context sits in a hidden field: a fallback line).
            ScreenReader.Clear();
            Keyboard.Press("Ctrl+Shift+S");
            // While the sheet is open, the status chord answers with exactly one line.
            Assert.Single(ScreenReader.Spoken);

            ScreenReader.Clear();
            sheet.OnScreenCloseStart();
            // After close start, a selection in the panel and the status chord both stay silent.
            salve.OnSelect(null);
            Keyboard.Press("Ctrl+Shift+S");
            Assert.Empty(ScreenReader.Spoken);
        }

        [Fact]
        public void CharacterSheetArrowsMoveInsideTheTabAndStepItemSlots()
        {
            using CombatSheetScene scene = new CombatSheetScene(GameModeType.INN, InputSystemBhv.InputDevice.KEYBOARD);
            CharacterSheetUiBhv sheet = Sheet(scene, CharacterSheetUiBhv.Tab.COMBAT, out Transform panel);
            // The locked skill sits leftmost at x = -10 but is not interactable, so opening must
            // pass over it.
            scene.Labelled<CharacterSheetSkillButtonBhv>("Locked skill", panel, -10f).GetComponent<Button>().interactable = false;
            CombatInventoryItemBhv salve = scene.Labelled<CombatInventoryItemBhv>("Salve", panel, 0f);
            CombatInventoryItemBhv bandage = scene.Labelled<CombatInventoryItemBhv>("Bandage", panel, 10f);
            CombatInventoryItemBhv torch = scene.Labelled<CombatInventoryItemBhv>("Torch", panel, 20f);

            sheet.OnScreenOpenCompleted();
            // Opening focuses Salve, the first interactable item at x = 0.
            Assert.Same(salve.gameObject, scene.Selected);
            Keyboard.Press("RightArrow");
            Assert.Same(bandage.gameObject, scene.Selected);
            Keyboard.Press("RightArrow");
            // Two presses from Bandage: the first reaches Torch, and the second finds nothing
            // further right, so focus stays on Torch.
            Keyboard.Press("RightArrow");
            Assert.Same(torch.gameObject, scene.Selected);
            Keyboard.Press("LeftArrow");
            Assert.Same(bandage.gameObject, scene.Selected);

            // A trinket slot select focuses the first empty slot; arrows then step the slots only.
            InventoryItemContainerBhv container = scene.Make<InventoryItemContainerBhv>("inventory", panel);
            TrinketInventoryItemContainerBhv trinkets = scene.Make<TrinketInventoryItemContainerBhv>("trinkets", container);
            TrinketInventoryItemBhv ring = scene.Labelled<TrinketInventoryItemBhv>("Ring slot", trinkets, 0f);
            TrinketInventoryItemBhv amulet = scene.Labelled<TrinketInventoryItemBhv>("Amulet slot", trinkets, 10f);
            // Both flags are set before the slot-select event so the container treats this as an
            // editable sheet choosing a slot.
            scene.CommonUi.IsCharacterSheetActiveAndInventoryEditable = true;
            scene.CommonUi.IsSelectingItemSlot = true;
            // The event asks for a trinket slot. Ring, the first slot at x = 0, gets focus.
            container.HandleBeginInventoryItemSlotSelect(new EventBeginInventoryItemSlotSelect { m_itemType = ItemType.TRINKET });
            Assert.Same(ring.gameObject, scene.Selected);
            Keyboard.Press("RightArrow");
            Keyboard.Press("DownArrow");
            Keyboard.Press("RightArrow");
            // Right moves to Amulet. Down and a second Right leave focus there, and the items in
            // the panel are never reached.
            Assert.Same(amulet.gameObject, scene.Selected);
            Keyboard.Press("LeftArrow");
            Assert.Same(ring.gameObject, scene.Selected);
            // Closes the sheet so its state ends with the test.
            sheet.OnScreenCloseStart();
        }

        [Fact]
        public void CharacterSheetTabPageAndMoreInfoKeysFindNoHandlerAndChangeNothing()
        {
            using CombatSheetScene scene = new CombatSheetScene(GameModeType.DRIVING, InputSystemBhv.InputDevice.KEYBOARD);
            CharacterSheetUiBhv sheet = Sheet(scene, CharacterSheetUiBhv.Tab.Stats, out Transform panel);
            CombatInventoryItemBhv salve = scene.Labelled<CombatInventoryItemBhv>("Salve", panel);

            // The sheet's tab, panel and tooltip handlers are found by hidden names: each key is a
            // logged no-op.
            Keyboard.Press("Ctrl+Shift+End");
            Keyboard.Press("Ctrl+Shift+Home");
            Keyboard.Press("Ctrl+Shift+Page Up");
            Keyboard.Press("Ctrl+Shift+Page Down");
            Keyboard.Press("Ctrl+Shift+I");

            // All five chords leave the tab on Stats and the tooltip view off. Nothing is focused,
            // even though Salve exists in the panel, and nothing is spoken.
            Assert.Equal(CharacterSheetUiBhv.Tab.Stats, sheet.ActiveTab);
            Assert.False(sheet.InTooltipView);
            Assert.Null(scene.Selected);
            Assert.Empty(ScreenReader.Spoken);
        }

        [Fact]
        public void KeyboardSheetOpenArmsTheFirstSelectionOnceAndOnlyOnTheKeyboard()
        {
            using CombatSheetScene scene = new CombatSheetScene(GameModeType.DRIVING, InputSystemBhv.InputDevice.GAMEPAD);
            HeroSelectBhv heroSelect = scene.Make<HeroSelectBhv>("hero select");
            InputActionDelegateValues performed = new InputActionDelegateValues(true, false, false, 1f, "Keyboard");

            // The scene started on the gamepad, so the character-sheet input arms nothing and the
            // following swap is silent.
            heroSelect.HandleInputCharacterSheetUi(performed);
            scene.CommonUi.SetActiveCharacterSheetPrefabForControlScheme();
            Assert.Empty(ScreenReader.Spoken);

            // Armed from the keyboard, the swap looks for the common UI's selection fields (hidden
            // names), says it could not, and disarms.
            InputSystemBhv.Instance.ActiveInputDevice = InputSystemBhv.InputDevice.KEYBOARD;
            // A value built with a different flag set from performed does not arm the swap either.
            heroSelect.HandleInputCharacterSheetUi(new InputActionDelegateValues(false, false, true, 1f, "Keyboard"));
            scene.CommonUi.SetActiveCharacterSheetPrefabForControlScheme();
            Assert.Empty(ScreenReader.Spoken);
            heroSelect.HandleInputCharacterSheetUi(performed);
            // Once armed from the keyboard, the first swap speaks one line and disarms. The second
            // swap adds nothing, so exactly one line stands.
            scene.CommonUi.SetActiveCharacterSheetPrefabForControlScheme();
            scene.CommonUi.SetActiveCharacterSheetPrefabForControlScheme();
            Assert.Single(ScreenReader.Spoken);

            scene.Make<DrivingUiBhv>("driving").HandleInputCharacterSheetUi(performed);
            scene.CommonUi.ToggleCharacterSheet();
            scene.CommonUi.SetActiveCharacterSheetPrefabForControlScheme();
            // ScreenReader is not cleared here, so Single shows that the driving screen's input,
            // the toggle and the swap added no further line.
            Assert.Single(ScreenReader.Spoken);
        }
    }
}
