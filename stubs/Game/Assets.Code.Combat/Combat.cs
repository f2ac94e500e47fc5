// Stand-in for the game's Assets.Code.Combat types, written from the add-on's callers.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Assets.Code.Actor;
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Loot;
using Assets.Code.Utils;

namespace Assets.Code.Combat
{
    /// <summary>
    /// Stand-in for the game's CombatSource.
    /// </summary>
    public enum CombatSource
    {
        CATHEDRAL,
        DUNGEON,
        KINGDOM_INN_SIEGED
    }

    /// <summary>
    /// Stand-in for the game's BattleStateMachine.
    /// </summary>
    public class BattleStateMachine
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void HandleEventBattleStall()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's CombatBhv.
    /// </summary>
    public class CombatBhv : SingletonMonoBehaviour<CombatBhv>
    {
        public ActorInstance m_currentActor;

        public bool IsBattleRunning { get; set; }

        public ActorInstance GetCurrentActor()
        {
            return m_currentActor;
        }

        public void ForceEndCombat(bool isVictory)
        {
            IsBattleRunning = false;
        }
    }

    /// <summary>
    /// Stand-in for the game's battle result.
    /// </summary>
    public class BattleResult
    {
        public bool IsBattleSequenceComplete { get; set; }
    }

    /// <summary>
    /// Stand-in for the game's CombatScenarioData.
    /// </summary>
    public class CombatScenarioData
    {
        public uint m_KingdomSiegeGuid;
        public CombatSource m_LoadedFrom;
        public string m_ArenaOverride;

        public List<BattleConfigurationData> BattleConfigurations { get; set; } = new List<BattleConfigurationData>();
        public BattleConfigurationData CurrentBattleConfiguration { get; set; }
        public List<LootPreRoll> LootPreRolls { get; set; } = new List<LootPreRoll>();
        public int TotalNumberOfBattles { get; set; }

        public CombatScenarioData(string battleConfigurationId, string arenaOverride, CombatSource loadedFrom)
        {
            CurrentBattleConfiguration = new BattleConfigurationData { m_Id = battleConfigurationId };
            BattleConfigurations.Add(CurrentBattleConfiguration);
            TotalNumberOfBattles = BattleConfigurations.Count;
            m_ArenaOverride = arenaOverride;
            m_LoadedFrom = loadedFrom;
        }
    }

    /// <summary>
    /// Stand-in for the game's CommonCombatQueriesUtil.
    /// </summary>
    public class CommonCombatQueriesUtil
    {
        public static bool m_isAnEnemyAITurn;

        public static bool IsAnEnemyAITurn()
        {
            return m_isAnEnemyAITurn;
        }
    }

    /// <summary>
    /// Stand-in for the game's TriggerCombatBhv.
    /// </summary>
    public class TriggerCombatBhv : MonoBehaviour
    {
        public string BattleConfigurationTableId { get; set; }
        public string CombatArenaBgOverride { get; set; }
    }
}
