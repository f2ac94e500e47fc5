// Stand-in for the game's Assets.Code.Game types, written from the add-on's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using Assets.Code.Affinity;
using Assets.Code.Combat;
using Assets.Code.Data;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Player;
using Assets.Code.Roster;
using Assets.Code.Run;
using Assets.Code.UI.Items;
using Assets.Code.Utils;

namespace Assets.Code.Game
{
    /// <summary>
    /// Stand-in for the game's GameModeType.
    /// </summary>
    public enum GameModeType
    {
        ALTAR_OF_HOPE,
        COMBAT,
        DRIVING,
        EMBARK,
        HERO_SELECT,
        INN,
        MAIN_MENU,
        RESULTS
    }

    /// <summary>
    /// Stand-in for the game's GameOverReason.
    /// </summary>
    public enum GameOverReason
    {
        PARTY_DEAD,
        VICTORY
    }

    /// <summary>
    /// Stand-in for the game's GameType.
    /// </summary>
    public sealed class GameType
    {
        public static readonly GameType EXPEDITION = new GameType("EXPEDITION");
        public static readonly GameType KINGDOM = new GameType("KINGDOM");

        private readonly string m_name;

        private GameType(string name)
        {
            m_name = name;
        }

        public override string ToString()
        {
            return m_name;
        }
    }

    /// <summary>
    /// Stand-in for the game's AVehicleControl.
    /// </summary>
    public class AVehicleControl
    {
        public readonly List<CanDriveFunc> m_canDriveDelegates = new List<CanDriveFunc>();

        public void RegisterCanDriveDelegate(CanDriveFunc canDriveFunc)
        {
            m_canDriveDelegates.Add(canDriveFunc);
        }

        public void UnregisterCanDriveDelegate(CanDriveFunc canDriveFunc)
        {
            m_canDriveDelegates.Remove(canDriveFunc);
        }
    }

    /// <summary>
    /// Stand-in for the game's CanDriveFunc: asks whether the vehicle may drive now.
    /// </summary>
    public delegate bool CanDriveFunc();

    /// <summary>
    /// Stand-in for the game's CinematicGameModeChangeType.
    /// </summary>
    public class CinematicGameModeChangeType
    {
    }

    /// <summary>
    /// Stand-in for the game's GameModeMgr.
    /// </summary>
    public class GameModeMgr : Singleton<GameModeMgr>
    {
        private readonly List<Action<GameModeType>> m_onNextExitStart = new List<Action<GameModeType>>();
        private readonly List<Action<GameModeType>> m_onNextExitComplete = new List<Action<GameModeType>>();
        private readonly List<Action<GameModeType>> m_onNextEnterStart = new List<Action<GameModeType>>();
        private readonly List<Action<GameModeType>> m_onNextEnterComplete = new List<Action<GameModeType>>();
        public bool m_isChangingState;

        public static GameModeType CurrentMode { get; set; }
        public static bool IsLoadingGameMode { get; set; }

        public bool IsChangingState()
        {
            return m_isChangingState;
        }

        public void OnNextGameModeEnterComplete(Action<GameModeType> callback)
        {
            m_onNextEnterComplete.Add(callback);
        }

        public void OnNextGameModeEnterStart(Action<GameModeType> callback)
        {
            m_onNextEnterStart.Add(callback);
        }

        public void OnNextGameModeExitComplete(Action<GameModeType> callback)
        {
            m_onNextExitComplete.Add(callback);
        }

        public void OnNextGameModeExitStart(Action<GameModeType> callback)
        {
            m_onNextExitStart.Add(callback);
        }

        /// <summary>
        /// Leaves the current mode and enters the new one; each one-shot callback gets the mode
        /// being left or entered.
        /// </summary>
        public void SetMode(GameModeType mode, bool isLoad, Action onModeSet = null, object transitionData = null, bool skipTransition = false, bool forceReload = false)
        {
            GameModeType previous = CurrentMode;
            m_isChangingState = true;
            IsLoadingGameMode = isLoad;
            Raise(m_onNextExitStart, previous);
            Raise(m_onNextExitComplete, previous);
            CurrentMode = mode;
            Raise(m_onNextEnterStart, mode);
            m_isChangingState = false;
            IsLoadingGameMode = false;
            Raise(m_onNextEnterComplete, mode);
            onModeSet?.Invoke();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerator PostScenesUnloaded(GameModeType to)
        {
            yield break;
        }

        private static void Raise(List<Action<GameModeType>> callbacks, GameModeType mode)
        {
            Action<GameModeType>[] pending = callbacks.ToArray();
            callbacks.Clear();
            foreach (Action<GameModeType> callback in pending)
            {
                callback(mode);
            }
        }
    }

    /// <summary>
    /// Stand-in for the game's GameTypeMgr.
    /// </summary>
    public class GameTypeMgr : Singleton<GameTypeMgr>
    {
        public static BiomeType ActiveBiome { get; set; }
        public AffinityManager AffinityManager { get; set; }
        public BiomeManager BiomeManager { get; set; }
        public CombatScenarioData CombatScenarioData { get; set; }
        public GameType CurrentGameType { get; set; }
        public bool IsGameTypeStarted { get; set; }
        public PlayerItemInventory PlayerInventory { get; set; }
        public RosterManager RosterManager { get; set; }
        public RunDataManager RunDataManager { get; set; }
        public RunValues RunValues { get; set; }

        public void SetCombatScenario(CombatScenarioData combatScenarioData, bool isLoad)
        {
            CombatScenarioData = combatScenarioData;
        }
    }

    /// <summary>
    /// Stand-in for the game's GameUIBhv.
    /// </summary>
    public class GameUIBhv : SingletonMonoBehaviour<GameUIBhv>
    {
        private DataContextBhv m_biomeName;
        private TextMeshProUGUI m_biomeModifierName;
        private GameObject m_biomeRewards;
        private UninteractableRewardItemBhv m_biomeRewardItem;
        private List<GameObject> m_biomePlayerGoals = new List<GameObject>();
        private UnityEngine.Component m_biomeContainer;

        public bool IsBiomePanelActive { get; set; }
        public bool IsDrivingUIActive { get; set; }

        public void SetDrivingUIActive(bool active, bool immediate)
        {
            IsDrivingUIActive = active;
        }

        public void SetHeroRibbonCanvasSortingOverride(bool overridden)
        {
        }

        public void SetHeroRibbonsActive(bool active, bool immediate)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ToggleBiomeGoalPanel()
        {
            IsBiomePanelActive = !IsBiomePanelActive;
        }
    }
}
