/*
 * Runs a fixed chain of eleven screen announcers in order and stops at the first one that returns
 * true. When none applies, it logs the no-focus case and speaks the text for the NoFocus key.
 */
using Accessibility;
using Accessibility.ScreenNavigation;
using App.Text;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Diagnostics;
using KingdomAccessibility;

namespace AltarAccessibility
{
    /// <summary>
    /// Tries each screen announcer in turn and speaks a fallback message when none of them applies.
    /// </summary>
    internal static class ReaderConflictChecker
    {
        public static bool HasConflictingMods()
        {
            // Order matters: an earlier announcer that reports true keeps all later ones from
            // speaking on this call.
            if (KingdomResultsAnnouncer.TryAnnounceResults())
                return true;
            if (SiegeResultsSpeaker.AnnounceCurrentResults())
                return true;
            if (InnBindingAnnouncer.AnnounceInnBindings())
                return true;
            if (EmbarkNavigator2.AnnounceGamepadControls())
                return true;
            if (StatusAnnouncer.AnnounceStatus())
                return true;
            if (InnAnnouncer.TryAnnounceInnState())
                return true;
            if (AltarSubScreenAnnouncer.TryAnnounce())
                return true;
            if (FocusSpeaker.AnnounceFocus())
                return true;
            if (HeroSelectContextHelp.AnnounceContextHelp())
                return true;
            if (CombatModeGuard.AnnounceControlHelp())
                return true;
            if (ContextAnnouncer.AnnounceContext())
                return true;

            // Reached only when all eleven announcers returned false.
            ModLog.LogLabeled(StringTable.CachedText154(), LocKeys.NoFocus);
            ScreenReaderService.Say(Loc.Get(LocKeys.NoFocus));
            return false;
        }
    }
}
