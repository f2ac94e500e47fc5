/*
 * Changes how the game's actor-data effect description lists an effect's conditions, and fills in
 * actor-class names for tag conditions that lack tag text. The transpiler finds two IL patterns in
 * the targeted method: the per-condition IsVisible test, and the position test that decides
 * whether the and-separator follows a condition. It swaps them for calls to ShouldDisplayCondition
 * and HasVisibleConditionAfter, so the separator depends on whether a later condition will be
 * displayed. When a pattern, helper or context field is not found exactly once, it throws rather
 * than return a partly edited body. A separate GetConditionString postfix replaces a leftover raw
 * tag key with a uniquely matching actor-class name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using Assets.Code.Actor;
using Assets.Code.Buff;
using Assets.Code.Effect;
using Assets.Code.Condition;
using Assets.Code.Source;
using Assets.Code.Utils;
using Diagnostics;
using HarmonyLib;

namespace Dd2Accessibility.Patches;

internal static class ActorDataConditionDescriptionPatches
{
    /// <summary>
    /// Name looked up on ActorDataEffectDescription by TargetMethod; if no method of that exact
    /// name exists, the lookup yields null and patching stops with an exception.
    /// </summary>
    private const string ProcessSourceEffectMethodName = "<GetDescription>g__ProcessSourceEffect|3_1";
    /// <summary>
    /// Compared ordinally against ldstr operands in the game's IL, so this text must match the
    /// game's key character for character.
    /// </summary>
    private const string AndSeparatorLocalizationKey = "effect_condition_and_seperator";

    /// <summary>
    /// The attribute names no target, so Harmony takes the method to patch from TargetMethod below.
    /// </summary>
    [HarmonyPatch]
    internal static class ActorDataEffectVisibleConditionPatch
    {
        /// <summary>
        /// Reflection handles used both to recognise calls in the IL and as call targets for
        /// emitted instructions; the transpiler checks every one for null before it reads any
        /// instruction.
        /// </summary>
        private static readonly MethodInfo _hasVisibleConditionAfterMethod =
            AccessTools.Method(
                typeof(ActorDataEffectVisibleConditionPatch),
                nameof(HasVisibleConditionAfter));
        private static readonly MethodInfo _stringIsNullOrEmptyMethod =
            AccessTools.Method(typeof(string), nameof(string.IsNullOrEmpty), new Type[] { typeof(string) });
        private static readonly MethodInfo _conditionIsVisibleGetter =
            AccessTools.PropertyGetter(typeof(ConditionDefinition), nameof(ConditionDefinition.IsVisible));
        private static readonly MethodInfo _sourceDefinitionGetter =
            AccessTools.PropertyGetter(typeof(SourceDefinition<EffectDefinition>), nameof(SourceDefinition<EffectDefinition>.Definition));
        private static readonly MethodInfo _allConditionsGetter =
            AccessTools.PropertyGetter(typeof(EffectDefinition), nameof(EffectDefinition.AllConditions));
        /// <summary>
        /// Indexer getter of IReadOnlyList, matched against the get_Item call that reads one
        /// condition out of AllConditions.
        /// </summary>
        private static readonly MethodInfo _conditionListItemGetter =
            AccessTools.PropertyGetter(typeof(IReadOnlyList<ConditionDefinition>), "Item");
        private static readonly MethodInfo _shouldDisplayConditionMethod =
            AccessTools.Method(typeof(ActorDataEffectVisibleConditionPatch), nameof(ShouldDisplayCondition));

        /// <summary>
        /// Throws when the lookup fails, so a missing or renamed game method stops patching with a
        /// clear message.
        /// </summary>
        private static MethodBase TargetMethod()
        {
            MethodInfo method = AccessTools.Method(
                typeof(ActorDataEffectDescription),
                ProcessSourceEffectMethodName);
            if (method == null)
            {
                throw new InvalidOperationException("Actor-data condition description patch could not resolve the exact installed game method.");
            }

            return method;
        }

        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, MethodBase __originalMethod)
        {
            if (_hasVisibleConditionAfterMethod == null
                || _stringIsNullOrEmptyMethod == null
                || _conditionIsVisibleGetter == null
                || _sourceDefinitionGetter == null
                || _allConditionsGetter == null
                || _conditionListItemGetter == null
                || _shouldDisplayConditionMethod == null)
            {
                throw new InvalidOperationException("Actor-data condition description patch could not resolve its required methods.");
            }

            // Both scans below run on this unedited copy; edits start only after each pattern has
            // been found exactly once.
            List<CodeInstruction> patchedInstructions = new List<CodeInstruction>(instructions);
            List<int> allConditionVisibilityChecks = new List<int>();
            // Looks for ldloc, ldloc, constant 1, sub, bne.un, ldloc, call string.IsNullOrEmpty:
            // branch when the first local differs from the second minus one, else fall through to
            // an emptiness test. The bound index + 6 < Count keeps every peeked slot in range;
            // with 10 instructions the last start checked is 3, reading slots 3 to 9.
            for (int index = 0; index + 6 < patchedInstructions.Count; index++)
            {
                if (IsLoadLocal(patchedInstructions[index])
                    && IsLoadLocal(patchedInstructions[index + 1])
                    && patchedInstructions[index + 2].LoadsConstant(1L)
                    && patchedInstructions[index + 3].opcode == OpCodes.Sub
                    && IsBranchNotEqual(patchedInstructions[index + 4])
                    && IsLoadLocal(patchedInstructions[index + 5])
                    && patchedInstructions[index + 6].Calls(_stringIsNullOrEmptyMethod))
                {
                    // The shape alone could occur elsewhere, so a match counts only if the bne.un
                    // target is a labelled instruction with the and-separator key loaded within
                    // the following 20 instructions.
                    int branchTargetIndex = FindBranchTargetIndex(patchedInstructions, patchedInstructions[index + 4].operand);
                    if (branchTargetIndex >= 0
                        && ContainsLoadString(patchedInstructions, branchTargetIndex, branchTargetIndex + 20, AndSeparatorLocalizationKey))
                    {
                        allConditionVisibilityChecks.Add(index);
                    }
                }
            }

            // Zero matches means the expected shape is absent and two or more means the edit point
            // is ambiguous; either way nothing is edited.
            if (allConditionVisibilityChecks.Count != 1)
            {
                throw new InvalidOperationException($"Actor-data condition description patch expected one exact all-condition branch, found {allConditionVisibilityChecks.Count}.");
            }

            List<int> conditionVisibilityChecks = new List<int>();
            // Finds ldloc, call IsVisible getter, brfalse, accepted only when
            // IsAllConditionsVisibilityCheck ties the local to an element just read from
            // AllConditions and places it before the separator branch.
            for (int index = 0; index + 2 < patchedInstructions.Count; index++)
            {
                if (IsLoadLocal(patchedInstructions[index])
                    && patchedInstructions[index + 1].Calls(_conditionIsVisibleGetter)
                    && IsBranchFalse(patchedInstructions[index + 2])
                    && IsAllConditionsVisibilityCheck(patchedInstructions, index, allConditionVisibilityChecks[0]))
                {
                    conditionVisibilityChecks.Add(index);
                }
            }

            if (conditionVisibilityChecks.Count != 1)
            {
                throw new InvalidOperationException($"Actor-data condition description patch expected one exact AllConditions visibility check, found {conditionVisibilityChecks.Count}.");
            }

            // Found from the target's parameters rather than fixed, so the emitted ldarg follows
            // the method's actual signature.
            FieldInfo skillEffectTypeField = ResolveSkillEffectTypeField(__originalMethod, out int skillEffectTypeArgumentIndex);
            // The separator edit comes first because it lies after the visibility check: it
            // removes five instructions and inserts six, shifting later indices by one but leaving
            // the smaller conditionCheckIndex pointing at the same instruction.
            int allConditionCheckIndex = allConditionVisibilityChecks[0];
            // Slots match + 1 to match + 3 are dropped with no successor, so any label or
            // exception block on them would be lost; the check throws instead.
            EnsureBranchReplacementMetadataIsSafe(patchedInstructions, allConditionCheckIndex);
            // Argument 0 is the source effect, as the ldarg.0 before the Definition getter in the
            // matched pattern shows; this instruction takes over the removed ldloc's labels and
            // blocks so jumps to the old check land on its replacement.
            CodeInstruction loadSourceEffect = new CodeInstruction(OpCodes.Ldarg_0);
            loadSourceEffect.labels.AddRange(patchedInstructions[allConditionCheckIndex].labels);
            loadSourceEffect.blocks.AddRange(patchedInstructions[allConditionCheckIndex].blocks);
            CodeInstruction loadSkillEffectType = CreateLoadArgumentInstruction(skillEffectTypeArgumentIndex);
            CodeInstruction loadSkillEffectTypeField = new CodeInstruction(OpCodes.Ldfld, skillEffectTypeField);
            // Same opcode and operand as the first removed instruction, reloading the local the
            // replaced comparison started with; HasVisibleConditionAfter receives it as
            // currentIndex.
            CodeInstruction loadConditionIndex = new CodeInstruction(patchedInstructions[allConditionCheckIndex].opcode, patchedInstructions[allConditionCheckIndex].operand);
            CodeInstruction hasVisibleConditionAfter = new CodeInstruction(OpCodes.Call, _hasVisibleConditionAfterMethod);
            // brtrue to the old bne.un target. Example: with the first local 0 and the second 3,
            // the replaced comparison 0 != 3 - 1 always branched; now it branches only if a
            // condition after index 0 will be displayed.
            CodeInstruction visibleSuccessorBranch = new CodeInstruction(OpCodes.Brtrue, patchedInstructions[allConditionCheckIndex + 4].operand);
            // The new branch keeps any labels and blocks the bne.un carried.
            visibleSuccessorBranch.labels.AddRange(patchedInstructions[allConditionCheckIndex + 4].labels);
            visibleSuccessorBranch.blocks.AddRange(patchedInstructions[allConditionCheckIndex + 4].blocks);
            // Removes ldloc, ldloc, constant, sub and bne.un; the ldloc and IsNullOrEmpty call
            // after them stay as the fall-through path.
            patchedInstructions.RemoveRange(allConditionCheckIndex, 5);
            patchedInstructions.InsertRange(allConditionCheckIndex, new[]
            {
                loadSourceEffect,
                loadSkillEffectType,
                loadSkillEffectTypeField,
                loadConditionIndex,
                hasVisibleConditionAfter,
                visibleSuccessorBranch
            });

            int conditionCheckIndex = conditionVisibilityChecks[0];
            // The IsVisible call is dropped with no successor to take its labels, so it must carry
            // none; the ldloc's labels move to the new first instruction.
            EnsureVisibilityReplacementMetadataIsSafe(patchedInstructions, conditionCheckIndex);
            CodeInstruction loadSourceEffectForCondition = new CodeInstruction(OpCodes.Ldarg_0);
            loadSourceEffectForCondition.labels.AddRange(patchedInstructions[conditionCheckIndex].labels);
            loadSourceEffectForCondition.blocks.AddRange(patchedInstructions[conditionCheckIndex].blocks);
            CodeInstruction loadSkillEffectTypeForCondition = CreateLoadArgumentInstruction(skillEffectTypeArgumentIndex);
            CodeInstruction loadSkillEffectTypeFieldForCondition = new CodeInstruction(OpCodes.Ldfld, skillEffectTypeField);
            // The condition local goes last so the stack matches ShouldDisplayCondition's
            // parameter order: source effect, skill-effect type, condition.
            CodeInstruction loadConditionForVisibility = new CodeInstruction(patchedInstructions[conditionCheckIndex].opcode, patchedInstructions[conditionCheckIndex].operand);
            CodeInstruction shouldDisplayCondition = new CodeInstruction(OpCodes.Call, _shouldDisplayConditionMethod);
            // Removes the ldloc and the IsVisible call; the brfalse that followed now consumes
            // ShouldDisplayCondition's bool and skips the condition when it is false.
            patchedInstructions.RemoveRange(conditionCheckIndex, 2);
            patchedInstructions.InsertRange(conditionCheckIndex, new[]
            {
                loadSourceEffectForCondition,
                loadSkillEffectTypeForCondition,
                loadSkillEffectTypeFieldForCondition,
                loadConditionForVisibility,
                shouldDisplayCondition
            });

            ModLog.LogNotice("Actor-data visible-condition description patch applied.");
            return patchedInstructions;
        }

        /// <summary>
        /// Stands in for the position test: true when any condition after currentIndex in
        /// AllConditions passes ShouldDisplayCondition. Example: for [visible, hidden, hidden] at
        /// index 0 it returns false, so no separator follows the first condition. A currentIndex at
        /// or past the last element also gives false.
        /// </summary>
        private static bool HasVisibleConditionAfter(
            SourceDefinition<EffectDefinition> sourceEffect,
            ActorDataEffectType skillEffectType,
            int currentIndex)
        {
            IReadOnlyList<ConditionDefinition> conditions = sourceEffect.Definition.AllConditions;
            for (int nextIndex = currentIndex + 1; nextIndex < conditions.Count; nextIndex++)
            {
                if (ShouldDisplayCondition(sourceEffect, skillEffectType, conditions[nextIndex]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Invisible conditions are never shown. Of the visible ones, only one shape can be hidden:
        /// on a FRIENDLY_DEATH effect, a static zero-count BUFF_TAG_AMOUNT check on friends with a
        /// non-empty tag string. It is hidden when any buff of the same effect carries that tag.
        /// Example: tag x with an effect buff tagged x gives false; with no buff tagged x it gives
        /// true.
        /// </summary>
        private static bool ShouldDisplayCondition(
            SourceDefinition<EffectDefinition> sourceEffect,
            ActorDataEffectType skillEffectType,
            ConditionDefinition condition)
        {
            if (!condition.IsVisible)
            {
                return false;
            }

            // Any field differing from that shape means the condition is shown; ConditionNumber
            // must be exactly 0.0f.
            if (skillEffectType != ActorDataEffectType.FRIENDLY_DEATH
                || condition.ConditionType != ConditionType.BUFF_TAG_AMOUNT
                || condition.ConditionActorType != ConditionActorType.FRIENDS
                || condition.ConditionNumberType != ConditionNumberType.STATIC
                || condition.ConditionNumber != 0.0f
                || string.IsNullOrEmpty(condition.ConditionString))
            {
                return true;
            }

            IReadOnlyList<BuffDefinition> buffs = sourceEffect.Definition.Buffs;
            for (int buffIndex = 0; buffIndex < buffs.Count; buffIndex++)
            {
                if (ListUtils.Contains(buffs[buffIndex].Tags, condition.ConditionString))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only ldloc forms count; ldloca address loads do not match.
        /// </summary>
        private static bool IsLoadLocal(CodeInstruction instruction)
        {
            OpCode opcode = instruction.opcode;
            return opcode == OpCodes.Ldloc
                || opcode == OpCodes.Ldloc_S
                || opcode == OpCodes.Ldloc_0
                || opcode == OpCodes.Ldloc_1
                || opcode == OpCodes.Ldloc_2
                || opcode == OpCodes.Ldloc_3;
        }

        /// <summary>
        /// Confirms the IsVisible test at matchIndex reads a condition just taken from
        /// AllConditions. The six instructions before it must be ldarg.0, Definition getter,
        /// AllConditions getter, ldloc, indexer getter, then a stloc of the same local the match
        /// loads. The match must also precede the separator branch, and its brfalse must jump past
        /// that branch. Example: matchIndex 40 needs slots 34 to 39 to hold that sequence.
        /// </summary>
        private static bool IsAllConditionsVisibilityCheck(
            IReadOnlyList<CodeInstruction> instructions,
            int matchIndex,
            int allConditionBranchIndex)
        {
            int callbackLoadIndex = matchIndex - 6;
            if (callbackLoadIndex < 0
                || matchIndex + 2 >= instructions.Count
                || matchIndex >= allConditionBranchIndex
                || instructions[callbackLoadIndex].opcode != OpCodes.Ldarg_0
                || !instructions[callbackLoadIndex + 1].Calls(_sourceDefinitionGetter)
                || !instructions[callbackLoadIndex + 2].Calls(_allConditionsGetter)
                || !IsLoadLocal(instructions[callbackLoadIndex + 3])
                || !instructions[callbackLoadIndex + 4].Calls(_conditionListItemGetter))
            {
                return false;
            }

            // A stloc without a LocalBuilder operand cannot be compared with the match's ldloc, so
            // the match is rejected.
            LocalBuilder callbackCondition = instructions[callbackLoadIndex + 5].operand as LocalBuilder;
            if (callbackCondition == null
                || !instructions[callbackLoadIndex + 5].IsStloc(callbackCondition)
                || !instructions[matchIndex].IsLdloc(callbackCondition))
            {
                return false;
            }

            // An unresolvable target gives -1, which never exceeds the separator branch index, so
            // such a match is rejected.
            int conditionBranchTargetIndex = FindBranchTargetIndex(instructions, instructions[matchIndex + 2].operand);
            return conditionBranchTargetIndex > allConditionBranchIndex;
        }

        private static bool IsBranchNotEqual(CodeInstruction instruction)
        {
            return instruction.opcode == OpCodes.Bne_Un || instruction.opcode == OpCodes.Bne_Un_S;
        }

        private static bool IsBranchFalse(CodeInstruction instruction)
        {
            return instruction.opcode == OpCodes.Brfalse || instruction.opcode == OpCodes.Brfalse_S;
        }

        /// <summary>
        /// Scans the target's parameters for one whose type, or referenced type for ref and out
        /// parameters, has an instance field skillEffectType of type ActorDataEffectType. The
        /// argument index counts the hidden this argument on instance methods, so parameter 1 of an
        /// instance method becomes argument 2. Zero or several candidates throw.
        /// </summary>
        private static FieldInfo ResolveSkillEffectTypeField(MethodBase method, out int argumentIndex)
        {
            List<KeyValuePair<int, FieldInfo>> candidates = new List<KeyValuePair<int, FieldInfo>>();
            ParameterInfo[] methodParameters = method.GetParameters();
            for (int parameterIndex = 0; parameterIndex < methodParameters.Length; parameterIndex++)
            {
                Type parameterType = methodParameters[parameterIndex].ParameterType;
                if (parameterType.IsByRef)
                {
                    parameterType = parameterType.GetElementType();
                }

                FieldInfo field = parameterType?.GetField(
                    "skillEffectType",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null && field.FieldType == typeof(ActorDataEffectType))
                {
                    int candidateArgumentIndex = method.IsStatic ? parameterIndex : parameterIndex + 1;
                    candidates.Add(new KeyValuePair<int, FieldInfo>(candidateArgumentIndex, field));
                }
            }

            if (candidates.Count != 1)
            {
                throw new InvalidOperationException($"Actor-data condition description patch expected one native skill-effect context field, found {candidates.Count}.");
            }

            argumentIndex = candidates[0].Key;
            return candidates[0].Value;
        }

        /// <summary>
        /// Short ldarg forms for slots 0 to 3; higher slots use ldarg.s with the index as operand.
        /// Example: 2 gives ldarg.2, 5 gives ldarg.s 5.
        /// </summary>
        private static CodeInstruction CreateLoadArgumentInstruction(int argumentIndex)
        {
            switch (argumentIndex)
            {
                case 0:
                    return new CodeInstruction(OpCodes.Ldarg_0);
                case 1:
                    return new CodeInstruction(OpCodes.Ldarg_1);
                case 2:
                    return new CodeInstruction(OpCodes.Ldarg_2);
                case 3:
                    return new CodeInstruction(OpCodes.Ldarg_3);
                default:
                    return new CodeInstruction(OpCodes.Ldarg_S, argumentIndex);
            }
        }

        /// <summary>
        /// Returns the index of the first instruction carrying the label, or -1 when the operand is
        /// not a Label or no instruction carries it; the search is linear over the whole list.
        /// </summary>
        private static int FindBranchTargetIndex(IReadOnlyList<CodeInstruction> instructions, object branchOperand)
        {
            if (!(branchOperand is Label targetLabel))
            {
                return -1;
            }

            for (int instructionIndex = 0; instructionIndex < instructions.Count; instructionIndex++)
            {
                if (instructions[instructionIndex].labels.Contains(targetLabel))
                {
                    return instructionIndex;
                }
            }

            return -1;
        }

        /// <summary>
        /// Both bounds are inclusive and the end is clamped to the last instruction. Example: start
        /// 50, end 70 on a 60-instruction list checks 50 through 59.
        /// </summary>
        private static bool ContainsLoadString(
            IReadOnlyList<CodeInstruction> instructions,
            int startIndex,
            int endIndex,
            string value)
        {
            int boundedEndIndex = Math.Min(endIndex, instructions.Count - 1);
            for (int index = startIndex; index <= boundedEndIndex; index++)
            {
                if (instructions[index].opcode == OpCodes.Ldstr
                    && string.Equals(instructions[index].operand as string, value, StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Covers only the middle three removed instructions; the first and fifth hand their labels
        /// and blocks to replacements.
        /// </summary>
        private static void EnsureBranchReplacementMetadataIsSafe(IReadOnlyList<CodeInstruction> instructions, int matchIndex)
        {
            for (int index = matchIndex + 1; index < matchIndex + 4; index++)
            {
                if (instructions[index].labels.Count > 0 || instructions[index].blocks.Count > 0)
                {
                    throw new InvalidOperationException("Actor-data condition description patch found an unexpected branch or exception boundary.");
                }
            }
        }

        private static void EnsureVisibilityReplacementMetadataIsSafe(IReadOnlyList<CodeInstruction> instructions, int matchIndex)
        {
            if (instructions[matchIndex + 1].labels.Count > 0 || instructions[matchIndex + 1].blocks.Count > 0)
            {
                throw new InvalidOperationException("Actor-data condition visibility patch found an unexpected branch or exception boundary.");
            }
        }
    }

    /// <summary>
    /// The argument types pin the overload taking bool, IConditionDefinition and string.
    /// </summary>
    [HarmonyPatch(
        typeof(ConditionDescription),
        nameof(ConditionDescription.GetConditionString),
        typeof(bool),
        typeof(IConditionDefinition),
        typeof(string))]
    internal static class MissingActorTagLocalizationPatch
    {
        /// <summary>
        /// Positive cache from tag to the one actor-class id found for it; entries are never
        /// removed, so each tag is searched at most once.
        /// </summary>
        private static readonly Dictionary<string, string> _actorClassIdByTag = new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// Negative cache for tags that matched zero or several actor classes; such tags are not
        /// searched again. An unavailable library is not recorded here, so those tags are retried
        /// on later calls.
        /// </summary>
        private static readonly HashSet<string> _ambiguousTags = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// Rewrites __result only when a TAG condition's text still holds the key "tag_" + tag and
        /// localization has no text for it. Example: for tag foo the result contains tag_foo; if
        /// exactly one actor class has tag foo and a class name is found, every tag_foo is replaced
        /// with that name.
        /// </summary>
        private static void Postfix(IConditionDefinition condition, ref string __result)
        {
            if (condition == null)
            {
                ModLog.LogWarning2("Actor tag description resolution skipped because the condition was null.");
                return;
            }

            if (condition.ConditionType != ConditionType.TAG || string.IsNullOrEmpty(__result))
            {
                return;
            }

            string tag = condition.ConditionString;
            string tagLocalizationKey = "tag_" + tag;
            string nativeTagText = Singleton<Assets.Code.Locale.Localization>.Instance.TryGetString(tagLocalizationKey, showMissingKeyWarning: false);
            // A lookup that echoes the key back counts as no text, as everywhere else in the add-on.
            if ((!string.IsNullOrEmpty(nativeTagText) && nativeTagText != tagLocalizationKey)
                || __result.IndexOf(tagLocalizationKey, StringComparison.Ordinal) < 0)
            {
                return;
            }

            // A cached id skips the library search, but the class-name check below runs on every
            // call.
            if (!TryResolveUniqueActorClassId(tag, out string actorClassId))
            {
                return;
            }

            string actorClassName = ActorDescription.GetClassName(actorClassId);
            // A name that is empty or equal to the id counts as missing and the raw key stays; the
            // id remains cached, so this warning can repeat on later calls.
            if (string.IsNullOrEmpty(actorClassName) || string.Equals(actorClassName, actorClassId, StringComparison.Ordinal))
            {
                ModLog.LogWarning2($"Actor tag description kept raw localization key because actor class text was unavailable. tag={tag}, actorClassId={actorClassId}");
                return;
            }

            // Replace substitutes every occurrence of the key, not only the first.
            __result = __result.Replace(tagLocalizationKey, actorClassName);
        }

        /// <summary>
        /// Checks the positive cache, then the negative cache, then searches the library. Only an
        /// unavailable library returns false without caching the tag.
        /// </summary>
        private static bool TryResolveUniqueActorClassId(string tag, out string actorClassId)
        {
            if (_actorClassIdByTag.TryGetValue(tag, out actorClassId))
            {
                return true;
            }

            if (_ambiguousTags.Contains(tag))
            {
                actorClassId = null;
                return false;
            }

            var actorClassLibrary = SingletonMonoBehaviour<Assets.Code.Library.Library<string, ActorDataClass>>.Instance;
            if (actorClassLibrary == null)
            {
                ModLog.LogWarning2("Actor tag description resolution skipped because the actor-class library was unavailable. tag=" + tag);
                actorClassId = null;
                return false;
            }

            // Tests ContainsTag on each actor class in the library; exactly one match is required.
            IReadOnlyList<ActorDataClass> matches = actorClassLibrary.GetLibraryElements(actorDataClass => actorDataClass.ContainsTag(tag));
            if (matches.Count != 1)
            {
                _ambiguousTags.Add(tag);
                ModLog.LogWarning2($"Actor tag description kept raw localization key because no unique native actor class matched. tag={tag}, matchCount={matches.Count}");
                actorClassId = null;
                return false;
            }

            actorClassId = matches[0].Id;
            _actorClassIdByTag.Add(tag, actorClassId);
            return true;
        }
    }
}
