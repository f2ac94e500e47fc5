// Stand-in for the game's Assets.Code.Map.Generation.Biome types, written from the add-on's callers.
using System.Collections.Generic;
using Assets.Code.Kingdom;
using Assets.Code.Map.Generation;
using Assets.Code.Utils;

namespace Assets.Code.Map.Generation.Biome
{
    /// <summary>
    /// Stand-in for the game's BiomeGoalState.
    /// </summary>
    public enum BiomeGoalState
    {
        Fail,
        InProgress,
        Success
    }

    /// <summary>
    /// Stand-in for the game's BiomeSubType.
    /// </summary>
    public enum BiomeSubType
    {
        START,
        END
    }

    /// <summary>
    /// Stand-in for the game's BiomeType.
    /// </summary>
    public class BiomeType
    {
        public static readonly BiomeType VALLEY_INTRO = new BiomeType("VALLEY_INTRO", BiomeSubType.START);
        public static readonly BiomeType VALLEY = new BiomeType("VALLEY", BiomeSubType.START);
        public static readonly BiomeType MOUNTAIN_BRAIN = new BiomeType("MOUNTAIN_BRAIN", BiomeSubType.END);

        private readonly string m_name;
        public BiomeSubType m_SubType;

        private BiomeType(string name, BiomeSubType subType)
        {
            m_name = name;
            m_SubType = subType;
        }

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(m_name);
        }

        public override string ToString()
        {
            return m_name;
        }
    }

    /// <summary>
    /// Stand-in for the game's BiomeChoice.
    /// </summary>
    public class BiomeChoice
    {
        public BiomeGenerationData m_BiomeGenerationData;
        public bool m_IsRunBiome;
        public List<BiomeGoalDefinition> m_Goals;
        public List<BiomeModifierDefinition> m_Modifiers;
        public bool m_IsCreated;

        public BiomeChoice(BiomeGenerationData biomeGenerationData, bool isRunBiome, List<BiomeGoalDefinition> goals, List<BiomeModifierDefinition> modifiers)
        {
            m_BiomeGenerationData = biomeGenerationData;
            m_IsRunBiome = isRunBiome;
            m_Goals = goals;
            m_Modifiers = modifiers;
        }

        public void PostCreate(bool isLoad)
        {
            m_IsCreated = true;
        }
    }

    /// <summary>
    /// Stand-in for the game's BiomeData: the node tile prefabs per node type.
    /// </summary>
    public class BiomeData
    {
        public bool m_isLoaded;
        public readonly Dictionary<NodeType, List<TileNodeBhv>> m_nodeTilePrefabs = new Dictionary<NodeType, List<TileNodeBhv>>();

        public IReadOnlyList<TileNodeBhv> GetNodeTilePrefabs(NodeType nodeType)
        {
            return m_nodeTilePrefabs.TryGetValue(nodeType, out List<TileNodeBhv> prefabs) ? prefabs : new List<TileNodeBhv>();
        }

        public bool IsLoaded()
        {
            return m_isLoaded;
        }
    }

    /// <summary>
    /// Stand-in for the game's BiomeDescription.
    /// </summary>
    public class BiomeDescription
    {
        public static string GetBiomeModifierDescription(BiomeModifierDefinition biomeModifier)
        {
            return biomeModifier?.m_Id;
        }

        public static string GetBiomeUpgradesDescription(IReadOnlyList<BiomeUpgradeInstance> biomeUpgrades)
        {
            List<string> ids = new List<string>();
            foreach (BiomeUpgradeInstance upgrade in biomeUpgrades)
            {
                ids.Add(upgrade.m_Id);
            }

            return string.Join(", ", ids);
        }
    }

    /// <summary>
    /// Stand-in for the game's BiomeGenerationData.
    /// </summary>
    public class BiomeGenerationData
    {
        public BiomeType m_BiomeType;
        public int m_Seed;

        public static BiomeGenerationData CreateRunBiomeGenerationData(BiomeType biomeType, int seed)
        {
            return new BiomeGenerationData { m_BiomeType = biomeType, m_Seed = seed };
        }
    }

    /// <summary>
    /// Stand-in for the game's BiomeGoalDefinition.
    /// </summary>
    public class BiomeGoalDefinition
    {
    }

    /// <summary>
    /// Stand-in for the game's BiomeModifierDefinition.
    /// </summary>
    public class BiomeModifierDefinition
    {
        public string m_Id;
    }

    /// <summary>
    /// Stand-in for the game's biome upgrade instance.
    /// </summary>
    public class BiomeUpgradeInstance
    {
        public string m_Id;
    }

    /// <summary>
    /// Stand-in for the game's biome kill contract definition.
    /// </summary>
    public class BiomeKillContractDefinition
    {
        public string m_Id;
    }

    /// <summary>
    /// Stand-in for the game's BiomeKillContractInstance.
    /// </summary>
    public class BiomeKillContractInstance
    {
        public BiomeKillContractDefinition m_BiomeKillContractDefinition;

        public int DurationRemaining { get; set; }
    }

    /// <summary>
    /// Stand-in for the game's BiomeManager.
    /// </summary>
    public class BiomeManager
    {
        public readonly Dictionary<uint, BiomeKillContractInstance> m_killContracts = new Dictionary<uint, BiomeKillContractInstance>();

        public BiomeGoalDefinition CurrentBiomeGoal { get; set; }
        public BiomeGoalState CurrentBiomeGoalState { get; set; }
        public BiomeModifierDefinition CurrentBiomeModifier { get; set; }
        public List<BiomeUpgradeInstance> CurrentBiomeUpgradeInstances { get; set; } = new List<BiomeUpgradeInstance>();

        public BiomeKillContractInstance GetBiomeKillContractInstance(uint killContractGuid)
        {
            return m_killContracts.TryGetValue(killContractGuid, out BiomeKillContractInstance contract) ? contract : null;
        }
    }

    /// <summary>
    /// Stand-in for the game's KingdomMapCellBiome.
    /// </summary>
    public class KingdomMapCellBiome : KingdomMapCellBase
    {
        public uint BiomeKillContractGuid { get; set; }
        public BiomeModifierDefinition BiomeModifier { get; set; }
        public BiomeType BiomeType { get; set; }
        public List<BiomeUpgradeInstance> BiomeUpgradeInstances { get; set; } = new List<BiomeUpgradeInstance>();
        public bool IsBossBiome { get; set; }

        public bool HasBiomeType
        {
            get { return BiomeType != null; }
        }

        public bool GetHasKillContract()
        {
            return BiomeKillContractGuid != 0u;
        }
    }

    /// <summary>
    /// Stand-in for the game's ResourceDatabaseBiomeData: biome data per biome type.
    /// </summary>
    public class ResourceDatabaseBiomeData : Singleton<ResourceDatabaseBiomeData>
    {
        public readonly Dictionary<BiomeType, BiomeData> m_biomeData = new Dictionary<BiomeType, BiomeData>();

        public BiomeData GetBiomeData(BiomeType biomeType)
        {
            return biomeType != null && m_biomeData.TryGetValue(biomeType, out BiomeData data) ? data : null;
        }
    }
}
