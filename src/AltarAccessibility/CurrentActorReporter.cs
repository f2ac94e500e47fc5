/*
 * Speaks the current combat actor's name together with its displayed health and its stress values,
 * plus whether stress is enabled, all combined by a shared formatter.
 */
using App.Text;
using Assets.Code.Combat;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Diagnostics;

namespace AltarAccessibility
{
    internal static class CurrentActorReporter
    {
        public static void AnnounceCurrentActor()
        {
            if (!CombatModeGuard.IsCombatModeActive())
            {
                ModLog.LogNotice(StringTable.Text737());
                return;
            }

            // These guards only log, so the user hears nothing when combat is inactive or the
            // combat singleton is absent, and hears a notice only when no actor is current.
            if (!CombatBhv.HasInstance(false))
            {
                ModLog.LogNotice(StringTable.Text738());
                return;
            }

            var actor = CombatBhv.Instance.GetCurrentActor();
            if (actor == null)
            {
                ModLog.LogWarning2(StringTable.Text739());
                ScreenReaderService.Say(Loc.Get(StringTable.Text740()));
                return;
            }

            var actorName = ActorNameFormatter.GetActorName(actor, StringTable.Text741(), actor.ActorGuid);
            // The casts to int drop any fractional part of these values before they are formatted.
            var hp = (int)actor.DisplayedHp;
            var hpMax = (int)actor.DisplayedHpMax;
            var hasStress = actor.GetIsStressEnabled();
            var stress = (int)actor.Stress;
            var stressMax = (int)actor.StressMax;
            var message = SpeechFormatter.FormatRange(actorName, hp, hpMax, hasStress, stress, stressMax);
            ModLog.LogNotice(string.Format(StringTable.Text742(), actor.ActorGuid, message));
            ScreenReaderService.Say(message);
        }
    }
}
