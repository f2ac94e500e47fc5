/*
 * Handles the next-tab key on the kingdom hero-select screen. It calls the screen's private cycle
 * method through reflection, then announces which hero entered or left the preferred roster set. A
 * map from actor guid to localized name is snapshotted before and after the call, and the
 * differences between the two snapshots decide the spoken message. The return value tells the
 * caller whether the input was consumed: false only when the screen or selection does not qualify,
 * and true otherwise, including every failure path, which logs and speaks a generic failure.
 */
using Accessibility;
using Assets.Code.Campaign;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Locale;
using Assets.Code.UI.HeroSelect;
using Assets.Code.Utils;
using Dd2Accessibility;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Diagnostics;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;

namespace KingdomAccessibility
{
    internal static class HeroSelectAnnouncer
    {
        /// <summary>
        /// Order matters: the before-snapshot must be taken before Invoke and the after-snapshot
        /// after it, because comparing the two is the only evidence of what the cycle changed.
        /// </summary>
        public static bool AnnounceHeroSelectionInput()
        {
            if (!TryGetKingdomHeroSelectPage(out HeroSelectBhv heroSelect))
            {
                return false;
            }

            // CycleMethod is resolved once in its static initializer, and null means that lookup
            // failed; the input is still reported as consumed.
            if (CycleMethod == null)
            {
                FailHeroSelectNextTab("character_sheet_tab_navigation_failed_log");
                return true;
            }

            Dictionary<uint, string> labelsBefore = GetOffensiveTabLabels(heroSelect);
            // Builds the second argument that the reflected method's parameter list requires.
            var input = new InputActionDelegateValues(true, false, false, 1.0f, "BrarivikAccessibility.KingdomNextPage");
            try
            {
                // Exceptions thrown inside the invoked method arrive wrapped in
                // TargetInvocationException and are caught here.
                CycleMethod.Invoke(heroSelect, new object[] { "NextPage", input });
            }
            catch (Exception exception)
            {
                FailHeroSelectNextTab(string.Format("character_sheet_tab_navigation_exception_format", exception));
                return true;
            }

            Dictionary<uint, string> labelsAfter = GetOffensiveTabLabels(heroSelect);
            // currentLabel is a name present after but not before, and previousLabel is one
            // present before but not after. Example: before {5: A, 7: B} and after {5: A, 9: C}
            // give currentLabel C and previousLabel B. Only the first difference found in each
            // direction is used.
            string currentLabel = FindMissingTabLabel(labelsAfter, labelsBefore);
            string previousLabel = FindMissingTabLabel(labelsBefore, labelsAfter);
            // No difference in either direction means the cycle changed nothing in the preferred
            // set, and this is reported as blocked.
            if (string.IsNullOrWhiteSpace(currentLabel) && string.IsNullOrWhiteSpace(previousLabel))
            {
                FailHeroSelectNextTab("character_sheet_tab_navigation_blocked_log");
                return true;
            }

            string announcement;
            // Both labels present selects the combined message; one side alone selects the later
            // or the earlier message.
            if (!string.IsNullOrWhiteSpace(currentLabel) && !string.IsNullOrWhiteSpace(previousLabel))
            {
                announcement = Loc.Get("character_sheet_tab_navigation_format", currentLabel, previousLabel);
            }
            else if (!string.IsNullOrWhiteSpace(currentLabel))
            {
                announcement = Loc.Get("character_sheet_tab_later_format", currentLabel);
            }
            else
            {
                announcement = Loc.Get("character_sheet_tab_earlier_format", previousLabel);
            }

            HeroSelectActorFocus.ClearFocusAnnouncement();
            ModLog.LogLabeled(
                AssetPathLabel.GetLocalizedLabel(ModConfig.CharacterSheetNextTabBinding),
                string.Format("character_sheet_tab_changed_log_format", currentLabel, previousLabel));
            ScreenReaderService.Say(announcement);
            return true;
        }

        /// <summary>
        /// Qualifies only in hero-select mode of a kingdom game, with keyboard and mouse active and
        /// an event system present. The selected object must also carry a hero-select actor on an
        /// active screen that is not picking a roster slot, and that actor must be a non-roster,
        /// unlocked, not yet selected one with a nonzero guid. heroSelect can stay non-null even
        /// when false is returned.
        /// </summary>
        private static bool TryGetKingdomHeroSelectPage(out HeroSelectBhv heroSelect)
        {
            heroSelect = null;
            if (GameModeMgr.CurrentMode != GameModeType.HERO_SELECT ||
                !Singleton<GameTypeMgr>.HasInstance() ||
                Singleton<GameTypeMgr>.Instance.CurrentGameType != GameType.KINGDOM ||
                !SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) ||
                SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice !=
                    InputSystemBhv.InputDevice.KEYBOARD_MOUSE ||
                EventSystem.current == null)
            {
                return false;
            }

            GameObject selected = EventSystem.current.currentSelectedGameObject;
            var actor = selected == null ? null : selected.GetComponent<HeroSelectActorUIBhv>();
            heroSelect = actor == null ? null : actor.GetComponentInParent<HeroSelectBhv>(true);
            // actor cannot be null here, because heroSelect is only non-null when actor was found.
            return heroSelect != null &&
                heroSelect.gameObject.activeInHierarchy &&
                !heroSelect.SelectingRosterSlot &&
                !actor.IsRosterSlot &&
                actor.ActorGuid != 0 &&
                !actor.IsLocked() &&
                !heroSelect.IsSelected(actor.ActorGuid);
        }

        /// <summary>
        /// Includes inactive children, and skips roster slots, zero guids, actors without an
        /// instance and actors outside the kingdom preferred set. Entries are keyed by guid, so two
        /// heroes with the same name stay distinct. Without Localization the map is empty, which
        /// leaves the comparison empty and leads to the blocked report.
        /// </summary>
        private static Dictionary<uint, string> GetOffensiveTabLabels(HeroSelectBhv heroSelect)
        {
            var labels = new Dictionary<uint, string>();
            if (heroSelect == null || !Singleton<Localization>.HasInstance())
            {
                return labels;
            }

            Component[] actors = heroSelect.GetComponentsInChildren<HeroSelectActorUIBhv>(true);
            foreach (Component component in actors)
            {
                var actor = component as HeroSelectActorUIBhv;
                if (actor == null || actor.IsRosterSlot || actor.ActorGuid == 0 ||
                    actor.ActorInstance == null || !heroSelect.IsKingdomRosterPreferred(actor.ActorGuid))
                {
                    continue;
                }

                labels[actor.ActorGuid] = Singleton<Localization>.Instance.GetString(actor.ActorInstance.ActorDataId);
            }
            return labels;
        }

        /// <summary>
        /// Returns the value of the first entry in labels, in dictionary enumeration order, whose
        /// key is absent from labelsToCompare; returns empty when every key is shared.
        /// </summary>
        private static string FindMissingTabLabel(
            IReadOnlyDictionary<uint, string> labels,
            IReadOnlyDictionary<uint, string> labelsToCompare)
        {
            foreach (KeyValuePair<uint, string> entry in labels)
            {
                if (!labelsToCompare.ContainsKey(entry.Key))
                {
                    return entry.Value;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Logs the diagnostic and speaks the generic failure text; callers still return true
        /// afterwards.
        /// </summary>
        private static void FailHeroSelectNextTab(string diagnostic)
        {
            ModLog.LogError2("character_sheet_tab_navigation_failed_log" + diagnostic);
            ScreenReaderService.Say(Loc.Get("character_sheet_tab_navigation_failed"));
        }

        /// <summary>
        /// Resolved once, on first use of the class, and matched by name and the exact (string,
        /// InputActionDelegateValues) parameter list; stays null if no such method exists.
        /// </summary>
        private static readonly MethodInfo CycleMethod = AccessTools.Method(
            typeof(HeroSelectBhv),
            "AttemptToCycleCharacterAssignment",
            new Type[] { typeof(string), typeof(InputActionDelegateValues) });
    }
}
