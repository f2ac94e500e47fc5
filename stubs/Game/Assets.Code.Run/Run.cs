// Stand-in for the game's Assets.Code.Run types, written from the add-on's callers.
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Boss;
using Assets.Code.Game;
using Assets.Code.Utils;

namespace Assets.Code.Run
{
    /// <summary>
    /// Stand-in for the game's RunStatType.
    /// </summary>
    public enum RunStatType
    {
        STAGE_COACH_ARMOR_MAX_VALUE,
        STAGE_COACH_WHEELS_MAX_VALUE,
        STORE_COST_BUY_MULTIPLIER
    }

    /// <summary>
    /// Stand-in for the game's RunBhv.
    /// </summary>
    public class RunBhv : SingletonMonoBehaviour<RunBhv>
    {
        public DoomManager DoomManager { get; set; } = new DoomManager();
        public RunManager RunManager { get; set; } = new RunManager();
        public RunScoreManager RunScoreManager { get; set; } = new RunScoreManager();
    }

    /// <summary>
    /// Stand-in for the game's doom manager.
    /// </summary>
    public class DoomManager
    {
        public bool HasTriggeredMaxDoom { get; set; }
    }

    /// <summary>
    /// Stand-in for the game's run manager: the run's boss and its counters.
    /// </summary>
    public class RunManager
    {
        public int m_numberOfQuirksRerolls;

        public BossDefinition Boss { get; set; }
        public int DoomResetCount { get; set; }

        public int GetNumberOfQuirksRerolls()
        {
            return m_numberOfQuirksRerolls;
        }
    }

    /// <summary>
    /// Stand-in for the game's run data manager: stat values per stat type.
    /// </summary>
    public class RunDataManager
    {
        public readonly Dictionary<RunStatType, float> m_baseStatValues = new Dictionary<RunStatType, float>();
        public readonly Dictionary<RunStatType, float> m_statValues = new Dictionary<RunStatType, float>();

        public float GetBaseStatValue(RunStatType statType)
        {
            return m_baseStatValues.TryGetValue(statType, out float value) ? value : 0f;
        }

        public float GetStatValue(RunStatType statType, string context)
        {
            return m_statValues.TryGetValue(statType, out float value) ? value : GetBaseStatValue(statType);
        }
    }

    /// <summary>
    /// Stand-in for the game's RunGoalDefinition.
    /// </summary>
    public class RunGoalDefinition
    {
        public string m_GoalIconOverride;
        public string m_GoalTooltipLocKeyOverride;
        public string m_Id;
        public string m_LootTableId;
        public int m_Score;
    }

    /// <summary>
    /// Stand-in for the game's RunGoalDescription.
    /// </summary>
    public class RunGoalDescription
    {
        public static string GetDescription(RunGoalDefinition runGoalDefinition, bool isShort)
        {
            return runGoalDefinition?.m_GoalTooltipLocKeyOverride;
        }

        public static string GetProgressFlavourString(RunGoalDefinition runGoalDefinition)
        {
            return runGoalDefinition?.m_Id;
        }

        public static string GetProgressString(RunGoalDefinition runGoalDefinition, ActorInstance actorInstance)
        {
            return runGoalDefinition?.m_Score.ToString();
        }
    }

    /// <summary>
    /// Stand-in for the game's RunScoreManager.
    /// </summary>
    public class RunScoreManager
    {
        public bool m_isGameOver;
        public GameOverReason m_gameOverReason;

        public bool IsGameOver()
        {
            return m_isGameOver;
        }

        public void SetGameOver(GameOverReason reason)
        {
            m_gameOverReason = reason;
        }

        public void TriggerGameOver(bool isImmediate, bool skipPresentation)
        {
            m_isGameOver = true;
        }
    }

    /// <summary>
    /// Stand-in for the game's RunValueTransactionDefinition.
    /// </summary>
    public class RunValueTransactionDefinition
    {
        public RunValueType m_RunValueType;
    }

    /// <summary>
    /// Stand-in for the game's RunValueType.
    /// </summary>
    public class RunValueType
    {
        public static readonly RunValueType DOOM = new RunValueType("DOOM");
        public static readonly RunValueType HERO_UPGRADE_POINTS = new RunValueType("HERO_UPGRADE_POINTS");
        public static readonly RunValueType STAGE_COACH_ARMOR = new RunValueType("STAGE_COACH_ARMOR");
        public static readonly RunValueType STAGE_COACH_WHEELS = new RunValueType("STAGE_COACH_WHEELS");
        public static readonly RunValueType TORCH = new RunValueType("TORCH");

        private readonly string m_name;

        private RunValueType(string name)
        {
            m_name = name;
        }

        public string GetName()
        {
            return m_name;
        }
    }

    /// <summary>
    /// Stand-in for the game's RunValues.
    /// </summary>
    public class RunValues
    {
        public readonly Dictionary<RunValueType, float> m_values = new Dictionary<RunValueType, float>();
        public readonly Dictionary<RunValueType, float> m_maxValues = new Dictionary<RunValueType, float>();

        public bool GetIsValueTypeActive(RunValueType valueType)
        {
            return m_values.ContainsKey(valueType);
        }

        public float GetMaxValue(RunValueType valueType)
        {
            return m_maxValues.TryGetValue(valueType, out float value) ? value : 0f;
        }

        public float GetValue(RunValueType valueType)
        {
            return m_values.TryGetValue(valueType, out float value) ? value : 0f;
        }

        public void SetValue(RunValueType valueType, float value)
        {
            m_values[valueType] = value;
        }
    }
}
