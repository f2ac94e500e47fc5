// Stand-in for the game's Assets.Code.Inn types, written from the add-on's callers.
using System.Collections.Generic;
using Assets.Code.Cost;
using Assets.Code.Item;
using Assets.Code.Kingdom;
using Assets.Code.Utils;

namespace Assets.Code.Inn
{
    /// <summary>
    /// Stand-in for the game's InnFeatureType.
    /// </summary>
    public enum InnFeatureType
    {
        FAST_TRAVEL
    }

    /// <summary>
    /// Stand-in for the game's InnBhv.
    /// </summary>
    public class InnBhv : Singleton<InnBhv>
    {
        public IReadOnlyList<uint> m_hireActorGuids = new List<uint>();
        public InnInstance m_innInstance;

        public IReadOnlyList<uint> GetHireActorGuids()
        {
            return m_hireActorGuids;
        }

        public InnInstance GetInnInstance()
        {
            return m_innInstance;
        }
    }

    /// <summary>
    /// Stand-in for the game's InnInstance.
    /// </summary>
    public class InnInstance
    {
        public readonly HashSet<InnUpgradeDefinition> m_innUpgrades = new HashSet<InnUpgradeDefinition>();
        public readonly HashSet<InnFeatureType> m_enabledFeatures = new HashSet<InnFeatureType>();
        public bool m_isValidFastTravelDestination;
        public KingdomSiegeDefenseDefinition m_kingdomSiegeDefense;

        public string Name { get; set; }
        public ItemInventory StorageInventory { get; set; } = new ItemInventory();
        public ItemInventory StoreInventory { get; set; } = new ItemInventory();

        public bool GetHasInnUpgrade(InnUpgradeDefinition innUpgradeDefinition)
        {
            return m_innUpgrades.Contains(innUpgradeDefinition);
        }

        public bool GetIsInnFeatureEnabled(InnFeatureType featureType)
        {
            return m_enabledFeatures.Contains(featureType);
        }

        public bool GetIsValidFastTravelDestination()
        {
            return m_isValidFastTravelDestination;
        }

        public KingdomSiegeDefenseDefinition GetKingdomSiegeDefense()
        {
            return m_kingdomSiegeDefense;
        }
    }

    /// <summary>
    /// Stand-in for the game's InnUpgradeDefinition.
    /// </summary>
    public class InnUpgradeDefinition
    {
        public string m_Id;

        public CostDefinition CostDefinition { get; set; }
    }

    /// <summary>
    /// Stand-in for the game's KingdomMapCellInn.
    /// </summary>
    public class KingdomMapCellInn : KingdomMapCellInnContainer
    {
        public void ResetAndSpawnTreasure()
        {
            TreasureInstance = new KingdomTreasureInstance();
        }
    }
}
