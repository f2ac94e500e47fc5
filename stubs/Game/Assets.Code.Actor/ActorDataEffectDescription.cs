// Stand-in for the game's actor-data effect description, written from the add-on's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Buff;
using Assets.Code.Condition;
using Assets.Code.Effect;
using Assets.Code.Locale;
using Assets.Code.Source;
using Assets.Code.Utils;

namespace Assets.Code.Actor
{
    /// <summary>
    /// Builds an effect's condition text. The add-on rewrites the local function
    /// ProcessSourceEffect by its compiled name, <c>&lt;GetDescription&gt;g__ProcessSourceEffect|3_1</c>,
    /// so GetDescription stays the fourth member and its lambda comes before the local function.
    /// </summary>
    public static class ActorDataEffectDescription
    {
        private const string ConditionSeparatorKey = "effect_condition_and_seperator";
        private const string BuffSeparator = ", ";

        private static string DescribeBuffs(IReadOnlyList<BuffDefinition> buffs)
        {
            return string.Join(BuffSeparator, buffs.Select(buff => buff.m_Id));
        }

        public static string GetDescription(IReadOnlyList<SourceDefinition<EffectDefinition>> sourceEffects, ActorDataEffectType skillEffectType)
        {
            List<string> parts = new List<string>();
            Localization localization = Singleton<Localization>.Instance;
            Func<SourceDefinition<EffectDefinition>, bool> hasDefinition = effect => effect != null && effect.Definition != null;
            foreach (SourceDefinition<EffectDefinition> sourceEffect in sourceEffects.Where(hasDefinition))
            {
                ProcessSourceEffect(sourceEffect);
            }

            return string.Concat(parts);

            // A visible condition is followed by the separator when another condition or the
            // effect's own text comes after it.
            void ProcessSourceEffect(SourceDefinition<EffectDefinition> sourceEffect)
            {
                if (skillEffectType == null)
                {
                    return;
                }

                EffectDefinition definition = sourceEffect.Definition;
                string effectText = DescribeBuffs(definition.Buffs);
                int conditionCount = definition.AllConditions.Count;
                for (int conditionIndex = 0; conditionIndex < conditionCount; conditionIndex++)
                {
                    ConditionDefinition condition = sourceEffect.Definition.AllConditions[conditionIndex];
                    if (condition.IsVisible)
                    {
                        parts.Add(ConditionDescription.GetConditionString(false, condition, null));
                        if (conditionIndex != conditionCount - 1 || !string.IsNullOrEmpty(effectText))
                        {
                            parts.Add(localization.GetString(ConditionSeparatorKey));
                        }
                    }
                }

                parts.Add(effectText);
            }
        }
    }
}
