/*
 * Builds the spoken description of a skill button on the inn upgrade-skills screen.
 * DescribeSkillButton finds the UpgradeSkillButton above the selected object and takes one of two
 * paths. For a skill that cannot be picked yet, TryAddUnselectableNonMetaReason and
 * TryGetNonMetaSkillChain speak the requirement chain and the skill it leads to. Otherwise the
 * skill is resolved from the skill library and its art-bonus cue, name, top-bar text and result
 * strings are spoken. Ids ending with the StringTable.rv() suffix are mapped back to a base id by
 * dropping their last two characters, and every fragment goes through AddSpeechString before
 * CharacterSheetTargetSpeech.Build joins them.
 */
using System;
using System.Collections.Generic;
using App.Text;
using Assets.Code.Actor;
using Assets.Code.Library;
using Assets.Code.Skill;
using Assets.Code.UI;
using Assets.Code.Unlock;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.UI;
using Diagnostics;

namespace KingdomAccessibility
{
    internal static class SkillSpeech
    {
        /// <summary>
        /// Returns an empty string when nothing can be described: a null object, no active
        /// UpgradeSkillButton among the parents, a blank skill id, or a skill the library cannot
        /// resolve.
        /// </summary>
        public static string DescribeSkillButton(UnityEngine.GameObject selectedGameObject)
        {
            if (selectedGameObject == null)
            {
                return string.Empty;
            }

            UpgradeSkillButton upgradeSkillButton =
                selectedGameObject.GetComponentInParent<UpgradeSkillButton>(true);
            // Passing true to GetComponentInParent also finds inactive buttons, so
            // activeInHierarchy has to be checked separately.
            if (upgradeSkillButton == null || !upgradeSkillButton.gameObject.activeInHierarchy)
            {
                return string.Empty;
            }

            // The button is held as a SkillButtonBhv to read SkillId, ActorInstance and ActorGuid.
            SkillButtonBhv skillButton = upgradeSkillButton;
            if (string.IsNullOrWhiteSpace(skillButton.SkillId))
            {
                ModLog.LogNotice(StringTable.Wy());
                return string.Empty;
            }

            List<string> speechStrings = new List<string>();
            // A true result means the list is already complete, holding either the generic message
            // or the full requirement chain, so it is spoken as it stands and the normal path is
            // skipped.
            if (TryAddUnselectableNonMetaReason(upgradeSkillButton, skillButton, speechStrings))
            {
                return CharacterSheetTargetSpeech.Build(speechStrings.ToArray());
            }

            // For a skill that is not selectable, a suffixed id is reduced to its base, so the
            // base skill is the one described.
            string skillId = ResolveSkillId(upgradeSkillButton, skillButton);
            ActorDataSkill skill = ResolveSkill(skillId);
            if (skill == null)
            {
                ModLog.LogNotice(StringTable.WZ() + skillId);
                return string.Empty;
            }

            // Speech order is the art-bonus cue, then name, then top bar, then resulting state.
            AddArtBonusSpeech(upgradeSkillButton, skillButton, speechStrings);
            AddSpeechString(speechStrings, SkillDescription.GetNameText(skill));
            AddSpeechString(speechStrings, SkillDescription.GetTopBarString(skill, null));
            AddResultingStateSpeech(speechStrings, skill, skillButton.ActorGuid);

            return CharacterSheetTargetSpeech.Build(speechStrings.ToArray());
        }

        /// <summary>
        /// Returns false only when the screen and actor are both found and the skill is selectable.
        /// In every other case it returns true after adding speech.
        /// </summary>
        private static bool TryAddUnselectableNonMetaReason(
            UpgradeSkillButton upgradeSkillButton,
            SkillButtonBhv skillButton,
            List<string> speechStrings)
        {
            Assets.Code.UI.Screens.InnUpgradeSkillsBhv innUpgradeSkillsBhv =
                upgradeSkillButton.GetComponentInParent<Assets.Code.UI.Screens.InnUpgradeSkillsBhv>(true);
            ActorInstance actorInstance = skillButton.ActorInstance;

            if (innUpgradeSkillsBhv == null || actorInstance == null)
            {
                ModLog.LogNotice(StringTable.Wz() + skillButton.SkillId);
                AddSpeechString(speechStrings, Loc.Get(StringTable.Text476()));
                return true;
            }

            // A selectable skill takes the normal description path in DescribeSkillButton.
            if (IsSelectableForUpgrade(innUpgradeSkillsBhv, actorInstance, skillButton.SkillId))
            {
                return false;
            }

            // If the chain cannot be resolved, only the generic message is spoken.
            if (!TryGetNonMetaSkillChain(
                skillButton.SkillId,
                out List<ActorDataSkill> requirementSkillsForSpeech,
                out ActorDataSkill nonMetaRequirementSkill,
                out IReadOnlyList<string> requirementIdsForFootnote))
            {
                AddSpeechString(speechStrings, Loc.Get(StringTable.Text476()));
                return true;
            }

            // TryGetNonMetaSkillChain guarantees at least one entry, so the last resolved
            // requirement is always present. It is the one named and described, which in the
            // fallback case is the base skill.
            ActorDataSkill displayedSkill = requirementSkillsForSpeech[requirementSkillsForSpeech.Count - 1];
            AddArtBonusSpeech(upgradeSkillButton, skillButton, speechStrings);
            AddSpeechString(speechStrings, SkillDescription.GetNameText(displayedSkill));
            AddSpeechString(speechStrings, Loc.Get(StringTable.wA()));
            // Every resolved requirement's top bar is spoken, in the order in which the
            // requirements were resolved.
            for (int requirementIndex = 0; requirementIndex < requirementSkillsForSpeech.Count; requirementIndex++)
            {
                AddSpeechString(
                    speechStrings,
                    SkillDescription.GetTopBarString(requirementSkillsForSpeech[requirementIndex], null));
            }

            AddResultingStateSpeech(speechStrings, displayedSkill, skillButton.ActorGuid);

            // After the requirements comes a second heading, then the target skill's upgrade top
            // bar with the requirement ids as footnote, then its results.
            AddSpeechString(speechStrings, Loc.Get(StringTable.wa()));
            AddSpeechString(
                speechStrings,
                SkillDescription.GetUpgradeTopBarString(
                    nonMetaRequirementSkill,
                    requirementIdsForFootnote));
            AddResultingStateSpeech(speechStrings, nonMetaRequirementSkill, skillButton.ActorGuid);
            return true;
        }

        /// <summary>
        /// Needs both libraries. An UnlockDefinition for the id supplies the requirement ids and,
        /// through m_Id, the target skill. Without one, the id is treated as a base plus the
        /// StringTable.rv() suffix: if it ends with the suffix, the base is the id minus two
        /// characters; otherwise the base is the id itself. The requirement is then the base skill
        /// and the target is base plus suffix. Succeeds only if at least one requirement and the
        /// target both resolve.
        /// </summary>
        private static bool TryGetNonMetaSkillChain(
            string selectedSkillId,
            out List<ActorDataSkill> requirementSkillsForSpeech,
            out ActorDataSkill nonMetaRequirementSkill,
            out IReadOnlyList<string> requirementIdsForFootnote)
        {
            requirementSkillsForSpeech = new List<ActorDataSkill>();
            nonMetaRequirementSkill = null;
            requirementIdsForFootnote = null;

            if (!SingletonMonoBehaviour<Library<string, ActorDataSkill>>.HasInstance(false))
            {
                ModLog.LogNotice(StringTable.wB() + selectedSkillId);
                return false;
            }

            if (!SingletonMonoBehaviour<Library<string, UnlockDefinition>>.HasInstance(false))
            {
                ModLog.LogNotice(StringTable.wb() + selectedSkillId);
                return false;
            }

            UnlockDefinition unlockDefinition =
                SingletonMonoBehaviour<Library<string, UnlockDefinition>>.Instance.GetLibraryElement(selectedSkillId);
            if (unlockDefinition != null)
            {
                // The footnote receives every requirement id, including ids that resolve to no
                // skill. Those are skipped only in the speech list.
                requirementIdsForFootnote = unlockDefinition.RequirementIds;
                for (int requirementIndex = 0; requirementIndex < unlockDefinition.RequirementIds.Count; requirementIndex++)
                {
                    ActorDataSkill requirementSkill = ResolveLibrarySkill(unlockDefinition.RequirementIds[requirementIndex]);
                    if (requirementSkill != null)
                    {
                        requirementSkillsForSpeech.Add(requirementSkill);
                    }
                }

                nonMetaRequirementSkill = ResolveLibrarySkill(unlockDefinition.m_Id);
            }
            else
            {
                string baseSkillId = selectedSkillId.EndsWith(StringTable.rv())
                    ? selectedSkillId.Remove(selectedSkillId.Length - 2)
                    : selectedSkillId;
                requirementIdsForFootnote = new[] { baseSkillId };

                ActorDataSkill upgradeSourceSkill = ResolveLibrarySkill(baseSkillId);
                if (upgradeSourceSkill != null)
                {
                    requirementSkillsForSpeech.Add(upgradeSourceSkill);
                }

                nonMetaRequirementSkill = ResolveLibrarySkill(
                    baseSkillId + StringTable.rv());
            }

            // A chain with no resolvable requirement or no target is treated as a failure and
            // logged.
            if (requirementSkillsForSpeech.Count > 0 && nonMetaRequirementSkill != null)
            {
                return true;
            }

            ModLog.LogNotice(StringTable.wC() + selectedSkillId);
            return false;
        }

        /// <summary>
        /// A null result list adds nothing, and blank entries are dropped by AddSpeechString. The
        /// actor guid ties the result strings to that hero.
        /// </summary>
        private static void AddResultingStateSpeech(
            List<string> speechStrings,
            ActorDataSkill skill,
            uint actorGuid)
        {
            List<string> resultStrings =
                SkillDescription.GetResultStringsByTargetType(skill, false, actorGuid);
            if (resultStrings == null)
            {
                return;
            }

            for (int resultIndex = 0; resultIndex < resultStrings.Count; resultIndex++)
            {
                AddSpeechString(speechStrings, resultStrings[resultIndex]);
            }
        }

        /// <summary>
        /// Keeps the id unchanged when the screen or actor is missing or the skill is selectable.
        /// Otherwise it strips the suffix so that the base skill is looked up.
        /// </summary>
        private static string ResolveSkillId(
            UpgradeSkillButton upgradeSkillButton,
            SkillButtonBhv skillButton)
        {
            Assets.Code.UI.Screens.InnUpgradeSkillsBhv innUpgradeSkillsBhv =
                upgradeSkillButton.GetComponentInParent<Assets.Code.UI.Screens.InnUpgradeSkillsBhv>(true);

            ActorInstance actorInstance = skillButton.ActorInstance;
            if (innUpgradeSkillsBhv == null || actorInstance == null
                || IsSelectableForUpgrade(
                    innUpgradeSkillsBhv,
                    actorInstance,
                    skillButton.SkillId))
            {
                return skillButton.SkillId;
            }

            if (skillButton.SkillId.EndsWith(StringTable.rv()))
            {
                return skillButton.SkillId.Remove(
                    skillButton.SkillId.Length - 2);
            }

            return skillButton.SkillId;
        }

        /// <summary>
        /// Unlike ResolveSkillId, this decides by unlock state. The suffix is stripped only when
        /// the skill is neither selected for unlock nor already unlocked for the actor, giving the
        /// id whose equipped state is checked.
        /// </summary>
        private static string ResolveStateCueSkillId(
            UpgradeSkillButton upgradeSkillButton,
            SkillButtonBhv skillButton)
        {
            string skillId = skillButton.SkillId;
            Assets.Code.UI.Screens.InnUpgradeSkillsBhv innUpgradeSkillsBhv =
                upgradeSkillButton.GetComponentInParent<Assets.Code.UI.Screens.InnUpgradeSkillsBhv>(true);
            ActorInstance actorInstance = skillButton.ActorInstance;
            if (innUpgradeSkillsBhv == null || actorInstance == null)
            {
                return skillId;
            }

            if (!innUpgradeSkillsBhv.IsSkillSelectedForUnlock(actorInstance, skillId)
                && !actorInstance.UnlockContainer.GetIsUnlocked(skillId)
                && skillId.EndsWith(StringTable.rv()))
            {
                skillId = skillId.Remove(skillId.Length - 2);
            }

            return skillId;
        }

        /// <summary>
        /// Adds the Text629 cue only when the resolved id appears in the actor's equipped combat
        /// skill ids. A missing actor is logged and adds nothing.
        /// </summary>
        private static void AddArtBonusSpeech(
            UpgradeSkillButton upgradeSkillButton,
            SkillButtonBhv skillButton,
            List<string> speechStrings)
        {
            if (skillButton.ActorInstance == null)
            {
                ModLog.LogNotice(StringTable.wc() + skillButton.SkillId);
                return;
            }

            string sharedSlotSkillId = ResolveStateCueSkillId(upgradeSkillButton, skillButton);
            if (!ListUtils.Contains(
                    skillButton.ActorInstance.GetEquippedCombatSkillIds(),
                    sharedSlotSkillId))
            {
                return;
            }

            AddSpeechString(speechStrings, Loc.Get(StringTable.Text629()));
        }

        /// <summary>
        /// Three cases are checked in order. A skill selected for unlock counts as selectable only
        /// if its suffixed id is also selected for upgrade. A skill selected for upgrade counts as
        /// selectable. Any other skill counts only if the actor has that combat skill instance and
        /// it is upgraded.
        /// </summary>
        private static bool IsSelectableForUpgrade(
            Assets.Code.UI.Screens.InnUpgradeSkillsBhv innUpgradeSkillsBhv,
            ActorInstance actorInstance,
            string skillId)
        {
            if (innUpgradeSkillsBhv.IsSkillSelectedForUnlock(actorInstance, skillId))
            {
                return innUpgradeSkillsBhv.IsSkillSelectedForUpgrade(
                    actorInstance,
                    skillId + StringTable.rv());
            }

            if (innUpgradeSkillsBhv.IsSkillSelectedForUpgrade(actorInstance, skillId))
            {
                return true;
            }

            SkillInstance combatSkillInstance = actorInstance.GetCombatSkillInstance(skillId);
            return combatSkillInstance != null && combatSkillInstance.GetIsUpgraded();
        }

        /// <summary>
        /// If the exact id is not found and ends with the suffix, the lookup is retried with the
        /// last two characters removed. For example, a missing suffixed id falls back to its base
        /// skill.
        /// </summary>
        private static ActorDataSkill ResolveSkill(string skillId)
        {
            if (!SingletonMonoBehaviour<Library<string, ActorDataSkill>>.HasInstance(false))
            {
                ModLog.LogNotice(StringTable.wD() + skillId);
                return null;
            }

            ActorDataSkill skill = ResolveLibrarySkill(skillId);
            if (skill != null || string.IsNullOrWhiteSpace(skillId) || !skillId.EndsWith(StringTable.rv()))
            {
                return skill;
            }

            return ResolveLibrarySkill(skillId.Remove(skillId.Length - 2));
        }

        /// <summary>
        /// A blank id or a missing library returns null instead of querying the library.
        /// </summary>
        private static ActorDataSkill ResolveLibrarySkill(string skillId)
        {
            return !SingletonMonoBehaviour<Library<string, ActorDataSkill>>.HasInstance(false)
                   || string.IsNullOrWhiteSpace(skillId)
                ? null
                : SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(skillId);
        }

        /// <summary>
        /// Text is sanitized with TextSanitizer.ForLog, and empty or whitespace results are
        /// dropped, so Build never receives a blank part.
        /// </summary>
        private static void AddSpeechString(List<string> speechStrings, string input)
        {
            string output = Dd2Accessibility.Text.TextSanitizer.ForLog(input);
            if (!string.IsNullOrWhiteSpace(output))
            {
                speechStrings.Add(output);
            }
        }
    }
}
