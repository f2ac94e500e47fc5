/*
 * Drives speech for boss selection, node entry and hero selection. Boss-select and enter-node
 * hooks hand their widgets to announcers, and the hero-select hooks announce actor and control
 * focus. Entering HERO_SELECT clears earlier focus announcements and subscribes to the
 * party-confirm event. Leaving it unsubscribes and clears them again, and a static flag keeps the
 * subscription to at most one.
 */
using Accessibility;
using AltarAccessibility;
using Assets.Code.Campaign;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Roster.Events;
using Assets.Code.UI.Widgets;
using Assets.Code.UI.HeroSelect;
using HarmonyLib;
using Assets.Code.Story;
using Assets.Code.Bark;
using Assets.Code.Kingdom.Presentation;
using Assets.Code.Kingdom.Events;
using Assets.Code.Kingdom.UI;
using Assets.Code.UI;
using UnityEngine.UI;

namespace Dd2Accessibility.Patches
{
    internal static class NewConfessionStartPatches
    {
        /// <summary>
        /// True while HandleEventRosterConfirmParty is registered with EventManager; it guards both
        /// add and remove.
        /// </summary>
        private static bool _isListeningForHeroSelectConfirm;

        private static void AddHeroSelectConfirmListener()
        {
            // A second enter without an exit in between returns here, so the handler is not added
            // twice and a confirm is not spoken twice.
            if (_isListeningForHeroSelectConfirm)
            {
                return;
            }

            EventManager.AddListener<EventRosterConfirmParty>(HandleEventRosterConfirmParty, false, -1000);
            _isListeningForHeroSelectConfirm = true;
        }

        private static void RemoveHeroSelectConfirmListener()
        {
            // Returns when nothing was added, so an exit with no matching enter never calls
            // RemoveListener.
            if (!_isListeningForHeroSelectConfirm)
            {
                return;
            }

            EventManager.RemoveListener<EventRosterConfirmParty>(HandleEventRosterConfirmParty);
            _isListeningForHeroSelectConfirm = false;
        }

        /// <summary>
        /// After the party is confirmed, the no-selection message is spoken; the event's contents
        /// are not read.
        /// </summary>
        private static void HandleEventRosterConfirmParty(EventRosterConfirmParty evt)
        {
            HeroSelectActorFocus.AnnounceNoSelection();
        }

        [HarmonyPatch(typeof(BossSelectWidgetBhv), nameof(BossSelectWidgetBhv.OnScreenOpenCompleted))]
        internal static class BossSelectWidgetOpenCompletedPatch
        {
            private static void Postfix(BossSelectWidgetBhv __instance)
            {
                BossSelectAnnouncer.AnnounceWidgetFocus(__instance);
            }
        }

        [HarmonyPatch(typeof(SelectBossOptionBhv), nameof(SelectBossOptionBhv.OnSelected))]
        internal static class SelectBossOptionSelectedPatch
        {
            private static void Postfix(SelectBossOptionBhv __instance)
            {
                BossSelectAnnouncer.AnnounceOption(__instance);
            }
        }

        [HarmonyPatch(typeof(BossSelectWidgetBhv), nameof(BossSelectWidgetBhv.OnConfirm))]
        internal static class BossSelectWidgetConfirmPatch
        {
            private static void Postfix(BossSelectWidgetBhv __instance)
            {
                BossSelectAnnouncer.AnnounceConfirmed(__instance);
            }
        }

        [HarmonyPatch(typeof(EnterNodeScreenWidgetBhv), nameof(EnterNodeScreenWidgetBhv.OnScreenOpenStart))]
        internal static class EnterNodeScreenOpenStartPatch
        {
            private static void Postfix(EnterNodeScreenWidgetBhv __instance)
            {
                EnterNodeAnnouncer.Announce(__instance);
            }
        }

        [HarmonyPatch(typeof(HeroSelectActorUIBhv), nameof(HeroSelectActorUIBhv.OnSelect))]
        internal static class HeroSelectActorOnSelectPatch
        {
            private static void Postfix(HeroSelectActorUIBhv __instance)
            {
                HeroSelectActorFocus.AnnounceActorFocus(__instance);
            }
        }

        [HarmonyPatch(typeof(Selectable), nameof(Selectable.OnSelect))]
        internal static class HeroSelectSelectableOnSelectPatch
        {
            /// <summary>
            /// Patches the UnityEngine.UI Selectable base method, so it runs whenever that method
            /// executes for any selectable UI element, not only hero-select controls. The helper
            /// receives null when the instance is null.
            /// </summary>
            private static void Postfix(Selectable __instance)
            {
                HeroSelectControlFocus.AnnounceControlFocus(__instance ==
                    null ? null : __instance.gameObject);
            }
        }

        [HarmonyPatch(typeof(HeroSelectBhv), nameof(HeroSelectBhv.OnGameModeEnterStart))]
        internal static class HeroSelectEnterStartPatch
        {
            private static void Postfix(GameModeType enteringGameMode)
            {
                // The hook receives the mode being entered, which may be a different one; the
                // reset and the listener setup happen only for HERO_SELECT.
                if (enteringGameMode != GameModeType.HERO_SELECT)
                {
                    return;
                }

                HeroSelectActorFocus.ClearFocusAnnouncement();
                HeroSelectControlFocus.ResetLoadoutFocus();
                AddHeroSelectConfirmListener();
            }
        }

        [HarmonyPatch(typeof(HeroSelectBhv), nameof(HeroSelectBhv.OnGameModeExitComplete))]
        internal static class HeroSelectExitCompletePatch
        {
            private static void Postfix(GameModeType exitingGameMode)
            {
                if (exitingGameMode != GameModeType.HERO_SELECT)
                {
                    return;
                }

                // Mirrors the enter hook in reverse: the listener is removed before the focus
                // state is reset.
                RemoveHeroSelectConfirmListener();
                HeroSelectActorFocus.ClearFocusAnnouncement();
                HeroSelectControlFocus.ResetLoadoutFocus();
            }
        }
    }
}
