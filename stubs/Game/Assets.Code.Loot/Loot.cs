// Stand-in for the game's Assets.Code.Loot types, written from the add-on's callers.
using System.Collections.Generic;
using Assets.Code.Item;

namespace Assets.Code.Loot
{
    /// <summary>
    /// Stand-in for the game's LootCollectResult.
    /// </summary>
    public class LootCollectResult
    {
        public List<Reward<LootType>> m_lootRewardsList = new List<Reward<LootType>>();

        public List<Reward<LootType>> GetLootRewardsList()
        {
            return m_lootRewardsList;
        }
    }

    /// <summary>
    /// Stand-in for the game's LootPreRoll.
    /// </summary>
    public class LootPreRoll
    {
    }

    /// <summary>
    /// Stand-in for the game's LootType.
    /// </summary>
    public class LootType
    {
    }
}
