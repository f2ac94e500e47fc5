/*
 * Turns a single score row on the game-over results screen into a spoken string. It finds the
 * GameOverScoreLabelBhv that owns the row object. It then reads that label's private data context,
 * and the context's private values list, through reflection, and looks up the validity, reason and
 * value entries by key. Each failure along the way logs a warning and gives a null, empty or
 * default result instead of throwing, so a row that cannot be read comes back as an empty string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using App.Text;
using Assets.Code.Data;
using Diagnostics;
using Dd2Accessibility.Text;
using Dd2Accessibility.UI;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Accessibility
{
    internal static class ScoreRowReader
    {
        private const string ScoreReasonElementKey = "score_reason";
        private const string ScoreValueElementKey = "score_value";
        private const string ValidScoreElementKey = "valid_score";
        /// <summary>
        /// Resolved once when the class is first used; if the game type lacks the field these stay
        /// null, and each later read logs a warning instead of throwing.
        /// </summary>
        private static readonly FieldInfo ScoreLabelDataContextField =
            AccessTools.Field(typeof(GameOverScoreLabelBhv), "dataContext");
        private static readonly FieldInfo DataContextValuesField =
            AccessTools.Field(typeof(DataContextBhv), "values");

        public static string ReadScoreRow(GameObject scoreRowObject)
        {
            if (scoreRowObject == null) return string.Empty;

            GameOverScoreLabelBhv scoreLabel =
                scoreRowObject.GetComponentInParent<GameOverScoreLabelBhv>(true);
            if (scoreLabel == null) return string.Empty;

            DataContextBhv scoreDataContext =
                GetDataContext(ScoreLabelDataContextField, scoreLabel, "dataContext");
            // A missing valid_score entry or an unreadable context counts as valid because of the
            // true default; only an explicit false suppresses the row.
            if (!ReadBool(scoreDataContext, ValidScoreElementKey, true)) return string.Empty;

            string reason = ReadString(scoreDataContext, ScoreReasonElementKey);
            string value = ReadString(scoreDataContext, ScoreValueElementKey);
            return GameOverResultsSpeechContent.BuildScoreRow(reason, value);
        }

        /// <summary>
        /// Returns null both when the read fails and when the field holds something other than a
        /// DataContextBhv; only the second case gets this extra warning, because GetFieldValue has
        /// already logged the failures.
        /// </summary>
        private static DataContextBhv GetDataContext(FieldInfo field, object instance, string fieldPath)
        {
            object value = GetFieldValue(field, instance, fieldPath);
            DataContextBhv dataContext = value as DataContextBhv;
            if (value != null && dataContext == null)
                ModLog.LogWarning2("GameOverResults skipped: " + fieldPath);
            return dataContext;
        }

        private static string ReadString(DataContextBhv dataContext, string key)
        {
            IReadDataContextValue value = FindValue(dataContext, key);
            return value == null ? string.Empty : value.StringValue;
        }

        private static bool ReadBool(DataContextBhv dataContext, string key, bool defaultValue)
        {
            IReadDataContextValue value = FindValue(dataContext, key);
            return value == null ? defaultValue : value.BoolValue;
        }

        private static IReadDataContextValue FindValue(DataContextBhv dataContext, string key)
        {
            if (dataContext == null)
            {
                ModLog.LogWarning2("GameOverResults value skipped: null data context for key " + key +
                    StringTable.Text468());
                return null;
            }

            if (DataContextValuesField == null)
            {
                ModLog.LogWarning2("GameOverResults value skipped: values field missing");
                return null;
            }

            IEnumerable values =
                GetFieldValue(DataContextValuesField, dataContext, "values") as
                    IEnumerable;
            if (values == null)
            {
                ModLog.LogWarning2("GameOverResults value skipped: values null for key " + key + ".");
                return null;
            }

            // Linear scan that returns the first entry whose Key equals the requested key exactly;
            // elements that are not IReadDataContextValue are ignored, and with duplicate keys the
            // earlier entry wins.
            foreach (object valueObject in values)
            {
                IReadDataContextValue value = valueObject as IReadDataContextValue;
                if (value != null && value.Key == key) return value;
            }

            return null;
        }

        private static object GetFieldValue(FieldInfo field, object instance, string fieldPath)
        {
            if (field == null)
            {
                ModLog.LogWarning2("GameOverResults field missing: " + fieldPath);
                return null;
            }

            if (instance == null)
            {
                ModLog.LogWarning2("GameOverResults field skipped: " + fieldPath + " owner null");
                return null;
            }

            // A reflection exception is logged with the field path and turned into null, so the
            // caller falls back to empty text instead of failing.
            try
            {
                return field.GetValue(instance);
            }
            catch (Exception exception)
            {
                ModLog.LogWarning2("GameOverResults field failed: " + fieldPath + " " + exception.Message);
                return null;
            }
        }
    }
}
