/*
 * Turns a skill-unlock GameObject into spoken text by finding its LootSkillUnlockBhv, looking up
 * the SkillId in the skill library singleton, and joining the skill's name, top-bar text and
 * result strings. Any missing step yields an empty string, and a missing id or skill is logged.
 */
using System;
using System.Collections.Generic;
using App.Text;
using Assets.Code.Library;
using Assets.Code.Skill;
using Dd2Accessibility.Text;
using Dd2Accessibility.UI;
using Diagnostics;
using UnityEngine;

namespace KingdomAccessibility
{
    internal static class SkillUnlockSpeech
    {
        public static string DescribeSkillUnlock(GameObject target)
        {
            if (target == null)
                return string.Empty;

            // The lookup searches upward and includes inactive components, but an inactive unlock
            // is still rejected just below.
            Assets.Code.UI.LootSkillUnlockBhv unlock = target.GetComponentInParent<Assets.Code.UI.LootSkillUnlockBhv>(true);
            if (unlock == null || !unlock.gameObject.activeInHierarchy)
                return string.Empty;

            string skillId = unlock.SkillId;
            if (string.IsNullOrWhiteSpace(skillId))
            {
                ModLog.LogNotice(StringTable.SkillIdMissing());
                return string.Empty;
            }

            ActorDataSkill skill = FindSkill(skillId);
            if (skill == null)
            {
                ModLog.LogNotice(StringTable.SkillNotFoundPrefix() + skillId);
                return string.Empty;
            }

            // Each part is sanitized and dropped if blank, so a skill with no top-bar text still
            // yields its name and results.
            List<string> parts = new List<string>();
            AddPart(parts, SkillDescription.GetNameText(skill));
            AddPart(parts, SkillDescription.GetTopBarString(skill, null));
            List<string> results = SkillDescription.GetResultStringsByTargetType(skill, false, 0u);
            if (results != null)
            {
                for (int index = 0; index < results.Count; index++)
                    AddPart(parts, results[index]);
            }

            return CharacterSheetTargetSpeech.Build(parts.ToArray());
        }

        /// <summary>
        /// The library is read only when HasInstance confirms the singleton exists. If the exact id
        /// misses and it ends with StringTable.SkillIdSuffix(), the lookup is retried once with the
        /// last two characters removed.
        /// </summary>
        private static ActorDataSkill FindSkill(string skillId)
        {
            Library<string, ActorDataSkill> library = Assets.Code.Utils.SingletonMonoBehaviour<Library<string, ActorDataSkill>>.HasInstance(false)
                ? Assets.Code.Utils.SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance
                : null;

            if (library == null)
            {
                ModLog.LogNotice(StringTable.SkillLibraryMissingPrefix() + skillId);
                return null;
            }

            ActorDataSkill skill = library.GetLibraryElement(skillId);
            if (skill != null || string.IsNullOrWhiteSpace(skillId) || !skillId.EndsWith(StringTable.SkillIdSuffix()))
                return skill;

            string baseId = skillId.Remove(skillId.Length - 2);
            return library.GetLibraryElement(baseId);
        }

        private static void AddPart(List<string> parts, string value)
        {
            string sanitized = TextSanitizer.ForLog(value);
            if (!string.IsNullOrWhiteSpace(sanitized))
                parts.Add(sanitized);
        }
    }
}
