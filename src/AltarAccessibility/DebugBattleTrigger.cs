/*
 * Debug-only shortcut that, after a confirmation dialog, starts a cathedral battle in the
 * MOUNTAIN_BRAIN biome and then lowers every player-team actor to 1 HP. If the active biome
 * already matches, OnConfirmed launches directly. Otherwise it requests an embark to that biome
 * and launches from OnBiomeReady. LaunchBattle rolls a battle ID from the first cathedral tile's
 * combat trigger table, arms an EventBattleBegin listener for that ID, stores the scenario, and
 * switches to combat mode. The scenario is handed to GameTypeMgr only once driving mode has
 * finished exiting. Three static fields link these callbacks, and a non-null pending scenario
 * blocks a second start while one is in flight.
 */
using Assets.Code.Actor;
using Assets.Code.Combat;
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Combat.Events;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Triggers;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.UI;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Dd2Accessibility;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AltarAccessibility
{
    internal static class DebugBattleTrigger
    {
        /// <summary>
        /// Actors below this value fail the health setup, and actors above it are lowered to it.
        /// </summary>
        private const float TargetHp = 1f;

        /// <summary>
        /// LaunchBattle sets this and OnDrivingExit consumes and clears it. While it is non-null,
        /// both guard methods refuse to start another battle.
        /// </summary>
        private static CombatScenarioData pendingScenario;

        /// <summary>
        /// True from arming until the next EventBattleBegin arrives, which stops a second listener
        /// from being armed.
        /// </summary>
        private static bool awaitingBattleBegin;

        /// <summary>
        /// Battle configuration ID the begin event must match, compared ordinally.
        /// </summary>
        private static string expectedBattleId;

        public static void StartDebugBattle()
        {
            // The biome is checked here to decide whether to show the dialog, and again in
            // OnConfirmed because game state can change while the dialog is open. CommonUiBhv must
            // exist to show the dialog at all.
            if (!TryGetBossBiome(out BiomeType biome)
                || !SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false))
            {
                ReportStartFailure(App.Text.StringTable.Text386());
                return;
            }

            SingletonMonoBehaviour<CommonUiBhv>.Instance
                .ShowConfirmationDialog(
                    CommonUiBhv.ConfirmationDialogType.SIMPLE_ANSWER,
                    Loc.Get(App.Text.StringTable.Text387()),
                    Loc.Get(App.Text.StringTable.Text388()),
                    OnConfirmed,
                    Loc.Get(App.Text.StringTable.Text389()),
                    OnCancelled,
                    Loc.Get(App.Text.StringTable.Text390()),
                    ScreenStackBhv.Layer.TOP_PRIORITY,
                    false);
        }

        private static void OnConfirmed()
        {
            if (!TryGetBossBiome(out BiomeType biome))
            {
                ReportStartFailure(App.Text.StringTable.Text391());
                return;
            }

            // The direct path announces the launch itself. The embark path passes false, because
            // its own announcement was already spoken when the request was accepted.
            if (GameTypeMgr.ActiveBiome == biome)
            {
                LaunchBattle(true);
                return;
            }

            if (global::Accessibility.ScreenNavigation.BiomeEmbarkRequest.RequestBiome(biome, OnBiomeReady, ReportStartFailure))
            {
                global::Diagnostics.ModLog.LogLabeled(App.Text.StringTable.Text392(), string.Format(
                    App.Text.StringTable.Text393(), biome));
                ScreenReaderService.Say(Loc.Get(App.Text.StringTable.Text394()));
            }
        }

        private static void OnBiomeReady()
        {
            LaunchBattle(false);
        }

        private static void LaunchBattle(bool announce)
        {
            // TryGetBattleSetup repeats the boss-biome guards and also requires the active biome
            // to be MOUNTAIN_BRAIN. When reached from OnBiomeReady, this confirms the embark
            // actually landed there.
            if (!TryGetBattleSetup(out GameModeMgr gameModeMgr, out string tableId, out string arenaOverride))
            {
                ReportStartFailure(App.Text.StringTable.Text395());
                return;
            }

            List<string> battleIds = new List<string>();
            // Rolling fills the list with IDs, and only the first is used. A failed roll or an
            // empty list aborts before any static state is touched.
            if (!LibraryBattleConfigurationTables.RollBattleConfiguration(
                    tableId, RandomIdentifier.COMBAT, battleIds)
                || battleIds.Count == 0)
            {
                ReportStartFailure(App.Text.StringTable.Text396());
                return;
            }

            CombatScenarioData scenario = new CombatScenarioData(
                battleIds[0], arenaOverride, CombatSource.CATHEDRAL);
            if (scenario.CurrentBattleConfiguration == null)
            {
                ReportStartFailure(App.Text.StringTable.Text397());
                return;
            }

            // The listener is armed before the mode switch so it is already registered when the
            // battle begins. If arming fails, the scenario is dropped and nothing else is set.
            if (!TryArmBattleBeginListener(scenario.CurrentBattleConfiguration.m_Id))
                return;

            // pendingScenario and the exit callback must both be in place before SetMode, because
            // OnDrivingExit reads the scenario when driving mode finishes exiting.
            pendingScenario = scenario;
            gameModeMgr.OnNextGameModeExitComplete(OnDrivingExit);
            global::Diagnostics.ModLog.LogLabeled(App.Text.StringTable.Text392(), App.Text.StringTable.Text398()
                + tableId + App.Text.StringTable.Text399()
                + scenario.CurrentBattleConfiguration.m_Id);
            if (announce)
                ScreenReaderService.Say(Loc.Get(App.Text.StringTable.Text400()));
            gameModeMgr.SetMode(GameModeType.COMBAT, false);
        }

        private static bool TryArmBattleBeginListener(string battleId)
        {
            // Refuses to arm while an earlier listener is still waiting, or for a blank ID. That
            // failure also makes LaunchBattle abort.
            if (awaitingBattleBegin || string.IsNullOrWhiteSpace(battleId))
            {
                ReportHealthSetupFailure(App.Text.StringTable.Text401());
                return false;
            }

            awaitingBattleBegin = true;
            expectedBattleId = battleId;
            EventManager.AddListener<EventBattleBegin>(OnBattleBegin, true);
            global::Diagnostics.ModLog.LogLabeled(App.Text.StringTable.Text392(), App.Text.StringTable.Text402()
                + battleId);
            return true;
        }

        private static void OnBattleBegin(EventBattleBegin battleBegin)
        {
            // Both flags are cleared before any check, so every return path below leaves the
            // trigger ready for another run. An unrelated event ends the wait as well.
            string battleId = expectedBattleId;
            awaitingBattleBegin = false;
            expectedBattleId = null;
            // Only a cathedral-sourced battle whose configuration ID equals the expected one gets
            // the HP change, and only when the actor library exists.
            if (battleBegin == null || battleBegin.m_CombatSource != CombatSource.CATHEDRAL
                || battleBegin.m_BattleConfiguration == null
                || !string.Equals(battleBegin.m_BattleConfiguration.m_Id, battleId,
                    StringComparison.Ordinal)
                || !SingletonMonoBehaviour<
                    Library<uint, ActorInstance>>.HasInstance(false))
            {
                ReportHealthSetupFailure(App.Text.StringTable.Text403());
                return;
            }

            Assets.Code.Actor.Queries.QueryTeamActors teamQuery =
                Assets.Code.Actor.Queries.QueryTeamActors.Trigger(
                    ActorTeamType.Player, true);
            if (teamQuery.m_TeamActorGuids.Count == 0)
            {
                ReportHealthSetupFailure(App.Text.StringTable.Text404());
                return;
            }

            // Every actor is validated before any HP is changed. One missing, dead,
            // health-disabled or sub-1 HP actor aborts with no actor modified.
            List<ActorInstance> actors =
                new List<ActorInstance>(teamQuery.m_TeamActorGuids.Count);
            for (int i = 0; i < teamQuery.m_TeamActorGuids.Count; i++)
            {
                uint actorGuid = teamQuery.m_TeamActorGuids[i];
                ActorInstance actor = SingletonMonoBehaviour<
                    Library<uint, ActorInstance>>.Instance.GetLibraryElement(
                    actorGuid);
                if (actor == null || !actor.IsLiving || !actor.GetIsHealthEnabled()
                    || actor.HpRaw < TargetHp)
                {
                    ReportHealthSetupFailure(App.Text.StringTable.Text405());
                    return;
                }

                actors.Add(actor);
            }

            for (int i = 0; i < actors.Count; i++)
            {
                ActorInstance actor = actors[i];
                // The reduction is the excess over the target. For example, HpRaw 37 gives excess
                // 36, so a change of -36 is triggered and leaves 1. An actor already at exactly 1
                // has zero excess and gets no event.
                float excessHp = actor.HpRaw - TargetHp;
                if (excessHp > 0f)
                    EventTestStatusBarChange.Trigger(
                        actor.ActorGuid, -excessHp, 0f);
            }

            // HpRaw is read again right after triggering and compared with MathUtils.IsEqual
            // rather than ==. Any actor not at the target is reported as a setup failure.
            for (int i = 0; i < actors.Count; i++)
            {
                if (!MathUtils.IsEqual(actors[i].HpRaw, TargetHp))
                {
                    ReportHealthSetupFailure(App.Text.StringTable.Text406());
                    return;
                }
            }

            global::Diagnostics.ModLog.LogLabeled(App.Text.StringTable.Text392(), string.Format(
                App.Text.StringTable.Text407(), actors.Count));
            ScreenReaderService.Say(Loc.Get(
                App.Text.StringTable.Text408(), actors.Count));
        }

        private static void OnDrivingExit(GameModeType exitedMode)
        {
            // The scenario is taken and cleared first, so a failed check below leaves no stale
            // scenario blocking later starts.
            CombatScenarioData scenario = pendingScenario;
            pendingScenario = null;
            // Proceeds only when the mode that just exited is DRIVING and GameTypeMgr still
            // exists.
            if (exitedMode != GameModeType.DRIVING || scenario == null
                || !Singleton<GameTypeMgr>.HasInstance())
            {
                ReportStartFailure(App.Text.StringTable.Text409());
                return;
            }

            Singleton<GameTypeMgr>.Instance.SetCombatScenario(scenario, true);
            global::Diagnostics.ModLog.LogLabeled(App.Text.StringTable.Text392(), App.Text.StringTable.Text410());
        }

        private static void OnCancelled()
        {
            global::Diagnostics.ModLog.LogLabeled(App.Text.StringTable.Text392(), App.Text.StringTable.Text411());
        }

        /// <summary>
        /// Requires debug mode, no pending scenario or embark, an idle mode manager in DRIVING, and
        /// a started expedition with a non-empty party. It also needs a run whose boss ends in
        /// MOUNTAIN_BRAIN. On success biome is therefore always MOUNTAIN_BRAIN, and on failure it
        /// is null.
        /// </summary>
        private static bool TryGetBossBiome(out BiomeType biome)
        {
            biome = null;
            if (!ModConfig.DebugMode || pendingScenario != null || global::Accessibility.ScreenNavigation.BiomeEmbarkRequest.IsPending
                || !Singleton<GameModeMgr>.HasInstance()
                || Singleton<GameModeMgr>.Instance.IsChangingState()
                || GameModeMgr.IsLoadingGameMode
                || GameModeMgr.CurrentMode != GameModeType.DRIVING
                || !Singleton<GameTypeMgr>.HasInstance()
                || !Singleton<GameTypeMgr>.Instance.IsGameTypeStarted
                || Singleton<GameTypeMgr>.Instance.CurrentGameType
                    != GameType.EXPEDITION
                || Singleton<GameTypeMgr>.Instance.RosterManager == null
                || Singleton<GameTypeMgr>.Instance.RosterManager
                    .GetPartyActors().Count == 0
                || !SingletonMonoBehaviour<RunBhv>.HasInstance(false)
                || SingletonMonoBehaviour<RunBhv>.Instance.RunManager == null
                || SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss
                    == null
                || SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss
                    .m_EndBiomeType != BiomeType.MOUNTAIN_BRAIN)
                return false;

            biome = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss
                .m_EndBiomeType;
            return true;
        }

        private static bool TryGetBattleSetup(
            out GameModeMgr gameModeMgr,
            out string tableId,
            out string arenaOverride)
        {
            gameModeMgr = null;
            tableId = null;
            arenaOverride = null;
            // Same guard list as TryGetBossBiome, plus the active-biome match and a cathedral
            // battle lookup. All outputs stay null unless every check passes.
            if (!ModConfig.DebugMode || pendingScenario != null || global::Accessibility.ScreenNavigation.BiomeEmbarkRequest.IsPending
                || !Singleton<GameModeMgr>.HasInstance()
                || Singleton<GameModeMgr>.Instance.IsChangingState()
                || GameModeMgr.IsLoadingGameMode
                || GameModeMgr.CurrentMode != GameModeType.DRIVING
                || !Singleton<GameTypeMgr>.HasInstance()
                || !Singleton<GameTypeMgr>.Instance.IsGameTypeStarted
                || Singleton<GameTypeMgr>.Instance.CurrentGameType
                    != GameType.EXPEDITION
                || Singleton<GameTypeMgr>.Instance.RosterManager == null
                || Singleton<GameTypeMgr>.Instance.RosterManager
                    .GetPartyActors().Count == 0
                || !SingletonMonoBehaviour<RunBhv>.HasInstance(false)
                || SingletonMonoBehaviour<RunBhv>.Instance.RunManager == null
                || SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss
                    == null
                || SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss
                    .m_EndBiomeType != BiomeType.MOUNTAIN_BRAIN
                || GameTypeMgr.ActiveBiome != BiomeType.MOUNTAIN_BRAIN
                || !TryFindCathedralBattle(out tableId, out arenaOverride))
                return false;

            gameModeMgr = Singleton<GameModeMgr>.Instance;
            return true;
        }

        /// <summary>
        /// Scans the active biome's cathedral tile prefabs in list order, including inactive
        /// children, and takes the first combat trigger with a non-blank table ID. Its arena
        /// override is returned as found, even if empty.
        /// </summary>
        private static bool TryFindCathedralBattle(out string tableId, out string arenaOverride)
        {
            tableId = null;
            arenaOverride = null;
            if (!Singleton<ResourceDatabaseBiomeData>.HasInstance())
                return false;

            BiomeData biomeData = Singleton<ResourceDatabaseBiomeData>.Instance
                .GetBiomeData(GameTypeMgr.ActiveBiome);
            if (biomeData == null || !biomeData.IsLoaded())
                return false;

            IReadOnlyList<Assets.Code.Map.Generation.TileNodeBhv>
                tileNodePrefabs = biomeData.GetNodeTilePrefabs(
                    Assets.Code.Map.Generation.NodeType.CATHEDRAL);
            for (int i = 0; i < tileNodePrefabs.Count; i++)
            {
                Assets.Code.Map.Generation.TileNodeBhv tileNode =
                    tileNodePrefabs[i];
                if (tileNode == null)
                    continue;

                foreach (TriggerCombatBhv trigger in tileNode
                    .GetComponentsInChildren<TriggerCombatBhv>(true))
                {
                    if (trigger == null
                        || string.IsNullOrWhiteSpace(
                            trigger.BattleConfigurationTableId))
                        continue;

                    tableId = trigger.BattleConfigurationTableId;
                    arenaOverride = trigger.CombatArenaBgOverride;
                    return true;
                }
            }

            return false;
        }

        private static void ReportStartFailure(string reason)
        {
            // The reason goes only to the log, while the user hears one generic localized
            // start-failure message.
            global::Diagnostics.ModLog.LogLabeled(App.Text.StringTable.Text392(), App.Text.StringTable.Text412() + reason);
            ScreenReaderService.Say(Loc.Get(App.Text.StringTable.Text413()));
        }

        private static void ReportHealthSetupFailure(string reason)
        {
            // Same pattern as ReportStartFailure but with its own log prefix and spoken message,
            // used for listener arming and HP-adjustment failures.
            global::Diagnostics.ModLog.LogLabeled(App.Text.StringTable.Text392(), App.Text.StringTable.Text414() + reason);
            ScreenReaderService.Say(Loc.Get(App.Text.StringTable.Text415()));
        }
    }
}
