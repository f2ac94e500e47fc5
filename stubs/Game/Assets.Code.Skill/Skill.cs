// Stand-in for the game's Assets.Code.Skill types, written from the add-on's callers.
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Events;

namespace Assets.Code.Skill
{
    /// <summary>
    /// Stand-in for the game's ActorDataSkill.
    /// </summary>
    public class ActorDataSkill
    {
        public List<string> m_Tags = new List<string>();
        public bool[] m_LaunchRanks;
        public bool[] m_FocusedRanks;
        public bool[] m_ElementalRanks;
        public bool[] m_LocationRanks;
        public List<string> m_ResultStrings = new List<string>();

        public string Id { get; set; }
        public bool IsMoveSkill { get; set; }
        public bool IsPassSkill { get; set; }
    }

    /// <summary>
    /// Stand-in for the game's QueryIsValidSkill.
    /// </summary>
    public class QueryIsValidSkill
    {
        public uint m_ActorGuid;
        public string m_SkillId;
        public string m_ValidityType;

        public bool IsValid { get; set; }

        public static QueryIsValidSkill Trigger(uint actorGuid, string skillId)
        {
            QueryIsValidSkill query = new QueryIsValidSkill { m_ActorGuid = actorGuid, m_SkillId = skillId };
            EventManager.Trigger(query);
            return query;
        }
    }

    /// <summary>
    /// Stand-in for the game's SkillDescription.
    /// </summary>
    public class SkillDescription
    {
        public static string GetNameText(string skillId)
        {
            return skillId;
        }

        public static string GetNameText(ActorDataSkill skill)
        {
            return skill?.Id;
        }

        public static List<string> GetResultStringsByTargetType(ActorDataSkill skill, bool isUpgrade, uint actorGuid)
        {
            return skill.m_ResultStrings;
        }

        public static string GetTopBarString(ActorDataSkill skill, ActorInstance actor)
        {
            return skill.Id;
        }

        public static string GetUpgradeTopBarString(ActorDataSkill skill, IReadOnlyList<string> upgradeIds)
        {
            return skill.Id + " " + string.Join(", ", upgradeIds);
        }

        public static bool TryGetRankInfo(ActorDataSkill skill, int rankCount, out bool[] launchRanks, out bool[] focusedRanks, out bool[] elementalRanks, out bool[] locationRanks)
        {
            launchRanks = skill.m_LaunchRanks;
            focusedRanks = skill.m_FocusedRanks;
            elementalRanks = skill.m_ElementalRanks;
            locationRanks = skill.m_LocationRanks;
            return focusedRanks != null && focusedRanks.Length == rankCount;
        }
    }

    /// <summary>
    /// Stand-in for the game's SkillInstance.
    /// </summary>
    public class SkillInstance
    {
        public bool m_isUpgraded;

        public bool GetIsUpgraded()
        {
            return m_isUpgraded;
        }
    }

    /// <summary>
    /// Stand-in for the game's SkillSelectionUtils.
    /// </summary>
    public class SkillSelectionUtils
    {
        public static List<string> GetPathComparisonSkillIdsFromPath(ActorInstance actorInstance, ActorDataPath actorDataPath)
        {
            return new List<string>(actorInstance.GetEquippedCombatSkillIds());
        }
    }
}
