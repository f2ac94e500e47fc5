// Stand-in for the game's battle configuration types, written from the add-on's callers.
using System.Collections.Generic;
using Assets.Code.UI;

namespace Assets.Code.Combat.BattleConfiguration
{
    /// <summary>
    /// Stand-in for the game's battle configuration.
    /// </summary>
    public class BattleConfigurationData
    {
        public string m_Id;
        public bool m_IsNextBattleOptional;

        public bool HasNextBattle { get; set; }
    }

    /// <summary>
    /// Battle configuration ids per table; a roll hands back the table's ids.
    /// </summary>
    public class LibraryBattleConfigurationTables
    {
        public static readonly Dictionary<string, List<string>> s_tables = new Dictionary<string, List<string>>();

        public static bool RollBattleConfiguration(string tableId, RandomIdentifier randomIdentifier, List<string> battleConfigurationIds)
        {
            if (tableId == null || !s_tables.TryGetValue(tableId, out List<string> ids))
            {
                return false;
            }

            battleConfigurationIds.AddRange(ids);
            return true;
        }
    }
}
