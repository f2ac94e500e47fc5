/*
 * Gives keyboard users control and speech on the inn upgrade-skills screen. Activate and
 * Deactivate register the skill-upgrade-executed listener, which re-reads the focused button
 * through SkillSpeech. BeginScreen and EndScreen bind the single tracked screen in s_instance and
 * add or remove an input-device-change listener. While the keyboard is active, AdoptScreen takes
 * the screen's usable skill buttons in SkillButtonIndex order, saves their navigation in
 * s_preservedNavigation, makes it circular and records them in s_activeSelectables. ClearOwnership
 * restores that navigation and forgets the buttons. The public actions run only while the tracked
 * screen is open and topmost, and hero stepping calls private screen methods by reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using AltarAccessibility;
using App.Text;
using Assets.Code.Actor;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Library;
using Assets.Code.Run;
using Assets.Code.Skill;
using Assets.Code.Skill.Events;
using Assets.Code.UI;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Unlock;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.UI;
using Diagnostics;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace KingdomAccessibility
{
    internal static class UpgradeScreenReader
    {
        private const int ActiveInputDeviceBindingPriority = -1000;

        /// <summary>
        /// Private screen handlers are looked up by name with a (string, InputActionDelegateValues)
        /// signature. InvokeUpgradeAction uses s_adjustMethod for Forward and s_stepMethod
        /// otherwise, and checks for null before calling either.
        /// </summary>
        private static readonly MethodInfo s_adjustMethod = AccessTools.Method(
            typeof(InnUpgradeSkillsBhv),
            StringTable.OS(),
            new Type[] { typeof(string), typeof(InputActionDelegateValues) });

        private static readonly MethodInfo s_stepMethod = AccessTools.Method(
            typeof(InnUpgradeSkillsBhv),
            StringTable.Os(),
            new Type[] { typeof(string), typeof(InputActionDelegateValues) });

        /// <summary>
        /// Holds each selectable's navigation from before circular navigation replaced it.
        /// PreserveNavigation never overwrites an existing entry, so re-adopting cannot save the
        /// circular settings over the originals.
        /// </summary>
        private static readonly Dictionary<Selectable, Navigation> s_preservedNavigation
            = new Dictionary<Selectable, Navigation>();

        /// <summary>
        /// Holds the selectables currently owned. IsOurSelectable and FocusResultingSkillGrid read
        /// it, and ClearOwnership empties it.
        /// </summary>
        private static readonly List<Selectable> s_activeSelectables
            = new List<Selectable>();

        /// <summary>
        /// Guards Activate and Deactivate against registering or removing the upgrade listener
        /// twice.
        /// </summary>
        private static bool s_isRunning;
        private static InnUpgradeSkillsBhv s_instance;
        /// <summary>
        /// Lets ReleaseScreen remove the device listener only when BeginScreen actually added it.
        /// </summary>
        private static bool s_hasActiveInputDeviceListener;

        /// <summary>
        /// Calling this again while running does nothing, so the listener is registered once.
        /// </summary>
        public static void Activate()
        {
            if (s_isRunning)
            {
                return;
            }

            EventManager.AddListener<EventSkillUpgradeExecuted>(OnSkillUpgradeExecuted);
            s_isRunning = true;
            ModLog.LogNotice(StringTable.WL());
        }

        /// <summary>
        /// Releases any tracked screen even if Activate was never called.
        /// </summary>
        public static void Deactivate()
        {
            if (s_isRunning)
            {
                EventManager.RemoveListener<EventSkillUpgradeExecuted>(OnSkillUpgradeExecuted);
            }

            ReleaseScreen(StringTable.Wl());
            s_isRunning = false;
            ModLog.LogNotice(StringTable.WM());
        }

        /// <summary>
        /// A different screen first releases the previous one, restoring its navigation and
        /// removing its listener, and then registers the device listener for the new screen.
        /// Repeating the call for the same screen skips re-registration. Navigation is adopted only
        /// while the keyboard is active; otherwise OnActiveInputDeviceChanged adopts it later.
        /// </summary>
        public static void BeginScreen(InnUpgradeSkillsBhv screen)
        {
            if (screen == null || !screen.gameObject.activeInHierarchy)
            {
                return;
            }

            if (!ReferenceEquals(s_instance, screen))
            {
                ReleaseScreen(StringTable.Wm());
                s_instance = screen;
                EventManager.AddListener<EventActiveInputDeviceChanged>(
                    OnActiveInputDeviceChanged,
                    false,
                    ActiveInputDeviceBindingPriority);
                s_hasActiveInputDeviceListener = true;
            }

            if (!SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false)
                || SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.Keyboard
                || EventSystem.current == null)
            {
                return;
            }

            AdoptScreen(screen, StringTable.uX(), ensureSelectableSelected: true, forceFocus: false);
        }

        /// <summary>
        /// Fails unless the screen is the tracked one, open and topmost, the keyboard is active and
        /// an EventSystem exists. Any previous ownership is always cleared first. It fails when no
        /// buttons or usable selectables are found, or when circular navigation does not cover
        /// every selectable. When ensureSelectableSelected is false it only takes ownership and
        /// leaves the selection untouched.
        /// </summary>
        private static bool AdoptScreen(
            InnUpgradeSkillsBhv screen,
            string reason,
            bool ensureSelectableSelected = true,
            bool forceFocus = false)
        {
            if (screen == null || !ReferenceEquals(s_instance, screen) || !IsUpgradeManagementScreen()
                || !SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false)
                || SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.Keyboard
                || EventSystem.current == null)
            {
                return false;
            }

            ClearOwnership(StringTable.Text551() + reason);

            UpgradeSkillButton[] skillButtons = screen.GetComponentsInChildren<UpgradeSkillButton>(true);
            if (skillButtons.Length == 0)
            {
                ModLog.LogNotice(StringTable.WN() + reason);
                return false;
            }

            List<Selectable> scopedSelectables = CollectStableSkillSelectables(skillButtons);
            if (scopedSelectables.Count == 0)
            {
                ModLog.LogNotice(StringTable.Wn() + reason);
                return false;
            }

            PreserveNavigation(scopedSelectables);

            int disabledCount = SelectableNavigation.SetCircularNavigation(
                scopedSelectables, StringTable.WO() + reason, false);
            // The returned count must equal the number of selectables. Otherwise the saved
            // navigation is restored, so the buttons are not left partly circular.
            if (disabledCount != scopedSelectables.Count)
            {
                ClearOwnership(StringTable.VJ() + reason);
                return false;
            }

            s_activeSelectables.AddRange(scopedSelectables);

            ModLog.LogNotice(string.Format(StringTable.Wo(), reason, disabledCount));

            if (!ensureSelectableSelected)
            {
                return true;
            }

            GameObject selectedObject = EventSystem.current.currentSelectedGameObject;
            // The current selection is kept if it lies inside an owned button, or, with
            // forceFocus, anywhere inside the screen. Otherwise the lowest-index button is
            // selected.
            if (IsOurSelectable(selectedObject)
                || (forceFocus && selectedObject != null
                    && (selectedObject.transform == screen.transform
                        || selectedObject.transform.IsChildOf(screen.transform))))
            {
                return true;
            }

            Selectable firstSelectable = scopedSelectables[0];
            EventSystem.current.SetSelectedGameObject(firstSelectable.gameObject);
            ModLog.LogNotice(
                StringTable.WP() + reason + StringTable.CachedText261()
                + AltarAccessibility.TransformPaths.GetPath(firstSelectable.transform));
            return true;
        }

        /// <summary>
        /// Calls for a screen that is not tracked are ignored, so they cannot release the current
        /// screen.
        /// </summary>
        public static void EndScreen(InnUpgradeSkillsBhv screen)
        {
            if (ReferenceEquals(s_instance, screen))
            {
                ReleaseScreen(StringTable.Text521());
            }
        }

        /// <summary>
        /// Returns false when the screen is not active, so the caller can handle the key another
        /// way, and true once something has been spoken. The remaining points are the
        /// HERO_UPGRADE_POINTS run value minus NumSelectedSkills; for example, 5 total with 2
        /// selected speaks 3.
        /// </summary>
        public static bool AnnounceUpgradePoints()
        {
            if (!IsUpgradeManagementScreen())
            {
                return false;
            }

            if (!Singleton<GameTypeMgr>.HasInstance() || Singleton<GameTypeMgr>.Instance.RunValues == null)
            {
                ModLog.LogWarning2(StringTable.Wp());
                ScreenReaderService.Say(Loc.Get(StringTable.WQ()));
                return true;
            }

            int totalPoints = (int)Singleton<GameTypeMgr>.Instance.RunValues.GetValue(
                RunValueType.HERO_UPGRADE_POINTS);
            int spentPoints = s_instance.NumSelectedSkills;
            int remainingPoints = totalPoints - spentPoints;

            ModLog.LogLabeled(
                StringTable.OY(),
                string.Format(
                    StringTable.Wq(),
                    totalPoints,
                    spentPoints,
                    remainingPoints));
            ScreenReaderService.Say(Loc.Get(StringTable.WR(), remainingPoints));
            return true;
        }

        /// <summary>
        /// Returns false when it does not apply: no direction, the screen not topmost, or a device
        /// other than the keyboard. Once it applies it returns true even on failure, after speaking
        /// the generic Text476 message.
        /// </summary>
        public static bool InvokeUpgradeAction(HeroStepDirection direction)
        {
            if (direction == HeroStepDirection.None || !IsUpgradeManagementScreen()
                || !SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false)
                || SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.Keyboard)
            {
                return false;
            }

            if (EventSystem.current == null)
            {
                ModLog.LogError2(StringTable.Wr());
                ScreenReaderService.Say(Loc.Get(StringTable.Text476()));
                return true;
            }

            MethodInfo method = direction == HeroStepDirection.Forward ? s_adjustMethod : s_stepMethod;
            if (method == null)
            {
                ModLog.LogError2(string.Format(StringTable.WS(), direction));
                ScreenReaderService.Say(Loc.Get(StringTable.Text476()));
                return true;
            }

            string actionId = direction == HeroStepDirection.Forward ? StringTable.Text567() : StringTable.Text566();
            // These values are passed to the private handler together with the action id, in place
            // of real input.
            InputActionDelegateValues inputValues = new InputActionDelegateValues(true, false, false, 1.0f, StringTable.CachedText350());

            try
            {
                method.Invoke(s_instance, new object[] { actionId, inputValues });
            }
            catch (Exception exception)
            {
                ModLog.LogError2(string.Format(StringTable.Ws(), direction, exception));
                ScreenReaderService.Say(Loc.Get(StringTable.Text476()));
                return true;
            }

            // ActiveActorGuid is read after the call, so the hero announced is the one the screen
            // switched to.
            uint heroGuid = s_instance.ActiveActorGuid;
            ModLog.LogLabeled(
                direction == HeroStepDirection.Forward ? StringTable.oA() : StringTable.Oz(),
                string.Format(StringTable.WT(), direction, heroGuid));
            AnnounceHeroByGuid(heroGuid);
            // After the hero changes, the skill grid is re-adopted and focus moves to its first
            // button.
            FocusResultingSkillGrid();
            return true;
        }

        /// <summary>
        /// Returns true only for a performed input on the party browser inside the tracked screen.
        /// It logs the input and speaks nothing.
        /// </summary>
        public static bool AnnouncePartyBrowser(
            PartyBrowserBhv browser,
            string ownerName,
            InputActionDelegateValues inputValues)
        {
            if (!inputValues.m_performed || browser == null || !IsUpgradeManagementScreen()
                || !SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false)
                || SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.Keyboard)
            {
                return false;
            }

            PartyBrowserBhv screenBrowser = s_instance.GetComponentInChildren<PartyBrowserBhv>(true);
            if (!ReferenceEquals(screenBrowser, browser))
            {
                return false;
            }

            ModLog.LogLabeled(ownerName, StringTable.Wt());
            return true;
        }

        /// <summary>
        /// The tracked screen must be active, in the Open state, and the topmost entry on the
        /// screen stack. The public actions use this check as their gate.
        /// </summary>
        private static bool IsUpgradeManagementScreen()
        {
            if (s_instance == null || !s_instance.gameObject.activeInHierarchy
                || s_instance.ScreenState != UiScreenState.Open
                || !SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false))
            {
                return false;
            }

            ScreenStackBhv.ScreenOrderItem topScreen =
                SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostScreenInstance();
            return topScreen != null && topScreen.m_screenObj == s_instance.gameObject;
        }

        /// <summary>
        /// Adopts without selecting, clears the selection, then selects the first button through
        /// WaitThenSelect run on the screen's coroutine. Indexing [0] is valid because AdoptScreen
        /// returns true only after adding at least one selectable.
        /// </summary>
        private static void FocusResultingSkillGrid()
        {
            if (s_instance == null)
            {
                ModLog.LogError2(StringTable.WU());
                ScreenReaderService.Say(Loc.Get(StringTable.Text476()));
                return;
            }

            if (!AdoptScreen(s_instance, StringTable.tH(), ensureSelectableSelected: false, forceFocus: false))
            {
                ModLog.LogError2(StringTable.Wu());
                ScreenReaderService.Say(Loc.Get(StringTable.Text476()));
                return;
            }

            Selectable firstSelectable = s_activeSelectables[0];
            EventSystem.current.SetSelectedGameObject(null);
            s_instance.StartCoroutine(CommonUiBhv.WaitThenSelect(firstSelectable.gameObject));
            ModLog.LogNotice(StringTable.WV() + AltarAccessibility.TransformPaths.GetPath(firstSelectable.transform));
        }

        /// <summary>
        /// Leaving the keyboard hands navigation back to the game. Returning to it re-adopts with
        /// forceFocus, so focus already inside the screen stays where it is.
        /// </summary>
        private static void OnActiveInputDeviceChanged(EventActiveInputDeviceChanged eventData)
        {
            if (s_instance == null || eventData == null)
            {
                return;
            }

            if (eventData.m_inputDevice != InputSystemBhv.InputDevice.Keyboard)
            {
                ClearOwnership(StringTable.Text522());
                return;
            }

            AdoptScreen(s_instance, StringTable.Text523(), ensureSelectableSelected: true, forceFocus: true);
        }

        private static void PreserveNavigation(IList<Selectable> selectables)
        {
            for (int index = 0; index < selectables.Count; index++)
            {
                Selectable selectable = selectables[index];
                if (selectable != null && !s_preservedNavigation.ContainsKey(selectable))
                {
                    s_preservedNavigation.Add(selectable, selectable.navigation);
                }
            }
        }

        /// <summary>
        /// A match also counts child objects of an owned selectable, not just the selectable
        /// itself.
        /// </summary>
        private static bool IsOurSelectable(GameObject gameObject)
        {
            if (gameObject == null)
            {
                return false;
            }

            for (int index = 0; index < s_activeSelectables.Count; index++)
            {
                Selectable selectable = s_activeSelectables[index];
                if (selectable != null && (gameObject.transform == selectable.transform
                    || gameObject.transform.IsChildOf(selectable.transform)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Restores the saved navigation and forgets the owned list, but keeps s_instance and the
        /// device listener.
        /// </summary>
        private static void ClearOwnership(string reason)
        {
            SelectableNavigation.RestoreNavigation(s_preservedNavigation, StringTable.WO() + reason);
            s_activeSelectables.Clear();
        }

        /// <summary>
        /// Full teardown: ownership, the device listener and the tracked screen.
        /// </summary>
        private static void ReleaseScreen(string reason)
        {
            ClearOwnership(reason);

            if (s_hasActiveInputDeviceListener)
            {
                EventManager.RemoveListener<EventActiveInputDeviceChanged>(OnActiveInputDeviceChanged);
            }

            s_hasActiveInputDeviceListener = false;
            s_instance = null;
        }

        /// <summary>
        /// A guid of 0 or a missing actor library counts as failure. Success speaks the hero's name
        /// and class through CharacterSheetTargetSpeech.Build, and every failure is logged and
        /// spoken as the generic message.
        /// </summary>
        private static void AnnounceHeroByGuid(uint heroGuid)
        {
            if (heroGuid == 0
                || !SingletonMonoBehaviour<Library<uint, ActorInstance>>.HasInstance(false))
            {
                ModLog.LogError2(string.Format(StringTable.Wv(), heroGuid));
                ScreenReaderService.Say(Loc.Get(StringTable.Text476()));
                return;
            }

            ActorInstance heroInstance =
                SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(heroGuid);
            if (heroInstance == null)
            {
                ModLog.LogError2(string.Format(StringTable.WW(), heroGuid));
                ScreenReaderService.Say(Loc.Get(StringTable.Text476()));
                return;
            }

            string heroSpeech = CharacterSheetTargetSpeech.Build(
                heroInstance.ActorName,
                ActorDescription.GetClassName(heroInstance));
            if (string.IsNullOrWhiteSpace(heroSpeech))
            {
                ModLog.LogError2(string.Format(StringTable.Ww(), heroGuid));
                ScreenReaderService.Say(Loc.Get(StringTable.Text476()));
                return;
            }

            ModLog.LogNotice(string.Format(StringTable.WX(), heroGuid, heroSpeech));
            ScreenReaderService.Say(heroSpeech);
        }

        /// <summary>
        /// Skips null or inactive buttons, buttons with a negative SkillButtonIndex, and buttons
        /// whose Selectable is missing, disabled or not interactable. The rest are sorted by
        /// SkillButtonIndex, so focus order follows that index rather than hierarchy order.
        /// List.Sort is not stable, so buttons sharing an index may come out in either order.
        /// </summary>
        private static List<Selectable> CollectStableSkillSelectables(UpgradeSkillButton[] skillButtons)
        {
            List<SkillButtonEntry> orderedSelectables = new List<SkillButtonEntry>();
            for (int index = 0; index < skillButtons.Length; index++)
            {
                UpgradeSkillButton skillButton = skillButtons[index];
                if (skillButton == null || !skillButton.gameObject.activeInHierarchy
                    || skillButton.SkillButtonIndex < 0)
                {
                    continue;
                }

                Selectable selectable = skillButton.GetComponent<Selectable>();
                if (selectable == null || !selectable.enabled || !selectable.IsInteractable())
                {
                    continue;
                }

                orderedSelectables.Add(new SkillButtonEntry(skillButton.SkillButtonIndex, selectable));
            }

            orderedSelectables.Sort((left, right) => left.SkillButtonIndex.CompareTo(right.SkillButtonIndex));

            List<Selectable> selectables = new List<Selectable>();
            for (int index = 0; index < orderedSelectables.Count; index++)
            {
                selectables.Add(orderedSelectables[index].Selectable);
            }

            return selectables;
        }

        /// <summary>
        /// Pairs a button's index with its Selectable so the two can be sorted together.
        /// </summary>
        private sealed class SkillButtonEntry
        {
            private readonly int _skillButtonIndex;
            private readonly Selectable _selectable;

            public SkillButtonEntry(int skillButtonIndex, Selectable selectable)
            {
                _skillButtonIndex = skillButtonIndex;
                _selectable = selectable;
            }

            public int SkillButtonIndex
            {
                get { return _skillButtonIndex; }
            }

            public Selectable Selectable
            {
                get { return _selectable; }
            }
        }

        /// <summary>
        /// Speaks only when the selected button's actor guid and skill id (compared ordinally)
        /// match the event, so upgrades on other buttons stay silent. An empty description is
        /// logged and not spoken.
        /// </summary>
        private static void OnSkillUpgradeExecuted(EventSkillUpgradeExecuted eventData)
        {
            if (eventData == null || EventSystem.current == null)
            {
                return;
            }

            GameObject selectedObject = EventSystem.current.currentSelectedGameObject;
            if (selectedObject == null)
            {
                return;
            }

            UpgradeSkillButton skillButton = selectedObject.GetComponentInParent<UpgradeSkillButton>(true);
            if (skillButton == null)
            {
                return;
            }

            SkillButtonBhv skillButtonBhv = skillButton;
            if (skillButtonBhv.ActorGuid != eventData.m_actorGuid
                || string.Compare(skillButtonBhv.SkillId, eventData.m_skillId, StringComparison.Ordinal) != 0)
            {
                return;
            }

            string speech = SkillSpeech.DescribeSkillButton(selectedObject);
            if (string.IsNullOrWhiteSpace(speech))
            {
                ModLog.LogNotice(string.Format(StringTable.Wx(), eventData.m_skillId, eventData.m_actorGuid));
                return;
            }

            ModLog.LogNotice(string.Format(StringTable.WY(), eventData.m_skillId, eventData.m_actorGuid, speech));
            ScreenReaderService.Say(speech);
        }
    }
}
