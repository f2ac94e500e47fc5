/*
 * Turns focus on a hero portrait or roster slot into screen-reader speech. AnnounceActorFocus
 * builds the text with BuildFocusText, then asks the shared HeroSelectFocusAnnouncementState
 * whether this object and text should be spoken, so repeated focus events can stay quiet. Blank
 * text resets that state instead of being spoken. ClearFocusAnnouncement resets the same state, so
 * the next focus is judged against a cleared tracker. GetPath only feeds log lines.
 */
using Assets.Code.Actor;
using Assets.Code.Campaign;
using Assets.Code.Game;
using Assets.Code.Locale;
using Assets.Code.UI;
using Assets.Code.UI.HeroSelect;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Diagnostics;
using AccessibilityAnnouncements;

namespace Accessibility
{
    internal static class HeroSelectActorFocus
    {
        public static void ClearFocusAnnouncement()
        {
            HeroSelectFocusAnnouncementState.Reset();
            ModLog.LogNotice("HeroSelectHeroSelectFocusAnnouncer.Reset");
        }

        public static void AnnounceActorFocus(HeroSelectActorUIBhv behavior)
        {
            if (behavior == null)
            {
                ModLog.LogNotice("HeroSelectHeroSelectFocusAnnouncer.NullBehavior");
                return;
            }

            bool isRosterSlot = behavior.IsRosterSlot;
            string text = BuildFocusText(behavior, isRosterSlot);
            string path = GetPath(behavior.transform);

            // Blank text clears the shared state rather than being spoken, so whatever gets focus
            // next is judged afresh.
            if (string.IsNullOrWhiteSpace(text))
            {
                HeroSelectFocusAnnouncementState.Reset();
                ModLog.LogNotice("HeroSelectHeroSelectFocusAnnouncer.Skip path='" + path);
                return;
            }

            if (!HeroSelectFocusAnnouncementState.ShouldAnnounce(behavior.GetInstanceID(), text))
            {
                ModLog.LogNotice("HeroSelectHeroSelectFocusAnnouncer.Duplicate path='" + path + "' text='" + text + "'");
                return;
            }

            ModLog.LogNotice("HeroSelectHeroSelectFocusAnnouncer.Announce path='" + path + "' text='" + text + "'");
            ScreenReaderService.Say(text);
        }

        public static void AnnounceNoSelection()
        {
            ModLog.LogNotice("HeroSelectHeroSelectFocusAnnouncer.LeftHeroSelect");
            ScreenReaderService.Say(Loc.Get("hero_select_no_hero_focused"));
        }

        /// <summary>
        /// Chooses the spoken text in this order. An ActorGuid of 0 means an empty roster slot or
        /// an unavailable option. A missing ActorInstance gives empty text. Roster slots, and any
        /// game that is not kingdom mode, speak the plain hero text. In kingdom mode the hero text
        /// is wrapped to say selected, else preferred, else it is left plain.
        /// </summary>
        private static string BuildFocusText(HeroSelectActorUIBhv behavior, bool isRosterSlot)
        {
            if (behavior.ActorGuid == 0)
            {
                return isRosterSlot
                    ? HeroSelectSpeech.FormatEmptyRosterSlot()
                    : HeroSelectSpeech.FormatUnavailableHeroOption();
            }

            ActorInstance actorInstance = behavior.ActorInstance;
            if (actorInstance == null)
            {
                ModLog.LogNotice("HeroSelectHeroSelectFocusAnnouncer.MissingActorInstance guid='" + behavior.ActorGuid + "'");
                return string.Empty;
            }

            // Localizes the actor data id into the hero name before FormatHero marks it as a
            // roster slot or an option.
            string heroName = Singleton<Localization>.Instance.GetString(actorInstance.ActorDataId, true);
            string heroText = HeroSelectSpeech.FormatHero(heroName, isRosterSlot);
            if (isRosterSlot || !Singleton<GameTypeMgr>.HasInstance() || Singleton<GameTypeMgr>.Instance.CurrentGameType != GameType.KINGDOM)
            {
                return heroText;
            }

            // Searches the parents, including inactive ones, for the hero select screen that knows
            // which heroes are selected or preferred.
            HeroSelectBhv heroSelect = behavior.GetComponentInParent<HeroSelectBhv>(true);
            if (heroSelect == null)
            {
                ModLog.LogError2("HeroSelectHeroSelectFocusAnnouncer.MissingHeroSelect");
                // Speaks the no-hero message directly and returns empty, so the caller resets the
                // shared state and says nothing more.
                ScreenReaderService.Say(Loc.Get("hero_select_no_hero_focused"));
                return string.Empty;
            }

            // Selected is checked first, so a hero that is both selected and preferred is
            // announced as selected.
            if (heroSelect.IsSelected(behavior.ActorGuid))
            {
                return Loc.Get("hero_select_focus_selected", heroText);
            }

            if (heroSelect.IsKingdomRosterPreferred(behavior.ActorGuid))
            {
                return Loc.Get("hero_select_focus_preferred", heroText);
            }

            return heroText;
        }

        /// <summary>
        /// Builds the root-first hierarchy path by prepending each parent's name, for example
        /// Canvas/Roster/Slot3. A null transform gives the text null.
        /// </summary>
        private static string GetPath(Transform transform)
        {
            if (transform == null)
            {
                return "null";
            }

            string path = transform.name;
            for (Transform parent = transform.parent; parent != null; parent = parent.parent)
            {
                path = parent.name + "/" + path;
            }

            return path;
        }
    }
}
