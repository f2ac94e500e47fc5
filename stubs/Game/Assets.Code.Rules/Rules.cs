// Stand-in for the game's Assets.Code.Rules types, written from the add-on's callers.
using System.Collections.Generic;
using Assets.Code.Utils;

namespace Assets.Code.Rules
{
    /// <summary>
    /// Stand-in for the game's InventoryRules.
    /// </summary>
    public class InventoryRules
    {
        public int m_defaultSize;
    }

    /// <summary>
    /// Stand-in for the game's RulesManager.
    /// </summary>
    public class RulesManager : SingletonMonoBehaviour<RulesManager>
    {
        public readonly List<object> m_rules = new List<object>();

        /// <summary>
        /// The registered rules object of the given kind.
        /// </summary>
        public static T GetRules<T>()
        {
            return Instance == null ? default : (T)Instance.m_rules.Find(rules => rules is T);
        }
    }
}
