// Stand-in for the game's Assets.Code.Profile types, written from the add-on's callers.
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Profile
{
    /// <summary>
    /// Stand-in for the game's ProfileValueType.
    /// </summary>
    public enum ProfileValueType
    {
        CANDLES
    }

    /// <summary>
    /// Stand-in for the game's ProfileInstance.
    /// </summary>
    public class ProfileInstance
    {
        public string m_name;

        public uint ProfileGuid { get; set; }
        public Dictionary<string, string> KingdomSaveNameMappings { get; set; } = new Dictionary<string, string>();
        public ProfileValues ProfileValues { get; set; } = new ProfileValues();

        public readonly HashSet<string> m_bossVictoryFlameItemIds = new HashSet<string>();
        public readonly HashSet<string> m_viewedBossVictoryFlameItemIds = new HashSet<string>();

        public bool GetDoesBossHaveVictoryStageCoachFlameItemId(string bossId, string itemId)
        {
            return m_bossVictoryFlameItemIds.Contains(bossId + "/" + itemId);
        }

        public string GetName()
        {
            return m_name;
        }

        public bool IsBossVictoryStageCoachFlameViewed(string bossId, string itemId)
        {
            return m_viewedBossVictoryFlameItemIds.Contains(bossId + "/" + itemId);
        }
    }

    /// <summary>
    /// Stand-in for the game's ProfileSelectBhv.
    /// </summary>
    public class ProfileSelectBhv : MonoBehaviour
    {
    }

    /// <summary>
    /// Stand-in for the game's ProfileSelectItemBhv.
    /// </summary>
    public class ProfileSelectItemBhv : MonoBehaviour
    {
    }

    /// <summary>
    /// Stand-in for the game's per-profile values.
    /// </summary>
    public class ProfileValues
    {
        public readonly Dictionary<ProfileValueType, float> m_values = new Dictionary<ProfileValueType, float>();

        public float GetValue(ProfileValueType valueType)
        {
            return m_values.TryGetValue(valueType, out float value) ? value : 0f;
        }
    }
}
