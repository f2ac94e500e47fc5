/*
 * Tests drive game UI behaviours (story choices, barks, subtitles, toasts, the doom reset dialog,
 * loot and the store) on throwaway GameObjects and check what the accessibility layer records in
 * ScreenReader.Spoken. Each test builds objects with Make, fills DataContextBhv values with
 * Context, and writes private fields with SetField. Global singletons a test sets are put back to
 * null or default at its end, mostly in finally blocks. The xUnit collection attribute keeps these
 * tests from running in parallel with others in the "Plugin" collection, which matters because
 * they share that static state and the spoken list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using App.Text;
using Assets.Code.Actor;
using Assets.Code.Bark;
using Assets.Code.Boss;
using Assets.Code.Cost;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Player;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.Story;
using Assets.Code.Story.Events;
using Assets.Code.Subtitles;
using Assets.Code.UI;
using Assets.Code.UI.DataContext;
using Assets.Code.UI.Events;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Story;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using GameLocalization = Assets.Code.Locale.Localization;
using Object = UnityEngine.Object;

namespace Dd2Accessibility.Tests
{
    /// <summary>
    /// Story screens, barks, subtitles, toasts, doom reset, loot, stores, debug mode and menu,
    /// diagnostics, snapshots, debug screens, description fixes, the mod profile copy fix and the long-text readers.
    /// </summary>
    [Collection("Plugin")]
    public sealed partial class StoryStoreAndDebugJobsTests : IDisposable
    {
        /// <summary>
        /// Holds only root objects made without a parent; children go with their root when Dispose
        /// destroys it, since destroying a GameObject destroys its children too.
        /// </summary>
        private readonly List<GameObject> _made = new List<GameObject>();

        /// <summary>
        /// xUnit builds a new instance per test, so clearing here starts each test with an empty
        /// spoken list whatever an earlier test left behind.
        /// </summary>
        public StoryStoreAndDebugJobsTests()
        {
            ScreenReader.Clear();
        }

        public void Dispose()
        {
            // Selection is dropped before the objects are destroyed; the null-conditional covers
            // tests that never made an EventSystem.
            EventSystem.current?.SetSelectedGameObject(null);
            foreach (GameObject made in _made)
            {
                Object.Destroy(made);
            }

            ScreenReader.Clear();
        }

        [Fact]
        public void StoryScreenSpeaksTitleFallbackChoicesOnceAndPreviewChips()
        {
            // Opening the screen speaks only the story-progressed fallback text, checked as the
            // sole line below.
            StoryScreenBhv screen = Make<StoryScreenBhv>("Story");
            screen.OnScreenOpenStart();
            Assert.Equal(new[] { Loc.Get(Loc.StoryProgressed) }, ScreenReader.Spoken);
            ScreenReader.Clear();

            StoryChoiceButtonBhv first = Make<StoryChoiceButtonBhv>("Choice A", screen);
            // The bark text carries markup; the pattern below expects the tags stripped and the
            // actor, quirk and bark in that order.
            SetField(first, "m_DataContextBhv", Context(first, ("actor_name", "Ann"), ("quirk_name", "Brave"), ("bark_text", "<b>Onward</b>")));
            StoryChoiceButtonBhv second = Make<StoryChoiceButtonBhv>("Choice B", screen);
            // The second choice has an empty actor name, and the three calls below still yield a
            // single line, the first choice's.
            SetField(second, "m_DataContextBhv", Context(second, ("actor_name", "")));
            // The input system instance is set before the choice events and cleared at the end of
            // the test.
            InputSystemBhv.Instance = Make<InputSystemBhv>("Input");
            first.HandleEventStoryStateChanged(new EventStoryStateChanged { m_ToStoryState = StoryState.kChoices });
            first.OnSelect();
            second.OnEnter();

            string choice = Assert.Single(ScreenReader.Spoken);
            Assert.Matches("^Ann.+Brave.+Onward$", choice);
            ScreenReader.Clear();

            StoryChoicePreviewBarBhv bar = Make<StoryChoicePreviewBarBhv>("Preview", screen);
            // The field name must match exactly, lower-case "bhv" included, because SetField looks
            // it up by its literal name.
            SetField(bar, "m_DataContextbhv", new List<GameObject>
            {
                Context(Make<Transform>("Chip 1", bar), ("preview_value", "+2"), ("choice_preview_label", "Stress")).gameObject,
                Make<Transform>("Chip without context", bar).gameObject,
                Context(Make<Transform>("Chip 2", bar), ("preview_value", "-1")).gameObject
            });
            // With chips "+2"/"Stress", one with no context and "-1" with no label, the expected
            // line is "+2 … Stress, -1": the context-less chip adds nothing and the unlabelled
            // chip reads as its value alone.
            bar.HandleEventShowStoryChoicePreviewBar(new EventShowStoryChoicePreviewBar { m_actorGuid = 3 });
            // A null event adds no second line, so Assert.Single holds.
            bar.HandleEventShowStoryChoicePreviewBar(null);
            string preview = Assert.Single(ScreenReader.Spoken);
            Assert.Matches("^\\+2.+Stress, -1$", preview);

            // Another actor's leaning toward the focused choice's actor is spoken with that actor's name.
            Library<uint, ActorInstance> actors = new Library<uint, ActorInstance>();
            // The library maps actor guids to names so the source guid 2 in the event can be
            // spoken as "Ben".
            actors.Add(1, new ActorInstance { ActorGuid = 1, ActorName = "Ann" });
            actors.Add(2, new ActorInstance { ActorGuid = 2, ActorName = "Ben" });
            SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance = actors;
            first.ActorGuid = 1;
            ScreenReader.Clear();
            // Worked example: source actor 2, change 3, leaning 4 of max 10 gives "Relationship
            // changes: Ben +3, 4 of 10".
            first.HandleEventAffinityConnectionLeaningChange(new Assets.Code.Affinity.Events.EventAffinityConnectionLeaningChange
            {
                m_Connection = new Assets.Code.Affinity.AffinityConnection { ActorGuids = new List<uint> { 1, 2 }, Leaning = 4, LeaningMax = 10 },
                m_LeaningChange = 3,
                m_SouceActorGuid = 2
            });
            // The library is cleared before the assertion because the line has already been
            // recorded.
            SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance = null;
            Assert.Equal(new[] { "Relationship changes: Ben +3, 4 of 10" }, ScreenReader.Spoken);

            // Closing the screen turns the story-active flag off, so later tests start without an
            // active story.
            screen.OnScreenCloseStart();
            Assert.False(AccessibilityAnnouncements.StoryChoiceAnnouncer.IsStoryActive);
            InputSystemBhv.Instance = null;
        }

        [Fact]
        public void ExpeditionBarkIsSpokenWithItsSpeakerOnceItsTextArrives()
        {
            // Combat mode and a started expedition game type are set up before the bark; the
            // finally block puts both back.
            GameModeMgr.CurrentMode = GameModeType.COMBAT;
            Singleton<GameTypeMgr>.Instance = new GameTypeMgr { IsGameTypeStarted = true, CurrentGameType = GameType.EXPEDITION };
            Library<uint, ActorInstance> actors = new Library<uint, ActorInstance>();
            actors.Add(7, new ActorInstance { ActorGuid = 7, ActorName = "Cora" });
            SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance = actors;
            try
            {
                BarkInstanceBhv bark = Make<BarkInstanceBhv>("Bark");
                // The bark's context holds an expedition type and a second string key; that key's
                // value is read at 136 for the change notifications.
                bark.DataContext = Context(bark, ("ExpeditionType", "ExpeditionRoad"), (StringTable.JI(), "bound"));
                UiDisplayTextBhv display = Make<UiDisplayTextBhv>("Bark text", bark);
                display.DataContext = bark.DataContext;
                display.gameObject.AddComponent<TextMeshProUGUI>().text = "Keep <i>moving</i>!";
                IReadDataContextValue text = bark.DataContext.GetValue(StringTable.JI());

                // Of the four OnChange calls, only one produces speech: the one before Populate,
                // the one for the expedition type key and the repeat add nothing.
                display.OnChange(text);
                // Populate ties the bark to actor 7, whose name "Cora" prefixes the spoken line.
                bark.Populate(7, "bark", new BarkDisplayType(), SourceType.BARK, "source");
                display.OnChange(bark.DataContext.GetValue("ExpeditionType"));
                display.OnChange(text);
                display.OnChange(text);

                // The italic tags from the TextMeshPro text are stripped in the spoken line.
                Assert.Equal(new[] { "Cora: Keep moving!" }, ScreenReader.Spoken);
            }
            finally
            {
                // Restored in finally so a failed assertion does not leave combat mode or the
                // actor library for the next test.
                GameModeMgr.CurrentMode = default;
                Singleton<GameTypeMgr>.Instance = null;
                SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance = null;
            }
        }

        [Fact]
        public void SubtitleIsSpokenOnceAndMutesToastsUntilItCloses()
        {
            DataContextBhv subtitle = Context(Make<Transform>("Subtitle"), (StringTable.ajF(), "The <b>tower</b> waits."));
            GameObject toast = Make<TutorialToastUIBhv>("Tutorial toast").gameObject;
            Context(toast.transform, (StringTable.ajg(), "Press Enter to embark."));

            // The same subtitle id shown twice is spoken once.
            SubtitlesUtils.TryUpdateDisplay(true, "sub_1", subtitle);
            SubtitlesUtils.TryUpdateDisplay(true, "sub_1", subtitle);
            // This toast update comes while the subtitle is active and adds nothing; the toast
            // line in the result comes from the update at 166, after the subtitle closes.
            toast.GetComponent<TutorialToastUIBhv>().ResetText();
            Assert.True(SubtitleAccessibilityHandler.IsSubtitleActive);
            // Hiding the subtitle clears the active flag checked at 169.
            SubtitlesUtils.TryUpdateDisplay(false, "sub_1", subtitle);
            toast.GetComponent<TutorialToastUIBhv>().ResetText();

            Assert.Equal(new[] { "The tower waits.", "Press Enter to embark." }, ScreenReader.Spoken);
            Assert.False(SubtitleAccessibilityHandler.IsSubtitleActive);
        }

        [Fact]
        public void ToastsAreSpokenOncePerTextAndSkippedWithoutText()
        {
            MessageToastUiBhv message = Make<MessageToastUiBhv>("Message toast");
            DataContextBhv context = Context(message, (StringTable.ajh(), "Inn upgraded."));
            MessageToastUiBhv empty = Make<MessageToastUiBhv>("Toast without context");

            // Two resets with the same text give one line; a toast without a context gives none.
            message.ResetText();
            message.ResetText();
            empty.ResetText();
            // Changing the context value makes the next reset speak the new text.
            context.SetValue(new DataContextValue { Key = StringTable.ajh(), StringValue = "Gold found." });
            message.ResetText();

            Assert.Equal(new[] { "Inn upgraded.", "Gold found." }, ScreenReader.Spoken);
        }

        [Fact]
        public void DoomResetDialogIsSpokenOnceWithFocusOnItsButtonAndWaitsForASubtitle()
        {
            UiScreenBhv screen = Make<UiScreenBhv>("Doom reset screen");
            DoomResetScreenWidgetBhv widget = Make<DoomResetScreenWidgetBhv>("Doom reset", screen);
            Button button = widget.gameObject.AddComponent<Button>();
            TextMeshProUGUI description = Make<TextMeshProUGUI>("Boss description", widget);
            description.text = "The Mistfall";
            SetField(widget, "boss_desc", description);
            // The consequence text comes from a data context stored in a private field, not from a
            // child text object.
            SetField(widget, "m_BossCommitFlavourText", Context(widget, ("consequence_expanded", "Doom resets.")));
            ScreenStackBhv stack = Make<ScreenStackBhv>("Stack");
            // The dialog's screen is put on the screen stack.
            stack.m_screens.Add(new ScreenStackBhv.ScreenOrderItem { m_screenObj = screen.gameObject });
            ScreenStackBhv.Instance = stack;
            RunBhv run = Make<RunBhv>("Run");
            // The boss id "mistfall" matches the localization key "boss_mistfall_haunting" added
            // at 205.
            run.RunManager.Boss = new BossDefinition { m_Id = "mistfall" };
            RunBhv.Instance = run;
            GameLocalization localization = new GameLocalization();
            localization.m_localizedStrings["boss_mistfall_haunting"] = new List<string> { "It haunts you." };
            localization.m_localizedStrings["doom_reset_confirm"] = new List<string> { "Reset?" };
            Singleton<GameLocalization>.Instance = localization;
            InputSystemBhv.Instance = Make<InputSystemBhv>("Input");
            Make<EventSystem>("Events");
            try
            {
                widget.OnScreenOpenCompleted();
                // The full line joins description, haunting text, consequence and confirm prompt:
                // "The Mistfall: It haunts you. Doom resets. Reset?".
                Assert.Equal(new[] { "The Mistfall: It haunts you. Doom resets. Reset?" }, ScreenReader.Spoken);
                // Opening also moves focus to the dialog's button.
                Assert.Same(button.gameObject, EventSystem.current.currentSelectedGameObject);
                ScreenReader.Clear();
                // Deselecting first makes the next call a real selection change; reselecting the
                // button gives the short form "The Mistfall. Reset?".
                EventSystem.current.SetSelectedGameObject(null);
                EventSystem.current.SetSelectedGameObject(button.gameObject);
                Assert.Equal(new[] { "The Mistfall. Reset?" }, ScreenReader.Spoken);
                ScreenReader.Clear();

                DataContextBhv subtitle = Context(Make<Transform>("Subtitle"), (StringTable.ajF(), "Again."));
                // While a subtitle is active, opening the dialog adds nothing yet; the subtitle's
                // first close speaks the full dialog line after the subtitle, and the second close
                // adds nothing.
                SubtitlesUtils.TryUpdateDisplay(true, "sub", subtitle);
                widget.OnScreenOpenCompleted();
                SubtitlesUtils.TryUpdateDisplay(false, "sub", subtitle);
                SubtitlesUtils.TryUpdateDisplay(false, "sub", subtitle);
                Assert.Equal(new[] { "Again.", "The Mistfall: It haunts you. Doom resets. Reset?" }, ScreenReader.Spoken);
                ScreenReader.Clear();

                widget.OnScreenCloseCompleted();
                // After the dialog closes, the short announcement for its button is empty.
                Assert.Equal(string.Empty, Accessibility.DoomResetScreenReader.GetShortAnnouncement(button.gameObject));
                // A blank description makes each open speak the failure message; two opens give it
                // twice.
                description.text = " ";
                widget.OnScreenOpenCompleted();
                widget.OnScreenOpenCompleted();
                Assert.Equal(new[] { Loc.Get("DoomResetActionSpeechFailed"), Loc.Get("DoomResetActionSpeechFailed") }, ScreenReader.Spoken);
                widget.OnScreenCloseCompleted();
            }
            finally
            {
                ScreenStackBhv.Instance = null;
                RunBhv.Instance = null;
                Singleton<GameLocalization>.Instance = null;
                InputSystemBhv.Instance = null;
            }
        }

        [Fact]
        public void LootToastSpeaksOneLineForTheWholeBatchAndObjectiveToastOnce()
        {
            ToastManager toasts = Make<ToastManager>("Toasts");
            // Three loot slots under the toast manager; the batch has torch ×2, shovel ×1 and a
            // torch with quantity 0.
            Make<LootToastItemBhv>("Slot 1", toasts);
            Make<LootToastItemBhv>("Slot 2", toasts);
            Make<LootToastItemBhv>("Slot 3", toasts);
            ItemDefinition torch = new ItemDefinition { m_id = "torch" };
            ItemInstance first = new ItemInstance(torch, 2, 5, false);
            ItemInstance second = new ItemInstance(new ItemDefinition { m_id = "shovel" }, 1, 5, false);
            ItemInstance empty = new ItemInstance(torch, 0, 5, false);

            toasts.ShowLootToast(new List<ItemInstance> { first, second, empty }, false);
            // Presenting the first two items gives one line between them, and presenting the
            // zero-quantity item adds a second, for a count of 2.
            EventLootToastPresented.Trigger(first);
            EventLootToastPresented.Trigger(second);
            Assert.Single(ScreenReader.Spoken);
            EventLootToastPresented.Trigger(empty);
            Assert.Equal(2, ScreenReader.Spoken.Count);
            ScreenReader.Clear();

            ObjectiveCompleteToastBhv objective = Make<ObjectiveCompleteToastBhv>("Objective");
            // Playing the objective toast before Init speaks nothing; after Init with one item,
            // PlayToast and OnEnable together speak a single line.
            objective.PlayToast();
            Assert.Empty(ScreenReader.Spoken);
            objective.Init(4, null, new List<ItemInstance> { first });
            objective.PlayToast();
            objective.OnEnable();
            Assert.Single(ScreenReader.Spoken);
        }

        [Fact]
        public void LootScreenWithoutReadableFieldsStaysSilentAndLeavesFocus()
        {
            Make<EventSystem>("Events");
            LootScreenWidgetBhv widget = Make<LootScreenWidgetBhv>("Loot", Make<UiScreenBhv>("Loot screen"));
            // The only content is a bare button, so opening speaks nothing and leaves selection
            // null.
            Make<Button>("Take all", widget);

            widget.OnScreenOpenCompleted();

            Assert.Empty(ScreenReader.Spoken);
            Assert.Null(EventSystem.current.currentSelectedGameObject);
        }

        [Fact]
        public void StoreKeepsGamepadFocusOnItsItemsAfterABuyAndPutsNavigationBackOnClose()
        {
            UiScreenBhv screen = Make<UiScreenBhv>("Store screen");
            StoreUiBhv store = Make<StoreUiBhv>("Store", screen);
            store.ItemContainerBhv = Make<StoreInventoryItemContainerBhv>("Items", store);
            // Torch at y 0, an empty bandage at x 5, y 0, and the shovel below at y -2.
            Button torch = StoreItem(store, "Torch", 1, 0);
            StoreItem(store, "Empty bandage", 0, 0, 5);
            Button shovel = StoreItem(store, "Shovel", 2, -2);
            // Navigation is a struct, so this keeps a copy of the shovel's navigation from before
            // the store changes it.
            Navigation original = shovel.navigation;
            ScreenStackBhv stack = Make<ScreenStackBhv>("Stack");
            stack.m_screens.Add(new ScreenStackBhv.ScreenOrderItem { m_screenObj = screen.gameObject });
            ScreenStackBhv.Instance = stack;
            CommonUiBhv.Instance = Make<CommonUiBhv>("Common UI");
            CommonUiBhv.Instance.m_activeStoreInstance = screen;
            InputSystemBhv.Instance = Make<InputSystemBhv>("Input");
            // Gamepad input is the case where the store moves focus onto its items.
            InputSystemBhv.Instance.ActiveInputDevice = InputSystemBhv.InputDevice.GAMEPAD;
            Make<EventSystem>("Events");
            try
            {
                screen.OnFinishedOpening();
                // Opening focuses the torch and links its down move to the shovel rather than to
                // the empty bandage.
                Assert.Same(torch.gameObject, EventSystem.current.currentSelectedGameObject);
                Assert.Same(shovel, torch.navigation.selectOnDown);

                // After the torch is hidden and removed from the container, focus moves to the
                // shovel.
                torch.gameObject.SetActive(false);
                store.ItemContainerBhv.RemoveElement(0);
                Assert.Same(shovel.gameObject, EventSystem.current.currentSelectedGameObject);

                // Selling: the inventory opens over the store, and a sellable item's hint names the
                // sell button.
                UiScreenBhv bagScreen = Make<UiScreenBhv>("Inventory screen");
                InventoryUiBhv bag = Make<InventoryUiBhv>("Inventory", bagScreen);
                bag.ItemContainerBhv = Make<PlayerInventoryItemContainerBhv>("Bag", bag);
                PlayerInventoryItemBhv salve = Make<PlayerInventoryItemBhv>("Salve", bag.ItemContainerBhv);
                salve.Item = new ItemInstance(new ItemDefinition { m_id = "Salve", m_canDiscard = true, SellCostDefinition = new CostDefinition { m_itemQty = 4, ItemId = "gold" } }, 1, 0, false);
                salve.ItemContainer = bag.ItemContainerBhv;
                salve.Selectable = salve.gameObject.AddComponent<Button>();
                stack.m_screens.Add(new ScreenStackBhv.ScreenOrderItem { m_screenObj = bagScreen.gameObject });
                CommonUiBhv.Instance.m_activeInventoryInstance = bagScreen;
                // Selling is active and the mode is driving, so a sellable item's hint uses the
                // sell format below.
                GameTypeMgr.Instance = new GameTypeMgr { PlayerInventory = new PlayerItemInventory { m_isSellingActive = true } };
                GameModeMgr.CurrentMode = GameModeType.DRIVING;
                Singleton<GameLocalization>.Instance = new GameLocalization();
                Singleton<GameLocalization>.Instance.m_localizedStrings["gamepad_item_sell_value"] = new List<string> { "Sell with {0}" };
                EventSystem.current.SetSelectedGameObject(salve.gameObject);
                // The "{0}" in "Sell with {0}" is filled with the "@{Sell}" token.
                Assert.Contains("Sell with @{Sell}", ScreenReader.Spoken[ScreenReader.Spoken.Count - 1]);

                // Closing gives the shovel back its original navigation mode with no down link.
                store.OnScreenCloseStart();
                Assert.Equal(original.mode, shovel.navigation.mode);
                Assert.Null(shovel.navigation.selectOnDown);
            }
            finally
            {
                ScreenStackBhv.Instance = null;
                CommonUiBhv.Instance = null;
                InputSystemBhv.Instance = null;
                GameTypeMgr.Instance = null;
                GameModeMgr.CurrentMode = default;
                Singleton<GameLocalization>.Instance = null;
            }
        }

        /// <summary>
        /// Adds a store item under the container at (x, y), with its own definition named after the
        /// item, a Button as its Selectable, and an entry in the container's element list; returns
        /// that button.
        /// </summary>
        private Button StoreItem(StoreUiBhv store, string name, int quantity, float y, float x = 0)
        {
            StoreInventoryItemBhv item = Make<StoreInventoryItemBhv>(name, store.ItemContainerBhv);
            item.transform.position = new Vector3(x, y, 0);
            item.Item = new ItemInstance(new ItemDefinition { m_id = name }, quantity, 5, false);
            item.Selectable = item.gameObject.AddComponent<Button>();
            item.ItemContainer = store.ItemContainerBhv;
            store.ItemContainerBhv.m_elements.Add(item);
            return (Button)item.Selectable;
        }

        /// <summary>
        /// Roots are tracked in _made for Dispose; children are left to be destroyed with their
        /// parent.
        /// </summary>
        private T Make<T>(string name, Component parent = null)
            where T : Component
        {
            GameObject gameObject = new GameObject(name);
            if (parent != null)
            {
                gameObject.transform.SetParent(parent.transform);
            }
            else
            {
                _made.Add(gameObject);
            }

            // Every GameObject already has a Transform and a second cannot be added, so the
            // existing one is returned; any other component is added.
            return gameObject as T ?? (typeof(T) == typeof(Transform) ? gameObject.transform as T : gameObject.AddComponent<T>());
        }

        private static DataContextBhv Context(Component owner, params (string Key, string Value)[] values)
        {
            // An existing context is reused, so several calls on the same owner write into one
            // DataContextBhv.
            DataContextBhv context = owner.GetComponent<DataContextBhv>() ?? owner.gameObject.AddComponent<DataContextBhv>();
            foreach ((string key, string value) in values)
            {
                context.SetValue(new DataContextValue { Key = key, StringValue = value });
            }

            return context;
        }

        /// <summary>
        /// Writes an instance field by exact name, public or not, searching the type and then each
        /// base type.
        /// </summary>
        private static void SetField(object target, string name, object value)
        {
            // GetField with NonPublic does not return private fields declared on base classes, so
            // each type in the chain is asked in turn.
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                {
                    field.SetValue(target, value);
                    return;
                }
            }

            // No match in the whole chain throws, naming the type and field, so the test fails
            // instead of running without the value.
            throw new MissingFieldException(target.GetType().Name, name);
        }
    }
}
