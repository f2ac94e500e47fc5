// Stand-in for the game's Assets.Code.Effect types, written from the add-on's callers.
using System.Collections.Generic;
using Assets.Code.Buff;
using Assets.Code.Condition;

namespace Assets.Code.Effect
{
    /// <summary>
    /// Stand-in for the game's EffectDefinition.
    /// </summary>
    public class EffectDefinition
    {
        public IReadOnlyList<ConditionDefinition> AllConditions { get; set; } = new List<ConditionDefinition>();
        public IReadOnlyList<BuffDefinition> Buffs { get; set; } = new List<BuffDefinition>();
    }

    /// <summary>
    /// Stand-in for the game's combined result of applying an effect.
    /// </summary>
    public class EffectApplyCombinedResult
    {
        public float HealthChange { get; set; }
        public float StressChange { get; set; }
    }
}
