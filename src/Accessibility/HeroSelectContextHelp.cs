/*
 * Speaks a context help hint for the hero select screen. AnnounceContextHelp works only in hero
 * select mode. DetermineContext classifies where focus is, and HeroSelectHintFormatter turns that
 * context and the configured key bindings into one localized hint. All bindings are passed through
 * unchanged, and the formatter picks which ones each context mentions.
 */
using Assets.Code.Actor;
using Assets.Code.Campaign;
using Assets.Code.Game;
using Assets.Code.UI;
using Assets.Code.UI.HeroSelect;
using Assets.Code.Locale;
using Assets.Code.Utils;
using Dd2Accessibility;
using Dd2Accessibility.Services;
using UnityEngine.EventSystems;
using Diagnostics;
using AltarAccessibility;
using AccessibilityAnnouncements;
using KingdomAccessibility;

namespace Accessibility
{
    internal static class HeroSelectContextHelp
    {
        /// <summary>
        /// Returns false without speaking outside hero select, and true once a hint has been
        /// spoken.
        /// </summary>
        public static bool AnnounceContextHelp()
        {
            if (GameModeMgr.CurrentMode != GameModeType.HERO_SELECT)
            {
                return false;
            }

            HeroSelectHelpContext context = DetermineContext();
            string help = HeroSelectHintFormatter.BuildHintText(
                context,
                ModConfig.InnSubScreenPreviousBinding,
                ModConfig.InnSubScreenNextBinding,
                ModConfig.CharacterSheetPreviousTabBinding,
                ModConfig.CharacterSheetNextTabBinding,
                ModConfig.CharacterSheetMoreInfoBinding,
                ModConfig.InnGamepadXBinding,
                ModConfig.CombatCurrentActorStatusBinding);

            ModLog.LogLabeled(AssetPathLabel.GetLocalizedLabel(ModConfig.CurrentContextHelpBinding), "CurrentContextHelpHandler.Announce context='" + context + "'");
            ScreenReaderService.Say(help);
            return true;
        }

        /// <summary>
        /// Checks run from most specific to most general, and the first match wins. The order is an
        /// active loadout announcer, a character sheet on top, the selected object being in a
        /// loadout row, then the allowed heroes list, then kingdom mode. Anything else is the plain
        /// screen.
        /// </summary>
        private static HeroSelectHelpContext DetermineContext()
        {
            if (LoadoutAnnouncer.IsActive)
            {
                return HeroSelectHelpContext.LoadoutAnnouncer;
            }

            if (CharacterSheetFocus.IsCharacterSheetOnTop())
            {
                return HeroSelectHelpContext.CharacterSheet;
            }

            UnityEngine.GameObject selectedObject = GetSelectedObject();
            if (IsLoadoutSelection(selectedObject))
            {
                return HeroSelectHelpContext.LoadoutSelection;
            }

            if (IsAllowedHeroesSelection(selectedObject))
            {
                return HeroSelectHelpContext.AllowedHeroes;
            }

            if (Singleton<GameTypeMgr>.HasInstance() && Singleton<GameTypeMgr>.Instance.CurrentGameType == GameType.KINGDOM)
            {
                return HeroSelectHelpContext.Kingdom;
            }

            return HeroSelectHelpContext.Screen;
        }

        /// <summary>
        /// A loadout row counts when a parent LoadoutSelectBhv holds a party loadout. Otherwise the
        /// hierarchy path is matched against the loadouts footer row, so controls outside such a
        /// component still count.
        /// </summary>
        private static bool IsLoadoutSelection(UnityEngine.GameObject selectedObject)
        {
            if (selectedObject == null)
            {
                return false;
            }

            LoadoutSelectBhv loadoutSelect = selectedObject.GetComponentInParent<LoadoutSelectBhv>(true);
            if (loadoutSelect != null && loadoutSelect.PartyLoadout != null)
            {
                return true;
            }

            return GetPath(selectedObject.transform).Contains("Footer/Row1/Loadouts");
        }

        private static bool IsAllowedHeroesSelection(UnityEngine.GameObject selectedObject)
        {
            // A null selection gives an empty path, which never contains the name, so the result
            // is false.
            return GetPath(selectedObject == null ? null : selectedObject.transform).Contains("allowed_heros_parent");
        }

        /// <summary>
        /// With no current EventSystem there is no selection, and both selection checks then return
        /// false.
        /// </summary>
        private static UnityEngine.GameObject GetSelectedObject()
        {
            UnityEngine.EventSystems.EventSystem eventSystem = UnityEngine.EventSystems.EventSystem.current;
            return eventSystem == null ? null : eventSystem.currentSelectedGameObject;
        }

        /// <summary>
        /// Builds the root-first hierarchy path used for substring matching. A null transform gives
        /// an empty string rather than a placeholder.
        /// </summary>
        private static string GetPath(UnityEngine.Transform transform)
        {
            if (transform == null)
            {
                return string.Empty;
            }

            string path = transform.name;
            for (UnityEngine.Transform parent = transform.parent; parent != null; parent = parent.parent)
            {
                path = parent.name + "/" + path;
            }

            return path;
        }
    }
}
