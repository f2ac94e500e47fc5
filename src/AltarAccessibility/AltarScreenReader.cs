/*
 * Tracks the Altar of Hope screen for keyboard and screen-reader use. Open hooks record the altar
 * UI, the sub-screen collection and the memory sub-screen in static fields, and close hooks clear
 * a record only when the closing object is the recorded one. When a sub-screen element opens, a
 * one-shot handler wires circular navigation over the offers, moves focus to a default control and
 * speaks the memory header; content changes speak a new sub-screen name once. Keyboard actions
 * reach the game through reflection: sub-screen cycling, an embark press-and-release, and a reroll
 * listener registered while a memory sub-screen is open. Diagnostic hooks log a dump of collection
 * state read through reflection, logging read failures rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using App.Text;
using Assets.Code.AltarOfHope;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.UI;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Dd2Accessibility.UI;
using Diagnostics;
using HarmonyLib;
using KingdomAccessibility;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AltarAccessibility
{
    internal static class AltarScreenReader
    {
        /// <summary>
        /// Reflection handles are resolved once, when the class is first used. A member that is not
        /// found leaves its handle null, and every use below checks for null and logs instead of
        /// failing.
        /// </summary>
        private static readonly MethodInfo CycleSubScreenMethod = AccessTools.Method(typeof(SubScreenCollectionBhv), StringTable.CachedText363(), new System.Type[] { typeof(int) }, null);
        private static readonly MethodInfo OnInputMethod = AccessTools.Method(typeof(AltarOfHopeUiBhv), StringTable.CachedText364(), new System.Type[] { typeof(string), typeof(InputActionDelegateValues) }, null);
        private static readonly FieldInfo IntroPromptField = AccessTools.Field(typeof(AltarOfHopeUiBhv), StringTable.CachedText365());
        private static readonly FieldInfo DefaultPromptField = AccessTools.Field(typeof(AltarOfHopeUiBhv), StringTable.CachedText366());
        private static readonly FieldInfo HeaderTextField = AccessTools.Field(typeof(AltarMemorySubScreenBhv), StringTable.CachedText367());
        /// <summary>
        /// These four collection fields feed only the diagnostic dump, and each is read through
        /// TryReadField.
        /// </summary>
        private static readonly FieldInfo ActiveSubScreenIndexField = AccessTools.Field(typeof(SubScreenCollectionBhv), StringTable.CachedText295());
        private static readonly FieldInfo SubScreensField = AccessTools.Field(typeof(SubScreenCollectionBhv), StringTable.CachedText299());
        private static readonly FieldInfo ActiveSubScreenContentsField = AccessTools.Field(typeof(SubScreenCollectionBhv), StringTable.CachedText305());
        private static readonly FieldInfo OpenCoroutineField = AccessTools.Field(typeof(SubScreenCollectionBhv), StringTable.CachedText297());

        /// <summary>
        /// Set by the opened hooks and cleared by the matching closed hooks. The embark, cycle and
        /// reroll actions act only on these recorded objects and never search the scene for them.
        /// </summary>
        private static AltarOfHopeUiBhv activeAltarUi;
        private static SubScreenCollectionBhv activeCollection;
        private static AltarMemorySubScreenBhv activeMemorySubScreen;
        /// <summary>
        /// Keeps the reroll input listener from being registered twice. It is set only after a
        /// successful add and cleared on remove.
        /// </summary>
        private static bool offerShuffleListenerAdded;
        /// <summary>
        /// The last nonblank sub-screen name that was seen. It is updated even when the name is not
        /// spoken.
        /// </summary>
        private static string currentSubScreenName;
        /// <summary>
        /// The last name actually spoken, used to drop repeats. Only OnSubScreenContentChanged sets
        /// it, and the altar UI close hook clears it.
        /// </summary>
        private static string lastAnnouncedSubScreenName;
        /// <summary>
        /// The offer whose reroll is currently held by keyboard input, so its release reaches it.
        /// </summary>
        private static AltarMemoryBhv heldRerollMemory;

        /// <summary>
        /// Exposes the name of the most recently shown sub-screen, or null before any is shown or
        /// after the altar UI closes.
        /// </summary>
        public static string CurrentSubScreenName => currentSubScreenName;

        /// <summary>
        /// Unlike the collection and memory hooks, this one records the UI without checking the
        /// game mode.
        /// </summary>
        public static void OnAltarHopeUiOpened(AltarOfHopeUiBhv altarUi)
        {
            if (altarUi == null) return;
            activeAltarUi = altarUi;
            ModLog.LogNotice($"{StringTable.CachedText255()}{GetPath(altarUi.transform)}");
        }

        /// <summary>
        /// Ignores closes from another mode and closes of a UI other than the recorded one, so a
        /// late close cannot wipe the state of a newer UI. Clearing lastAnnouncedSubScreenName
        /// makes the first sub-screen on the next visit be spoken again.
        /// </summary>
        public static void OnAltarHopeUiClosed(AltarOfHopeUiBhv altarUi, GameModeType mode)
        {
            if (mode != GameModeType.ALTAR_OF_HOPE || activeAltarUi != altarUi) return;
            activeAltarUi = null;
            activeCollection = null;
            RemoveOfferShuffleListener();
            activeMemorySubScreen = null;
            currentSubScreenName = null;
            lastAnnouncedSubScreenName = null;
            ModLog.LogNotice(StringTable.CachedText256());
        }

        /// <summary>
        /// Also called from OnSubScreenContentChanged, so the collection that most recently showed
        /// content becomes the one TryCycleSubScreen drives.
        /// </summary>
        public static void OnSubScreenCollectionOpened(SubScreenCollectionBhv collection)
        {
            if (collection == null || GameModeMgr.CurrentMode != GameModeType.ALTAR_OF_HOPE) return;
            activeCollection = collection;
            ModLog.LogNotice($"{StringTable.CachedText257()}{GetPath(collection.transform)}");
        }

        public static void ReportSubScreenIndex(SubScreenCollectionBhv collection, int index)
        {
            ReportSubScreenChange(StringTable.CachedText258(), collection, index);
        }

        public static void ReportSubScreenPosition(SubScreenCollectionBhv collection, int index)
        {
            ReportSubScreenChange(StringTable.CachedText259(), collection, index);
        }

        public static void ReportContentAdded(SubScreenCollectionBhv collection, ISubscreenContent content)
        {
            // The full dump is built only for a collection that is active in the hierarchy while
            // the altar mode is current.
            if (!IsCollectionUsable(collection)) return;
            ModLog.LogNotice($"{StringTable.CachedText260()}{DescribeCollection(collection)}{StringTable.CachedText261()}{DescribeContent(content)}");
        }

        public static void ReportContentAddedWithState(SubScreenCollectionBhv collection, ISubscreenContent content, bool state)
        {
            if (!IsCollectionUsable(collection)) return;
            ModLog.LogNotice(string.Format(StringTable.CachedText262(), state, DescribeCollection(collection), DescribeContent(content)));
        }

        public static void OnSubScreenCollectionClosed(SubScreenCollectionBhv collection)
        {
            if (collection == null || activeCollection != collection) return;
            activeCollection = null;
            ModLog.LogNotice(StringTable.CachedText263());
        }

        private static void ReportSubScreenChange(string action, SubScreenCollectionBhv collection, int index)
        {
            if (!IsCollectionUsable(collection)) return;
            // ReportSubScreenIndex passes this same text as its action, so index reports get the
            // first label and position reports get the second. The index is logged as given and is
            // not range-checked.
            string change = action == StringTable.CachedText258() ? StringTable.CachedText265() : StringTable.CachedText264();
            ModLog.LogNotice(string.Format(StringTable.CachedText266(), change, index, DescribeCollection(collection)));
        }

        private static bool IsCollectionUsable(SubScreenCollectionBhv collection)
        {
            // activeInHierarchy is false when the object or any parent is inactive, so a
            // collection under a hidden panel counts as unusable.
            return collection != null && GameModeMgr.CurrentMode == GameModeType.ALTAR_OF_HOPE && collection.gameObject != null && collection.gameObject.activeInHierarchy;
        }

        private static string DescribeCollection(SubScreenCollectionBhv collection)
        {
            // Joins every diagnostic section in a fixed order: path, current selection, common UI
            // flags, toggle and open state, active sub-screen, index, open coroutine, sub-screen
            // list and active contents. Each section returns placeholder text instead of throwing
            // when its data is missing.
            return $"{StringTable.CachedText267()}{GetPath(collection.transform)}{StringTable.CachedText268()}{DescribeCurrentSelection()}{StringTable.CachedText269()}{DescribeCommonUi()}{StringTable.CachedText184()}{string.Format(StringTable.CachedText270(), collection.IsToggleable)}{string.Format(StringTable.CachedText271(), collection.HasAnySubScreensOpen(true))}{StringTable.CachedText272()}{DescribeActiveSubScreen(collection)}{StringTable.CachedText273()}{DescribeActiveIndex(collection)}{StringTable.CachedText274()}{DescribeOpenCoroutine(collection)}{StringTable.CachedText275()}{DescribeSubScreenElements(collection)}{StringTable.CachedText276()}{DescribeActiveContents(collection)}";
        }

        private static string DescribeCommonUi()
        {
            // HasInstance is checked first, so Instance is read only when a common UI exists.
            if (!SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false)) return StringTable.CachedText277();
            CommonUiBhv commonUi = SingletonMonoBehaviour<CommonUiBhv>.Instance;
            return $"{string.Format(StringTable.CachedText278(), commonUi.IsConfirmationDialogActive)}{string.Format(StringTable.CachedText279(), commonUi.IsTutorialArchiveDisplaying)}{string.Format(StringTable.CachedText280(), commonUi.IsCharacterSheetOpen)}{string.Format(StringTable.CachedText281(), commonUi.IsLootClosed)}";
        }

        private static string DescribeActiveSubScreen(SubScreenCollectionBhv collection)
        {
            GameObject subScreen = collection.GetActiveSubScreen();
            // A missing active sub-screen and a sub-screen without a SubScreenElementBhv produce
            // different texts, so the log shows which case occurred.
            if (subScreen == null) return StringTable.CachedText282();
            SubScreenElementBhv element = subScreen.GetComponent<SubScreenElementBhv>();
            if (element == null) return GetPath(subScreen.transform) + StringTable.CachedText283();
            return $"{GetPath(subScreen.transform)}{StringTable.CachedText284()}{TextSanitizer.ForLog(element.GetScreenName())}{StringTable.CachedText184()}{string.Format(StringTable.CachedText285(), element.ScreenState)}{string.Format(StringTable.CachedText286(), element.IsBlockingScreenClose)}{string.Format(StringTable.CachedText287(), element.IsAnimating)}";
        }

        private static string DescribeCurrentSelection()
        {
            if (EventSystem.current == null) return StringTable.CachedText288();
            GameObject selected = EventSystem.current.currentSelectedGameObject;
            if (selected == null) return StringTable.CachedText289();
            Selectable selectable = selected.GetComponent<Selectable>();
            if (selectable == null) return GetPath(selected.transform);
            Navigation navigation = selectable.navigation;
            // Prints the selection's navigation mode and its four explicit targets by path. A
            // direction with no target prints GetPath's null placeholder.
            return $"{string.Format(StringTable.CachedText290(), GetPath(selected.transform), navigation.mode)}{StringTable.CachedText291()}{GetPath(navigation.selectOnUp == null ? null : navigation.selectOnUp.transform)}{StringTable.CachedText292()}{GetPath(navigation.selectOnDown == null ? null : navigation.selectOnDown.transform)}{StringTable.CachedText293()}{GetPath(navigation.selectOnLeft == null ? null : navigation.selectOnLeft.transform)}{StringTable.CachedText294()}{GetPath(navigation.selectOnRight == null ? null : navigation.selectOnRight.transform)}";
        }

        private static string DescribeActiveIndex(SubScreenCollectionBhv collection)
        {
            // Any failed read, whether from a missing field, a wrong type or an exception, prints
            // the shared unreadable placeholder.
            if (TryReadField(ActiveSubScreenIndexField, collection, StringTable.CachedText295(), out int index)) return index.ToString();
            return StringTable.CachedText296();
        }

        private static string DescribeOpenCoroutine(SubScreenCollectionBhv collection)
        {
            // A readable but null coroutine prints the same text as a missing active sub-screen. A
            // failed read prints the unreadable placeholder.
            if (TryReadField(OpenCoroutineField, collection, StringTable.CachedText297(), out Coroutine coroutine)) return coroutine != null ? StringTable.CachedText298() : StringTable.CachedText282();
            return StringTable.CachedText296();
        }

        private static string DescribeSubScreenElements(SubScreenCollectionBhv collection)
        {
            // TryReadField returns true for a null value, so a null list is checked here and
            // treated as unreadable.
            if (!TryReadField(SubScreensField, collection, StringTable.CachedText299(), out List<GameObject> subScreens) || subScreens == null) return StringTable.CachedText296();
            List<string> entries = new List<string>();
            for (int i = 0; i < subScreens.Count; i++)
            {
                GameObject subScreen = subScreens[i];
                // A null entry is listed as inactive with the null path, so the printed indices
                // still match list positions. For example, a list of three with the middle one
                // null prints entries 0, 1 and 2, with 1 inactive.
                string state = subScreen != null && subScreen.activeSelf ? StringTable.CachedText301() : StringTable.CachedText300();
                entries.Add(string.Format(StringTable.CachedText302(), i, state, GetPath(subScreen == null ? null : subScreen.transform)));
            }
            // The count comes first, then the entries joined with one separator. An empty list
            // prints a count of 0 and nothing after it.
            return string.Format(StringTable.CachedText303(), subScreens.Count, string.Join(StringTable.CachedText304(), entries.ToArray()));
        }

        private static string DescribeActiveContents(SubScreenCollectionBhv collection)
        {
            if (!TryReadField(ActiveSubScreenContentsField, collection, StringTable.CachedText305(), out List<ISubscreenContent> contents) || contents == null) return StringTable.CachedText296();
            List<string> entries = new List<string>();
            for (int i = 0; i < contents.Count; i++) entries.Add(string.Format(StringTable.CachedText306(), i, DescribeContent(contents[i])));
            return string.Format(StringTable.CachedText303(), contents.Count, string.Join(StringTable.CachedText304(), entries.ToArray()));
        }

        private static string DescribeContent(ISubscreenContent content)
        {
            if (content == null) return StringTable.CachedText289();
            return GetPath(content.gameObject == null ? null : content.gameObject.transform) + StringTable.CachedText284() + TextSanitizer.ForLog(content.GetScreenName()) + StringTable.CachedText184() + string.Format(StringTable.CachedText285(), content.ScreenState) + string.Format(StringTable.CachedText307(), content.IsOpen()) + string.Format(StringTable.CachedText287(), content.IsAnimating);
        }

        /// <summary>
        /// Returns false, with value left at default, when the field handle is missing, the value
        /// has the wrong type or the read throws. Each of these cases is logged under the given
        /// label.
        /// </summary>
        private static bool TryReadField<T>(FieldInfo field, object target, string label, out T value)
        {
            value = default(T);
            if (field == null)
            {
                ModLog.LogWarning2(StringTable.CachedText308() + label);
                return false;
            }
            try
            {
                object raw = field.GetValue(target);
                // A null value counts as a successful read with value left at default, so callers
                // must check for null themselves.
                if (raw == null) return true;
                if (raw is T typed)
                {
                    value = typed;
                    return true;
                }
                // The logged message names the actual runtime type, to show how the field's
                // contents differ from the expected T.
                ModLog.LogWarning2($"{StringTable.CachedText309()}{label}{StringTable.CachedText226()}{raw.GetType().FullName}");
                return false;
            }
            catch (Exception ex)
            {
                ModLog.LogWarning2(string.Format(StringTable.CachedText310(), label, ex));
                return false;
            }
        }

        /// <summary>
        /// Registers the reroll listener only in altar mode. It stays registered until
        /// OnMemorySubScreenClosed or OnAltarHopeUiClosed removes it.
        /// </summary>
        public static void OnMemorySubScreenOpened(AltarMemorySubScreenBhv memorySubScreen)
        {
            if (memorySubScreen == null || GameModeMgr.CurrentMode != GameModeType.ALTAR_OF_HOPE) return;
            activeMemorySubScreen = memorySubScreen;
            AddOfferShuffleListener();
            ModLog.LogNotice(StringTable.CachedText311());
        }

        private static void AddOfferShuffleListener()
        {
            if (offerShuffleListenerAdded) return;
            // Without an input system there is nothing to listen to. The flag stays false, so a
            // later open tries to register again.
            if (!SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false))
            {
                ModLog.LogWarning2(StringTable.CachedText312());
                ScreenReaderService.Say(Loc.Get(StringTable.CachedText176()));
                return;
            }
            // The delegate is created once and cached, so AddListener and RemoveListener always
            // receive the same instance.
            InputSystemBhv.AddListener(StringTable.CachedText313(), CachedHandlers.InputDelegate ?? (CachedHandlers.InputDelegate = OnOfferShuffleInput));
            offerShuffleListenerAdded = true;
            ModLog.LogNotice(StringTable.CachedText314());
        }

        private static void RemoveOfferShuffleListener()
        {
            if (!offerShuffleListenerAdded) return;
            // When the input system is already gone, the removal is only logged. The flag is still
            // cleared, so a later open registers again.
            if (SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false)) InputSystemBhv.RemoveListener(StringTable.CachedText313(), CachedHandlers.InputDelegate ?? (CachedHandlers.InputDelegate = OnOfferShuffleInput));
            else ModLog.LogWarning2(StringTable.CachedText315());
            offerShuffleListenerAdded = false;
            ModLog.LogNotice(StringTable.CachedText316());
        }

        private static void OnOfferShuffleInput(string action, InputActionDelegateValues values)
        {
            // Acts only while a memory sub-screen is recorded, the altar mode is current and the
            // keyboard/mouse device is active. A callback with neither the started nor the
            // canceled flag set returns early.
            if (activeMemorySubScreen == null || GameModeMgr.CurrentMode != GameModeType.ALTAR_OF_HOPE || !SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) || SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.KeyboardMouse || (!values.m_started && !values.m_canceled)) return;
            if (EventSystem.current == null)
            {
                ModLog.LogWarning2(StringTable.CachedText317());
                ScreenReaderService.Say(Loc.Get(StringTable.CachedText176()));
                return;
            }
            GameObject selected = EventSystem.current.currentSelectedGameObject;
            // Reroll works on the offer that has keyboard focus. With no focus, a non-offer
            // focused, or an offer that cannot reroll, the press is ignored without a message.
            AltarMemoryBhv memory = selected != null ? selected.GetComponent<AltarMemoryBhv>() : null;
            // A release goes to the offer that was held, even if focus has moved or it can no
            // longer reroll.
            if (values.m_canceled && heldRerollMemory != null) memory = heldRerollMemory;
            else if (memory == null || !memory.CanReroll) return;
            // Example: a press on offer A marks A held and records it, and focus then moves to
            // offer B. On release, heldRerollMemory is A, so A is released and the record is
            // cleared. A release with nothing recorded goes to the focused offer only if that
            // offer can reroll.
            if (values.m_started)
            {
                memory.SetRerollHeld(true);
                heldRerollMemory = memory;
                ModLog.LogLabeled(StringTable.CachedText313(), StringTable.CachedText318());
            }
            else if (values.m_canceled)
            {
                memory.SetRerollHeld(false);
                heldRerollMemory = null;
                ModLog.LogLabeled(StringTable.CachedText313(), StringTable.CachedText319());
            }
        }

        public static void OnSubScreenElementOpened(SubScreenElementBhv element)
        {
            // Runs only in altar mode. An element with no OnOpened event is logged and skipped,
            // because its open could never be handled.
            if (element == null || GameModeMgr.CurrentMode != GameModeType.ALTAR_OF_HOPE) return;
            if (element.OnOpened == null)
            {
                ModLog.LogWarning2(StringTable.CachedText320());
                return;
            }
            // Removes any earlier registration of the same cached listener before adding it, so
            // repeated opens of one element keep a single subscription.
            element.OnOpened.RemoveListener(CachedHandlers.OpenedListener ?? (CachedHandlers.OpenedListener = OnScreenOpenedHandler));
            element.OnOpened.AddListener(CachedHandlers.OpenedListener ?? (CachedHandlers.OpenedListener = OnScreenOpenedHandler));
            ModLog.LogNotice($"{StringTable.CachedText321()}{GetPath(element.transform)}");
        }

        public static void OnScreenOpenedHandler(UiScreenBhv screen)
        {
            if (screen == null) return;
            // Unsubscribes itself first, so each registration handles exactly one open, and the
            // next open must register again through OnSubScreenElementOpened.
            if (screen.OnOpened != null) screen.OnOpened.RemoveListener(CachedHandlers.OpenedListener ?? (CachedHandlers.OpenedListener = OnScreenOpenedHandler));
            SubScreenElementBhv element = screen as SubScreenElementBhv;
            if (element == null) return;
            // Navigation is wired before focus moves, so the first focused control already has its
            // links. The header is spoken last. The two casts leave null for elements that are not
            // memory sub-screens, and the memory steps then return at once.
            SetUpMemoryOfferNavigation(element as AltarMemorySubScreenBhv);
            AltarNavigation.SetUpItemScreen(element);
            FocusSubScreenElement(element);
            AnnounceMemoryHeader(element as AltarMemorySubScreenBhv);
        }

        public static void FocusSubScreenElement(SubScreenElementBhv element)
        {
            // Moves focus only in altar mode with the keyboard/mouse device active. Mouse and
            // gamepad selection is left alone.
            if (element == null || GameModeMgr.CurrentMode != GameModeType.ALTAR_OF_HOPE || !SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) || SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.KeyboardMouse) return;
            if (EventSystem.current == null)
            {
                ModLog.LogWarning2(StringTable.CachedText322());
                return;
            }
            GameObject selected = EventSystem.current.currentSelectedGameObject;
            // A selection already inside this element is kept, so reopening or refreshing does not
            // pull focus back to the default control.
            if (selected != null && selected.transform.IsChildOf(element.transform)) return;
            Selectable target = FindDefaultSelectable(element);
            if (target == null)
            {
                ModLog.LogWarning2(StringTable.CachedText323());
                return;
            }
            // If no usable control is found, focus is left as it was and only a warning is logged.
            EventSystem.current.SetSelectedGameObject(target.gameObject);
            ModLog.LogNotice(StringTable.CachedText324() + GetPath(target.transform));
        }

        private static void SetUpMemoryOfferNavigation(AltarMemorySubScreenBhv memorySubScreen)
        {
            if (memorySubScreen == null || !SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) || SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.KeyboardMouse) return;
            // Inactive children are included in the search, but IsUsable later drops any that are
            // inactive, disabled or not interactable.
            Selectable[] selectables = memorySubScreen.GetComponentsInChildren<Selectable>(true);
            List<Selectable> ordered = new List<Selectable>();
            for (int i = 0; i < selectables.Length; i++)
            {
                Selectable selectable = selectables[i];
                if (IsUsable(selectable) && selectable.GetComponentInParent<AltarMemoryBhv>(true) != null) ordered.Add(selectable);
            }
            // Offers are collected first and counted before the progress-track controls are added.
            // For example, three offers and two milestone buttons give a cycle of five, logged as
            // 3 and 5.
            int offerCount = ordered.Count;
            // With no usable offers, the existing navigation is left unchanged.
            if (offerCount == 0)
            {
                ModLog.LogNotice(StringTable.CachedText325());
                return;
            }
            for (int i = 0; i < selectables.Length; i++)
            {
                Selectable selectable = selectables[i];
                // Skips controls that are already in the list, so a control that sits inside an
                // offer and a track is not added twice.
                if (!IsUsable(selectable) || ordered.Contains(selectable)) continue;
                if (selectable.GetComponentInParent<ProgressTrackMilestoneBhv>(true) != null || selectable.GetComponentInParent<AltarProgressTrackBaseBhv>(true) != null) ordered.Add(selectable);
            }
            // Links the ordered list in a loop, so moving past the last track control returns to
            // the first offer.
            SelectableNavigation.SetCircularNavigation(ordered, StringTable.CachedText326(), false);
            ModLog.LogNotice(string.Format(StringTable.CachedText327(), offerCount, ordered.Count));
        }

        public static void OnMemorySelectionPanelOpened(AltarMemorySelectionPanelBhv panel)
        {
            // Runs only in altar mode with the keyboard/mouse device active. Each failure below is
            // both logged and spoken, so the user hears that focus could not be set.
            if (panel == null || GameModeMgr.CurrentMode != GameModeType.ALTAR_OF_HOPE || !SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) || SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.KeyboardMouse) return;
            if (EventSystem.current == null)
            {
                ModLog.LogError2(StringTable.CachedText328());
                ScreenReaderService.Say(Loc.Get(StringTable.CachedText176()));
                return;
            }
            Selectable[] selectables = panel.GetComponentsInChildren<Selectable>(true);
            List<Selectable> options = new List<Selectable>();
            for (int i = 0; i < selectables.Length; i++)
            {
                Selectable selectable = selectables[i];
                if (IsUsable(selectable) && selectable.GetComponentInParent<AltarSelectMemoryBhv>(true) != null) options.Add(selectable);
            }
            if (options.Count == 0)
            {
                ModLog.LogWarning2(StringTable.CachedText329());
                ScreenReaderService.Say(Loc.Get(StringTable.CachedText176()));
                return;
            }
            // Only options inside AltarSelectMemoryBhv are linked, in hierarchy order, and the
            // first of them receives the initial focus.
            SelectableNavigation.SetCircularNavigation(options, StringTable.CachedText330(), false);
            // The select step is started as a coroutine on the panel, so it runs within the
            // panel's lifetime, and Unity stops it if the panel's object is deactivated.
            panel.StartCoroutine(CommonUiBhv.WaitThenSelect(options[0].gameObject));
            ModLog.LogNotice(string.Format(StringTable.CachedText331(), options.Count));
        }

        public static void OnMemoryFocused(AltarMemoryBhv memory)
        {
            if (memory == null || GameModeMgr.CurrentMode != GameModeType.ALTAR_OF_HOPE || !SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) || SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.KeyboardMouse) return;
            if (EventSystem.current == null)
            {
                ModLog.LogError2(StringTable.CachedText332());
                ScreenReaderService.Say(Loc.Get(StringTable.CachedText176()));
                return;
            }
            // Acts only when nothing is selected, so it never overrides an existing keyboard
            // selection.
            if (EventSystem.current.currentSelectedGameObject != null) return;
            if (!IsUsable(memory.GetComponent<Selectable>()))
            {
                ModLog.LogWarning2(StringTable.CachedText333());
                ScreenReaderService.Say(Loc.Get(StringTable.CachedText176()));
                return;
            }
            EventSystem.current.SetSelectedGameObject(memory.gameObject);
            ModLog.LogNotice($"{StringTable.CachedText334()}{GetPath(memory.transform)}");
        }

        private static void AnnounceMemoryHeader(AltarMemorySubScreenBhv memorySubScreen)
        {
            if (memorySubScreen == null) return;
            string header = ReadMemoryHeader(memorySubScreen);
            // A missing or blank header is skipped silently, so nothing is spoken for memory
            // screens without one.
            if (string.IsNullOrWhiteSpace(header)) return;
            ModLog.LogNotice(StringTable.CachedText335() + header + StringTable.CachedText252());
            ScreenReaderService.Say(header);
        }

        private static string ReadMemoryHeader(AltarMemorySubScreenBhv memorySubScreen)
        {
            // Returns an empty string for every failure: a missing handle, a failed read, an
            // inactive header object, or a missing, disabled or blank text component.
            if (memorySubScreen == null) return string.Empty;
            if (HeaderTextField == null)
            {
                ModLog.LogWarning2(StringTable.CachedText336());
                return string.Empty;
            }
            GameObject header;
            TextMeshProUGUI headerText;
            try
            {
                // The field is read as a GameObject, and a value of any other type becomes null
                // through the as cast.
                header = HeaderTextField.GetValue(memorySubScreen) as GameObject;
            }
            catch (Exception ex)
            {
                ModLog.LogWarning2(string.Format(StringTable.CachedText337(), ex));
                return string.Empty;
            }
            if (header == null || !header.activeInHierarchy) return string.Empty;
            // Searches inactive children too, but the enabled check below rejects a text component
            // that is switched off.
            headerText = header.GetComponentInChildren<TextMeshProUGUI>(true);
            if (headerText == null || !headerText.enabled || string.IsNullOrWhiteSpace(headerText.text)) return string.Empty;
            // Only sanitized text is returned, and the same string is both logged and spoken.
            return TextSanitizer.ForLog(headerText.text);
        }

        public static void FocusCollectionSubscreen(AltarCollectionSubscreenBhv collectionScreen)
        {
            if (collectionScreen == null || GameModeMgr.CurrentMode != GameModeType.ALTAR_OF_HOPE || !SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) || SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.KeyboardMouse) return;
            if (EventSystem.current == null)
            {
                ModLog.LogWarning2(StringTable.CachedText338());
                return;
            }
            GameObject selected = EventSystem.current.currentSelectedGameObject;
            // As in FocusSubScreenElement, a selection already inside the collection screen is
            // kept.
            if (selected != null && selected.transform.IsChildOf(collectionScreen.transform)) return;
            // Reward items are tried before the general search, so the collection screen opens on
            // its first usable reward when it has one.
            Selectable target = FindCollectionDefaultSelectable(collectionScreen);
            if (target == null)
            {
                ModLog.LogWarning2(StringTable.CachedText339());
                return;
            }
            EventSystem.current.SetSelectedGameObject(target.gameObject);
            ModLog.LogNotice($"{StringTable.CachedText340()}{GetPath(target.transform)}");
        }

        public static void OnMemorySubScreenClosed(AltarMemorySubScreenBhv memorySubScreen)
        {
            // Only the recorded memory sub-screen can clear the state, so a different instance
            // closing later leaves the listener in place.
            if (memorySubScreen == null || activeMemorySubScreen != memorySubScreen) return;
            RemoveOfferShuffleListener();
            activeMemorySubScreen = null;
            ModLog.LogNotice(StringTable.CachedText341());
        }

        public static void OnSubScreenContentChanged(SubScreenCollectionBhv collection, ISubscreenContent content, bool shown)
        {
            // Only shown content in altar mode is handled. Hide events and nulls return before any
            // state changes.
            if (!shown || collection == null || content == null || GameModeMgr.CurrentMode != GameModeType.ALTAR_OF_HOPE) return;
            OnSubScreenCollectionOpened(collection);
            string name = TextSanitizer.ForLog(content.GetScreenName());
            if (string.IsNullOrWhiteSpace(name))
            {
                ModLog.LogWarning2(StringTable.CachedText342());
                return;
            }
            // Example: showing A, then B, then B again sets the name each time but speaks only A
            // and then B. After the altar UI closes, the first name is spoken again.
            currentSubScreenName = name;
            if (name == lastAnnouncedSubScreenName) return;
            lastAnnouncedSubScreenName = name;
            ModLog.LogNotice(StringTable.CachedText343() + name);
            ScreenReaderService.Say(name);
        }

        public static bool TryCycleSubScreen(AltarKeyboardCycleDirection direction)
        {
            if (direction == AltarKeyboardCycleDirection.None || GameModeMgr.CurrentMode != GameModeType.ALTAR_OF_HOPE) return false;
            SubScreenCollectionBhv collection = activeCollection;
            if (collection == null || collection.gameObject == null || !collection.gameObject.activeInHierarchy)
            {
                ModLog.LogWarning2(StringTable.CachedText344());
                ScreenReaderService.Say(Loc.Get(StringTable.CachedText176()));
                return false;
            }
            if (CycleSubScreenMethod == null)
            {
                ModLog.LogError2(StringTable.CachedText345());
                ScreenReaderService.Say(Loc.Get(StringTable.CachedText176()));
                return false;
            }
            // Previous maps to -1 and every other non-None direction maps to +1. The step is
            // passed through unchanged to the game's cycling method.
            int step = direction == AltarKeyboardCycleDirection.Previous ? -1 : 1;
            try
            {
                // An exception thrown inside the invoked method reaches this code wrapped in a
                // TargetInvocationException. The catch below logs it, speaks a failure and returns
                // false.
                CycleSubScreenMethod.Invoke(collection, new object[] { step });
                ModLog.LogLabeled(direction.ToString(), string.Format(StringTable.CachedText346(), step));
                return true;
            }
            catch (Exception ex)
            {
                ModLog.LogError2(string.Format(StringTable.CachedText347(), step, ex));
                ScreenReaderService.Say(Loc.Get(StringTable.CachedText176()));
                return false;
            }
        }

        public static bool TrySimulateEmbarkPress()
        {
            if (GameModeMgr.CurrentMode != GameModeType.ALTAR_OF_HOPE) return false;
            AltarOfHopeUiBhv altarUi = activeAltarUi;
            if (altarUi == null || altarUi.gameObject == null || !altarUi.gameObject.activeInHierarchy)
            {
                ModLog.LogWarning2(StringTable.CachedText348());
                ScreenReaderService.Say(Loc.Get(StringTable.CachedText176()));
                return false;
            }
            if (OnInputMethod == null)
            {
                ModLog.LogError2(StringTable.CachedText349());
                ScreenReaderService.Say(Loc.Get(StringTable.CachedText176()));
                return false;
            }
            try
            {
                // Builds a matching pair of input values, the first with the started flag and
                // value 1 and the second with the canceled flag and value 0, so the handler sees a
                // full press.
                InputActionDelegateValues pressed = new InputActionDelegateValues(true, false, false, 1f, StringTable.CachedText350());
                InputActionDelegateValues released = new InputActionDelegateValues(false, true, false, 0f, StringTable.CachedText350());
                // The press is sent before the release, both synchronously and in the same frame.
                // Reversing them would deliver a release with no press before it.
                OnInputMethod.Invoke(altarUi, new object[] { StringTable.CachedText351(), pressed });
                OnInputMethod.Invoke(altarUi, new object[] { StringTable.CachedText351(), released });
                ModLog.LogLabeled(StringTable.CachedText352(), StringTable.CachedText353());
                return true;
            }
            catch (Exception ex)
            {
                ModLog.LogError2(string.Format(StringTable.CachedText354(), ex));
                ScreenReaderService.Say(Loc.Get(StringTable.CachedText176()));
                return false;
            }
        }

        public static bool SetEmbarkHeld(bool held)
        {
            if (GameModeMgr.CurrentMode != GameModeType.ALTAR_OF_HOPE) return false;
            AltarOfHopeUiBhv altarUi = activeAltarUi;
            if (altarUi == null || altarUi.gameObject == null || !altarUi.gameObject.activeInHierarchy)
            {
                ModLog.LogWarning2(StringTable.CachedText355());
                ScreenReaderService.Say(Loc.Get(StringTable.CachedText176()));
                return false;
            }
            // Unlike TrySimulateEmbarkPress, this calls the UI directly and sets the held state,
            // so the caller must send a matching false later to let go.
            altarUi.SetInputEmbarkHeld(held);
            ModLog.LogLabeled(StringTable.CachedText352(), string.Format(StringTable.CachedText356(), held));
            return true;
        }

        public static void FocusAltarHopeButton(AltarOfHopeUiBhv altarUi)
        {
            // Unlike the sub-screen focus methods, this moves focus to the prompt even when
            // something is already selected.
            if (altarUi == null || GameModeMgr.CurrentMode != GameModeType.ALTAR_OF_HOPE || !SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) || SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.KeyboardMouse) return;
            GameObject prompt = GetDefaultPrompt(altarUi);
            if (prompt == null)
            {
                ModLog.LogWarning2(StringTable.CachedText357());
                return;
            }
            if (EventSystem.current == null)
            {
                ModLog.LogWarning2(StringTable.CachedText358());
                return;
            }
            EventSystem.current.SetSelectedGameObject(prompt);
            ModLog.LogNotice(StringTable.CachedText359() + GetPath(prompt.transform));
        }

        private static GameObject GetDefaultPrompt(AltarOfHopeUiBhv altarUi)
        {
            // The intro prompt is used only when the altar singleton exists and reports IsIntro.
            // Otherwise, including when no altar instance exists, the default prompt is used.
            FieldInfo promptField = SingletonMonoBehaviour<AltarOfHopeBhv>.HasInstance(false) && SingletonMonoBehaviour<AltarOfHopeBhv>.Instance.IsIntro ? IntroPromptField : DefaultPromptField;
            if (promptField == null)
            {
                ModLog.LogError2(StringTable.CachedText360());
                return null;
            }
            try
            {
                // A value that is not a GameObject becomes null, and the caller then logs the
                // prompt as missing.
                return promptField.GetValue(altarUi) as GameObject;
            }
            catch (Exception ex)
            {
                ModLog.LogError2(string.Format(StringTable.CachedText361(), ex));
                return null;
            }
        }

        private static Selectable FindDefaultSelectable(SubScreenElementBhv element)
        {
            // The preferred categories are tried first. The loop below only runs when none of them
            // has a usable control.
            Selectable preferred = FindPreferredSelectable(element);
            if (preferred != null) return preferred;
            Selectable[] selectables = element.GetComponentsInChildren<Selectable>(true);
            Selectable first = null;
            for (int i = 0; i < selectables.Length; i++)
            {
                Selectable selectable = selectables[i];
                if (!IsUsable(selectable)) continue;
                // Remembers the first usable control in hierarchy order as the final fallback. The
                // result is null when nothing is usable.
                if (first == null) first = selectable;
                if (selectable.GetComponentInParent<ProgressTrackMilestoneBhv>(true) != null) return selectable;
            }
            return first;
        }

        private static Selectable FindPreferredSelectable(SubScreenElementBhv element)
        {
            // Categories are tried in priority order: offer, milestone, reward button, options
            // item, then track base. Each filter delegate is created once and cached on first use.
            Selectable found = FindSelectable(element, SelectableFilters.AltarMemoryFilter ?? (SelectableFilters.AltarMemoryFilter = SelectableFilters.Instance.IsInsideAltarMemory));
            if (found != null) return found;
            found = FindSelectable(element, SelectableFilters.ProgressTrackFilter ?? (SelectableFilters.ProgressTrackFilter = SelectableFilters.Instance.IsInsideProgressTrackMilestone));
            if (found != null) return found;
            found = FindSelectable(element, SelectableFilters.RewardButtonFilter ?? (SelectableFilters.RewardButtonFilter = SelectableFilters.Instance.IsInsideRewardButton));
            if (found != null) return found;
            found = FindSelectable(element, SelectableFilters.OptionsItemFilter ?? (SelectableFilters.OptionsItemFilter = SelectableFilters.Instance.IsInsideOptionsItem));
            if (found != null) return found;
            return FindSelectable(element, SelectableFilters.ProgressTrackBaseFilter ?? (SelectableFilters.ProgressTrackBaseFilter = SelectableFilters.Instance.IsInsideProgressTrackBase));
        }

        private static Selectable FindSelectable(SubScreenElementBhv element, System.Func<Selectable, bool> filter)
        {
            // Returns the first usable control that passes the filter, in the order
            // GetComponentsInChildren returns them, which includes the element's own object.
            Selectable[] selectables = element.GetComponentsInChildren<Selectable>(true);
            for (int i = 0; i < selectables.Length; i++)
            {
                Selectable selectable = selectables[i];
                if (IsUsable(selectable) && filter(selectable)) return selectable;
            }
            return null;
        }

        private static Selectable FindCollectionDefaultSelectable(AltarCollectionSubscreenBhv collectionScreen)
        {
            UninteractableRewardItemBhv[] rewards = collectionScreen.GetComponentsInChildren<UninteractableRewardItemBhv>(true);
            for (int i = 0; i < rewards.Length; i++)
            {
                // Null entries and rewards without a usable child control are skipped. If none
                // qualify, the general element search decides.
                Selectable selectable = rewards[i] == null ? null : rewards[i].GetComponentInChildren<Selectable>(true);
                if (IsUsable(selectable)) return selectable;
            }
            return FindDefaultSelectable(collectionScreen);
        }

        private static bool IsUsable(Selectable selectable)
        {
            // A control counts as usable only when it exists, is enabled, is active in the
            // hierarchy and is interactable.
            return selectable != null && selectable.enabled && selectable.gameObject.activeInHierarchy && selectable.IsInteractable();
        }

        private static string GetPath(Transform transform)
        {
            if (transform == null) return StringTable.CachedText289();
            string path = transform.name;
            // Builds the path from the leaf upward by prepending each parent name. For example,
            // Button under Panel under Canvas yields Canvas, Panel and Button joined by the
            // separator text.
            for (Transform parent = transform.parent; parent != null; parent = parent.parent) path = parent.name + StringTable.CachedText362() + path;
            return path;
        }

        [Serializable]
        private sealed class SelectableFilters
        {
            /// <summary>
            /// A single shared instance supplies the filter methods, and the static fields cache
            /// delegates bound to it.
            /// </summary>
            public static readonly SelectableFilters Instance = new SelectableFilters();
            public static Func<Selectable, bool> AltarMemoryFilter;
            public static Func<Selectable, bool> ProgressTrackFilter;
            public static Func<Selectable, bool> RewardButtonFilter;
            public static Func<Selectable, bool> OptionsItemFilter;
            public static Func<Selectable, bool> ProgressTrackBaseFilter;

            public SelectableFilters() { }
            /// <summary>
            /// GetComponentInParent checks the selectable's own object and then its ancestors,
            /// inactive ones included, so a control is inside a category when it or any ancestor
            /// carries that component.
            /// </summary>
            internal bool IsInsideAltarMemory(Selectable selectable) => selectable.GetComponentInParent<AltarMemoryBhv>(true) != null;
            internal bool IsInsideProgressTrackMilestone(Selectable selectable) => selectable.GetComponentInParent<ProgressTrackMilestoneBhv>(true) != null;
            internal bool IsInsideRewardButton(Selectable selectable) => selectable.GetComponentInParent<AltarItemRewardButtonBhv>(true) != null;
            internal bool IsInsideOptionsItem(Selectable selectable) => selectable.GetComponentInParent<Assets.Code.UI.Options.OptionsItemBhv>(true) != null;
            internal bool IsInsideProgressTrackBase(Selectable selectable) => selectable.GetComponentInParent<AltarProgressTrackBaseBhv>(true) != null;
        }

        private static class CachedHandlers
        {
            /// <summary>
            /// The delegates are created lazily and reused, so the same instances are always added
            /// and removed.
            /// </summary>
            public static InputActionDelegate InputDelegate;
            public static LightweightListener<UiScreenBhv> OpenedListener;
        }
    }
}
