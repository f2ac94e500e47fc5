/*
 * Gives the text to speak for one focused UI element, but only when that element sits under the
 * academic view's named root. GetElementText tries readers in priority order: a status token, an
 * enemy skill or a skill unlock found on the element or its parents, and finally the first visible
 * label below the element. The first reader to return non-blank text wins, so a later reader runs
 * only when every earlier one produced nothing. Token labels are read from fields looked up by
 * name once, when the class is first used.
 */
using System.Collections.Generic;
using System.Reflection;
using App.Text;
using Assets.Code.Skill;
using Assets.Code.UI;
using Dd2Accessibility.Text;
using Diagnostics;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace AltarAccessibility
{
    /// <summary>
    /// Describes a focused element inside the academic view: a status token,
    /// an enemy skill, a skill unlock, or else the first visible text below it.
    /// </summary>
    internal static class AcademicViewElementText
    {
        /// <summary>
        /// These fields use the same names as AcademicViewAnnouncer's token fields. A failed lookup
        /// stores null, which GetFieldValue logs before returning null.
        /// </summary>
        private static readonly FieldInfo StateTokenNameField =
            AccessTools.Field(typeof(CharacterStateViewTokenBhv), StringTable.CachedText135());

        private static readonly FieldInfo StateTokenSubtitleField =
            AccessTools.Field(typeof(CharacterStateViewTokenBhv), StringTable.CachedText136());

        private static readonly FieldInfo EnemySkillNameField =
            AccessTools.Field(typeof(TokenViewEnemySkillBhv), StringTable.CachedText137());

        private static readonly FieldInfo EnemySkillEffectField =
            AccessTools.Field(typeof(TokenViewEnemySkillBhv), StringTable.CachedText138());

        private static readonly FieldInfo EnemySkillAdvantageField =
            AccessTools.Field(typeof(TokenViewEnemySkillBhv), StringTable.CachedText139());

        /// <summary>
        /// True when the object lies below the view's named root transform.
        /// </summary>
        internal static bool IsWithinView(GameObject element)
        {
            // The walk starts at the element itself, so the root object counts as within the view.
            return element != null && HasAncestorNamed(element.transform, StringTable.CachedText151());
        }

        internal static string GetElementText(GameObject element)
        {
            if (!IsWithinView(element))
            {
                return string.Empty;
            }

            // A blank result, including one caused by a missing token, falls through to the next
            // reader instead of being returned.
            string stateToken = ReadStateToken(element);
            if (!string.IsNullOrWhiteSpace(stateToken))
            {
                return stateToken;
            }

            string enemySkill = ReadEnemySkill(element);
            if (!string.IsNullOrWhiteSpace(enemySkill))
            {
                return enemySkill;
            }

            string skillUnlock = ReadSkillUnlock(element);
            if (!string.IsNullOrWhiteSpace(skillUnlock))
            {
                return skillUnlock;
            }

            return ReadFirstVisibleText(element);
        }

        private static string ReadStateToken(GameObject element)
        {
            // GetComponentInParent with true also finds the component on inactive parents and on
            // the element itself.
            CharacterStateViewTokenBhv token = element.GetComponentInParent<CharacterStateViewTokenBhv>(true);
            if (token == null)
            {
                return string.Empty;
            }

            string name = ReadText(StateTokenNameField, token, StringTable.CachedText122());
            string subtitle = ReadText(StateTokenSubtitleField, token, StringTable.CachedText123());
            return BuildCombinedText(name, subtitle);
        }

        private static string ReadEnemySkill(GameObject element)
        {
            TokenViewEnemySkillBhv token = element.GetComponentInParent<TokenViewEnemySkillBhv>(true);
            if (token == null)
            {
                return string.Empty;
            }

            string name = ReadText(EnemySkillNameField, token, StringTable.CachedText124());
            // The advantage is read only while its label is active and enabled; blank text is then
            // dropped when combining.
            string advantage = ReadActiveText(EnemySkillAdvantageField, token, StringTable.CachedText125());
            string effect = ReadText(EnemySkillEffectField, token, StringTable.CachedText126());
            return BuildCombinedText(name, advantage, effect);
        }

        private static string ReadSkillUnlock(GameObject element)
        {
            LootSkillUnlockBhv unlock = element.GetComponentInParent<LootSkillUnlockBhv>(true);
            // An unlock without a skill id gives empty text, so GetElementText falls back to the
            // first visible label.
            if (unlock == null || string.IsNullOrWhiteSpace(unlock.SkillId))
            {
                return string.Empty;
            }

            string name = TextSanitizer.ForLog(SkillDescription.GetNameText(unlock.SkillId));
            // If the first visible label repeats the skill name exactly, BuildCombinedText keeps
            // the name once.
            string text = ReadFirstVisibleText(unlock.gameObject);
            return BuildCombinedText(name, text);
        }

        private static string ReadFirstVisibleText(GameObject element)
        {
            if (element == null)
            {
                return string.Empty;
            }

            // Inactive children are returned as well and filtered here; the first label that is
            // active, enabled and has text wins.
            foreach (TMP_Text label in element.GetComponentsInChildren<TMP_Text>(true))
            {
                if (label != null
                    && label.gameObject.activeInHierarchy
                    && label.enabled
                    && !string.IsNullOrWhiteSpace(label.text))
                {
                    return TextSanitizer.ForLog(label.text);
                }
            }

            return string.Empty;
        }

        private static string ReadText(FieldInfo field, object instance, string fieldName)
        {
            TMP_Text component = GetFieldValue<TMP_Text>(field, instance, fieldName);
            return TextSanitizer.ForLog(component == null ? string.Empty : component.text);
        }

        private static string ReadActiveText(FieldInfo field, object instance, string fieldName)
        {
            TMP_Text component = GetFieldValue<TMP_Text>(field, instance, fieldName);
            if (component == null
                || !component.gameObject.activeInHierarchy
                || !component.enabled)
            {
                return string.Empty;
            }

            return TextSanitizer.ForLog(component.text);
        }

        /// <summary>
        /// A null instance returns null without logging. GetValue is not wrapped in a try block, so
        /// an exception it throws reaches the caller.
        /// </summary>
        private static T GetFieldValue<T>(FieldInfo field, object instance, string fieldName) where T : class
        {
            if (field == null)
            {
                ModLog.LogWarning2(StringTable.CachedText152() + fieldName + StringTable.CachedText128());
                return default(T);
            }

            if (instance == null)
            {
                return default(T);
            }

            object value = field.GetValue(instance);
            T typed = value as T;
            if (typed == null && value != null)
            {
                ModLog.LogWarning2(StringTable.CachedText153() + fieldName + StringTable.CachedText131() + value.GetType().FullName);
            }

            return typed;
        }

        private static string BuildCombinedText(params string[] parts)
        {
            List<string> unique = new List<string>();
            if (parts == null)
            {
                return string.Empty;
            }

            for (int i = 0; i < parts.Length; i++)
            {
                string text = TextSanitizer.ForLog(parts[i]);
                if (!string.IsNullOrWhiteSpace(text) && !ContainsText(unique, text))
                {
                    unique.Add(text);
                }
            }

            return string.Join(StringTable.CachedText133(), unique.ToArray());
        }

        private static bool ContainsText(List<string> values, string text)
        {
            for (int i = 0; i < values.Count; i++)
            {
                if (string.Compare(values[i], text, System.StringComparison.Ordinal) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        private static bool HasAncestorNamed(Transform start, string name)
        {
            // Compares each name exactly with ==, which is case-sensitive, from the start
            // transform up to the scene root.
            for (Transform current = start; current != null; current = current.parent)
            {
                if (current.name == name)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
