/*
 * Reads the hospital screen's current actor through reflection and speaks its label and health,
 * adding stress when that actor has stress enabled. Each announcement is also written to the mod
 * log. HospitalScreenLocator decides whether a hospital screen is open at all.
 */
using System;
using System.Reflection;
using App.Text;
using Assets.Code.Actor;
using Assets.Code.UI.Screens;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Diagnostics;
using HarmonyLib;

namespace Accessibility
{
    /// <summary>
    /// Speaks the health and stress of the character selected on the hospital screen.
    /// </summary>
    internal static class HospitalActorAnnouncer
    {
        /// <summary>
        /// Resolved once when the class initialises. If the field cannot be found it stays null,
        /// and GetSelectedActor then reports no selection.
        /// </summary>
        private static readonly FieldInfo CurrentActorField = AccessTools.Field(
            typeof(HospitalScreenBhv),
            StringTable.CurrentActorFieldName());

        /// <summary>
        /// Returns false only when no hospital screen is open. Every other path returns true after
        /// speaking something, including the path where no actor is selected.
        /// </summary>
        public static bool AnnounceSelectedActor()
        {
            if (!HospitalScreenLocator.IsHospitalScreenOpen())
            {
                return false;
            }

            ActorInstance actor = GetSelectedActor();
            if (actor == null)
            {
                ModLog.LogWarning2(StringTable.NoSelectedActorLogMessage());
                ScreenReaderService.Say(Loc.Get(StringTable.NoSelectedActorKey()));
                return true;
            }

            string label = ActorDescriber.GetActorLabel(actor);
            int hp = (int)actor.DisplayedHp;
            int hpMax = (int)actor.DisplayedHpMax;
            bool stressEnabled = actor.GetIsStressEnabled();
            int stress = (int)actor.Stress;
            int stressMax = (int)actor.StressMax;
            // The stress key receives five arguments (label, hp, hpMax, stress, stressMax) and the
            // plain key receives three, in that order.
            string text = stressEnabled
                ? Loc.Get(StringTable.ActorStatusWithStressKey(), label, hp, hpMax, stress, stressMax)
                : Loc.Get(StringTable.ActorStatusKey(), label, hp, hpMax);
            ModLog.LogNotice(string.Format(StringTable.ActorStatusLogFormat(), actor.ActorGuid, TextSanitizer.ForLog(text)));
            ScreenReaderService.Say(text);
            return true;
        }

        private static ActorInstance GetSelectedActor()
        {
            HospitalScreenBhv hospitalScreen = HospitalScreenLocator.FindHospitalScreen();
            if (hospitalScreen == null || CurrentActorField == null)
            {
                return null;
            }

            try
            {
                // The 'as' cast gives null when the field holds anything but an ActorInstance. An
                // exception from the read is logged and also treated as no selection.
                return CurrentActorField.GetValue(hospitalScreen) as ActorInstance;
            }
            catch (Exception exception)
            {
                ModLog.LogError2(string.Format(StringTable.ReadSelectedActorFailedFormat(), exception));
                return null;
            }
        }
    }
}
