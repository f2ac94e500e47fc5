// Stand-in for the game's Assets.Code.Actor types, written from the add-on's callers.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Assets.Code.Actor.ActorContainer;
using Assets.Code.Buff;
using Assets.Code.Dot;
using Assets.Code.Locale;
using Assets.Code.Run;
using Assets.Code.Skill;
using Assets.Code.Source;
using Assets.Code.Token;
using Assets.Code.Utils;

namespace Assets.Code.Actor
{
    /// <summary>
    /// Stand-in for the game's ActorStatType.
    /// </summary>
    public enum ActorStatType
    {
        KINGDOM_ACTOR_TRAVEL_DISTANCE,
        RESISTANCE
    }

    /// <summary>
    /// Stand-in for the game's ActorStatusType.
    /// </summary>
    public enum ActorStatusType
    {
        DEATHS_DOOR
    }

    /// <summary>
    /// Stand-in for the game's ActorTeamType.
    /// </summary>
    public enum ActorTeamType
    {
        Player
    }

    /// <summary>
    /// Stand-in for the game's ConditionActorType.
    /// </summary>
    public enum ConditionActorType
    {
        FRIENDS
    }

    /// <summary>
    /// Stand-in for the game's DeathType.
    /// </summary>
    public enum DeathType
    {
        DEBUG
    }

    /// <summary>
    /// Stand-in for the game's ActorDataClass.
    /// </summary>
    public class ActorDataClass
    {
        public string m_LocalizationGender;

        public string Id { get; set; }
        public List<string> Tags { get; set; } = new List<string>();

        public bool ContainsTag(string tag)
        {
            return Tags.Contains(tag);
        }
    }

    /// <summary>
    /// Stand-in for the game's ActorDataEffectType.
    /// </summary>
    public class ActorDataEffectType
    {
        public static readonly ActorDataEffectType FRIENDLY_DEATH = new ActorDataEffectType("FRIENDLY_DEATH");

        private readonly string m_name;

        private ActorDataEffectType(string name)
        {
            m_name = name;
        }
    }

    /// <summary>
    /// Stand-in for the game's ActorDataPath.
    /// </summary>
    public class ActorDataPath
    {
        public string Id { get; set; }
    }

    /// <summary>
    /// Stand-in for the game's ActorDescription.
    /// </summary>
    public class ActorDescription
    {
        public static string GetActorStatTypeString(ActorInstance actorInstance, ActorStatType actorStatType, bool includeValue, string displayKey)
        {
            string text = Singleton<Localization>.HasInstance() ? Singleton<Localization>.Instance.GetString(displayKey) : displayKey;
            return includeValue && actorInstance != null ? text + " " + actorInstance.GetClampedStatValue(actorStatType) : text;
        }

        /// <summary>
        /// The class's name: the localized text under the class id, or the id itself when there is none.
        /// </summary>
        public static string GetClassName(string classId)
        {
            return Singleton<Localization>.HasInstance() ? Singleton<Localization>.Instance.GetString(classId) : classId;
        }

        public static string GetClassName(ActorInstance actorInstance)
        {
            return actorInstance?.ActorDataClass?.Id;
        }
    }

    /// <summary>
    /// Stand-in for the game's ActorInfoUiBhv.
    /// </summary>
    public class ActorInfoUiBhv : MonoBehaviour
    {
        public uint ActorGuid { get; set; }
    }

    /// <summary>
    /// Stand-in for the game's ActorInstance.
    /// </summary>
    public class ActorInstance
    {
        public int m_backRank;
        public int m_frontRank;
        public bool m_isHealthEnabled;
        public bool m_isRankSet;
        public bool m_isStressEnabled;
        public string m_runGoalLootDescription;
        public readonly List<string> m_equippedCombatSkillIds = new List<string>();
        public readonly Dictionary<string, SkillInstance> m_combatSkillInstances = new Dictionary<string, SkillInstance>();
        public readonly Dictionary<ActorStatType, float> m_statValues = new Dictionary<ActorStatType, float>();
        public readonly Dictionary<ActorStatType, string[]> m_substatKeys = new Dictionary<ActorStatType, string[]>();
        public readonly HashSet<ActorStatusType> m_activeStatuses = new HashSet<ActorStatusType>();
        public readonly HashSet<RunGoalDefinition> m_completedRunGoals = new HashSet<RunGoalDefinition>();

        public ActorDataClass ActorDataClass { get; set; }
        public string ActorDataId { get; set; }
        public ActorDataPath ActorDataPath { get; set; }
        public uint ActorGuid { get; set; }
        public string ActorName { get; set; }
        public float CurrentHpMax { get; set; }
        public float DisplayedHp { get; set; }
        public float DisplayedHpMax { get; set; }
        public float HpRaw { get; set; }
        public float HpRounded { get; set; }
        public bool IsLiving { get; set; }
        public bool IsOrdained { get; set; }
        public QuirkContainer QuirkContainer { get; set; } = new QuirkContainer();
        public InstanceContainer<BuffInstance> ReadOnlyBuffContainer { get; set; } = new InstanceContainer<BuffInstance>();
        public InstanceContainer<DotInstance> ReadOnlyDotContainer { get; set; } = new InstanceContainer<DotInstance>();
        public InstanceContainer<TokenInstance> ReadOnlyTokenContainer { get; set; } = new InstanceContainer<TokenInstance>();
        public RunGoalDefinition RunGoal { get; set; }
        public float Stress { get; set; }
        public float StressMax { get; set; }
        public UnlockContainer UnlockContainer { get; set; } = new UnlockContainer();

        public int GetBackRank()
        {
            return m_backRank;
        }

        public float GetClampedStatValue(ActorStatType statType)
        {
            return m_statValues.TryGetValue(statType, out float value) ? value : 0f;
        }

        public SkillInstance GetCombatSkillInstance(string skillId)
        {
            return skillId != null && m_combatSkillInstances.TryGetValue(skillId, out SkillInstance skill) ? skill : null;
        }

        public bool GetCombatSkillEquipped(string skillId)
        {
            return m_equippedCombatSkillIds.Contains(skillId);
        }

        public IReadOnlyList<string> GetEquippedCombatSkillIds()
        {
            return m_equippedCombatSkillIds;
        }

        public int GetFrontRank()
        {
            return m_frontRank;
        }

        public bool GetIsHealthEnabled()
        {
            return m_isHealthEnabled;
        }

        public bool GetIsRankSet()
        {
            return m_isRankSet;
        }

        public bool GetIsRunGoalComplete(RunGoalDefinition runGoal)
        {
            return runGoal != null && m_completedRunGoals.Contains(runGoal);
        }

        public bool GetIsStatusActive(ActorStatusType statusType)
        {
            return m_activeStatuses.Contains(statusType);
        }

        public bool GetIsStressEnabled()
        {
            return m_isStressEnabled;
        }

        public string GetRunGoalLootDescription()
        {
            return m_runGoalLootDescription;
        }

        public string[] GetSubstatKeys(ActorStatType statType)
        {
            return m_substatKeys.TryGetValue(statType, out string[] keys) ? keys : null;
        }

        public void Kill(DeathType deathType, SourceType sourceType, string sourceId, float delay, uint killerGuid)
        {
            HpRaw = 0f;
            HpRounded = 0f;
            IsLiving = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnBattleEnd()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's ActorPathComparisonBhv.
    /// </summary>
    public class ActorPathComparisonBhv : MonoBehaviour
    {
        private uint m_ActorInstanceId;
        private ActorDataPath m_CurrentActorPath;
        private ActorDataPath m_ComparedActorPath;
    }

    /// <summary>
    /// Stand-in for the game's ActorPathDescription.
    /// </summary>
    public class ActorPathDescription
    {
        public static string GetDescriptionString(ActorDataPath actorDataPath, ActorInstance actorInstance, bool isShort, bool includeSkills)
        {
            return actorDataPath?.Id;
        }

        public static string GetNameString(ActorDataPath actorDataPath, string localizationGender, bool capitalize)
        {
            return actorDataPath?.Id;
        }
    }

    /// <summary>
    /// Stand-in for the game's HospitalActorBhv.
    /// </summary>
    public class HospitalActorBhv : MonoBehaviour
    {
        public ActorInstance m_actor;

        public ActorInstance GetActor()
        {
            return m_actor;
        }
    }

    /// <summary>
    /// Stand-in for the game's actor behaviour in combat.
    /// </summary>
    public class ActorBhv : MonoBehaviour
    {
        public ActorInstance ActorInstance { get; set; }

        public uint GetActorGuid()
        {
            return ActorInstance == null ? 0u : ActorInstance.ActorGuid;
        }
    }

    /// <summary>
    /// Stand-in for the game's overstress definition.
    /// </summary>
    public class OverstressDefinition
    {
        public string m_Id;
    }
}
