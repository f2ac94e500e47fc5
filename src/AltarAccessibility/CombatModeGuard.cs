/*
 * Decides whether the combat accessibility commands may run, and speaks a help message listing
 * their key bindings.
 */
using App.Text;
using Assets.Code.Game;
using Assets.Code.UI.Screens;
using Dd2Accessibility;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Diagnostics;
using KingdomAccessibility;

namespace AltarAccessibility
{
    internal static class CombatModeGuard
    {
        public static bool AnnounceControlHelp()
        {
            if (!IsCombatModeActive())
            {
                return false;
            }

            // The six localized binding labels are passed in a fixed order that must match the
            // placeholders of the localized help template; reordering them swaps which binding is
            // read for which action.
            var currentActorBinding = AssetPathLabel.GetLocalizedLabel(ModConfig.CombatCurrentActorStatusBinding);
            var markerSummaryBinding = AssetPathLabel.GetLocalizedLabel(ModConfig.CombatActorMarkerSummaryBinding);
            var nextActorBinding = AssetPathLabel.GetLocalizedLabel(ModConfig.CombatNextActorBinding);
            var gamepadXBinding = AssetPathLabel.GetLocalizedLabel(ModConfig.InnGamepadXBinding);
            var skillDetailPreviousBinding = AssetPathLabel.GetLocalizedLabel(ModConfig.CombatSkillDetailPreviousBinding);
            var skillDetailNextBinding = AssetPathLabel.GetLocalizedLabel(ModConfig.CombatSkillDetailNextBinding);
            var message = Loc.Get(StringTable.Text743(), skillDetailPreviousBinding, skillDetailNextBinding, currentActorBinding, gamepadXBinding, markerSummaryBinding, nextActorBinding);
            ModLog.LogLabeled(StringTable.CachedText154(), StringTable.Text744());
            ScreenReaderService.Say(message);
            return true;
        }

        internal static bool IsCombatModeActive()
        {
            // Combat counts as active only in the combat game mode with no screen on top of the
            // screen stack, so opening any screen over combat disables every command that checks
            // this guard.
            return GameModeMgr.CurrentMode == GameModeType.COMBAT && !IsScreenOpen();
        }

        private static bool IsScreenOpen()
        {
            // Without a screen stack instance, no screen is treated as open.
            if (!ScreenStackBhv.HasInstance(false))
            {
                return false;
            }

            var topScreen = ScreenStackBhv.Instance.GetTopMostScreenInstance();
            return topScreen != null && topScreen.m_screenObj != null;
        }
    }
}
