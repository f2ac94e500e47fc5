/*
 * Builds and speaks the game-over summary when the results score widget is read.
 * ReadGameOverScreen only remembers the screen widget in a static field. ReadResultsScore later
 * pairs the score widget with its parent screen, or with that remembered one, and gathers the
 * title, details, section label, score rows, total and continue prompt from private data contexts
 * and child texts. It hands them to GameOverResultsSpeechContent.BuildSummary and sends a
 * non-blank result to ScreenReaderService.Say. Every reflection step logs a warning and yields
 * null or empty text when a field is missing, its owner is null or the read throws, so a partly
 * readable screen still gives a shorter utterance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using App.Text;
using Assets.Code.Data;
using Assets.Code.UI;
using Assets.Code.UI.Widgets;
using Diagnostics;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Dd2Accessibility.UI;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace Accessibility
{
    internal static class GameOverSpeaker
    {
        /// <summary>
        /// The data-context keys are matched against entry keys, except game_over_reason, which
        /// GetActiveLocalizedText compares with a child GameObject's name.
        /// </summary>
        private const string GameOverTitleElementKey = "game_over_title";
        private const string GameOverDetailsElementKey = "game_over_details";
        private const string GameOverReasonElementKey = "game_over_reason";
        private const string ScoreReasonElementKey = "score_reason";
        private const string ScoreValueElementKey = "score_value";
        private const string ValidScoreElementKey = "valid_score";
        private const string TotalScoreElementKey = "total_score";
        /// <summary>
        /// Resolved once at type initialisation against private game fields; a null here means the
        /// field was not found, and each use then logs "field missing".
        /// </summary>
        private static readonly FieldInfo GameOverDataContextField =
            AccessTools.Field(typeof(GameOverScreenWidgetBhv), "dataContext");
        private static readonly FieldInfo GameOverTitleField =
            AccessTools.Field(typeof(GameOverScreenWidgetBhv), "title");
        private static readonly FieldInfo ResultsDataContextField =
            AccessTools.Field(typeof(ResultsScoreUIWidgetBhv), "dataContext");
        private static readonly FieldInfo ResultsScoreLabelsField =
            AccessTools.Field(typeof(ResultsScoreUIWidgetBhv), "scoreLabels");
        private static readonly FieldInfo ScoreLabelDataContextField =
            AccessTools.Field(typeof(GameOverScoreLabelBhv), "dataContext");
        private static readonly FieldInfo DataContextValuesField =
            AccessTools.Field(typeof(DataContextBhv), "values");
        /// <summary>
        /// Written only by ReadGameOverScreen and read only as a fallback; it is never cleared
        /// here, so it can still refer to an earlier screen when the score widget has no
        /// GameOverScreenWidgetBhv above it.
        /// </summary>
        private static GameOverScreenWidgetBhv trackedGameOverScreen;

        public static void ReadGameOverScreen(GameOverScreenWidgetBhv gameOverScreen)
        {
            // Stored even when null, which removes any earlier screen from the fallback.
            trackedGameOverScreen = gameOverScreen;
            ModLog.LogNotice("GameOverResults owner: " +
                (gameOverScreen == null ? "null" : gameOverScreen.name));
        }

        public static void ReadResultsScore(ResultsScoreUIWidgetBhv resultsScoreUI)
        {
            if (resultsScoreUI == null)
            {
                ModLog.LogWarning2("GameOverResults skipped: scoreUI null");
                return;
            }

            // The parent search wins over the tracked screen. With neither one, the title, the
            // screen's details and the continue label come back empty with warnings, but the score
            // widget's own values are still spoken.
            GameOverScreenWidgetBhv gameOverScreen = resultsScoreUI.GetComponentInParent<GameOverScreenWidgetBhv>(true)
                                                     ?? trackedGameOverScreen;
            string utterance = BuildUtterance(gameOverScreen, resultsScoreUI);
            // Whitespace-only summaries are logged and not sent to the screen reader.
            if (string.IsNullOrWhiteSpace(utterance))
            {
                ModLog.LogNotice("GameOverResults skipped: empty result utterance");
                return;
            }

            ModLog.LogNotice("GameOverResults speaking: " + TextSanitizer.ForLog(utterance));
            ScreenReaderService.Say(utterance);
        }

        private static string BuildUtterance(GameOverScreenWidgetBhv gameOverScreen, ResultsScoreUIWidgetBhv resultsScoreUI)
        {
            DataContextBhv gameOverDataContext =
                GetDataContext(GameOverDataContextField, gameOverScreen, "dataContext");
            DataContextBhv resultsDataContext =
                GetDataContext(ResultsDataContextField, resultsScoreUI, "dataContext");
            string title = ReadString(gameOverDataContext, GameOverTitleElementKey);
            // Details come from the score widget first; the screen's context is consulted only
            // when that value is blank, so the widget's text wins when both are set.
            string details = ReadString(resultsDataContext, GameOverDetailsElementKey);
            if (string.IsNullOrWhiteSpace(details))
                details = ReadString(gameOverDataContext, GameOverDetailsElementKey);

            // The section label is not a data-context value: it is the first visible, enabled,
            // non-blank TMP_Text under the score widget whose GameObject is named
            // game_over_reason.
            string sectionLabel = GetActiveLocalizedText(resultsScoreUI.gameObject, GameOverReasonElementKey);
            List<string> scoreRows = BuildScoreRows(resultsScoreUI);
            string total = ReadString(resultsDataContext, TotalScoreElementKey);
            string continueLabel = BuildContinueLabel(gameOverScreen);
            return GameOverResultsSpeechContent.BuildSummary(
                title,
                details,
                sectionLabel,
                scoreRows,
                total,
                continueLabel);
        }

        /// <summary>
        /// Rows keep the order of the scoreLabels collection; a label whose valid_score is false
        /// adds nothing, and neither does one whose combined row is blank.
        /// </summary>
        private static List<string> BuildScoreRows(ResultsScoreUIWidgetBhv resultsScoreUI)
        {
            List<string> rows = new List<string>();
            foreach (GameOverScoreLabelBhv scoreLabel in GetScoreLabels(resultsScoreUI))
            {
                DataContextBhv scoreDataContext =
                    GetDataContext(ScoreLabelDataContextField, scoreLabel, "dataContext");
                if (!ReadBool(scoreDataContext, ValidScoreElementKey, true)) continue;

                string reason = ReadString(scoreDataContext, ScoreReasonElementKey);
                string value = ReadString(scoreDataContext, ScoreValueElementKey);
                string row = GameOverResultsSpeechContent.BuildScoreRow(reason, value);
                if (!string.IsNullOrWhiteSpace(row)) rows.Add(row);
            }

            return rows;
        }

        private static IEnumerable<GameOverScoreLabelBhv> GetScoreLabels(ResultsScoreUIWidgetBhv resultsScoreUI)
        {
            // The cast to IEnumerable sends a missing field, a null value and a non-enumerable
            // value through the same logged early exit.
            IEnumerable labels =
                GetFieldValue(ResultsScoreLabelsField, resultsScoreUI, "scoreLabels") as IEnumerable;
            if (labels == null)
            {
                ModLog.LogWarning2("GameOverResults skipped: score label collection null");
                // Because this is an iterator, the reflection read and this warning happen only
                // when BuildScoreRows starts enumerating.
                yield break;
            }

            foreach (object labelObject in labels)
            {
                // Elements are handled untyped: any element exposing a public gameObject property
                // works, and the label component is then taken from that GameObject itself, not
                // from its children or parents.
                GameObject scoreLabelGameObject = GetGameObject(labelObject);
                GameOverScoreLabelBhv scoreLabel = scoreLabelGameObject == null
                    ? null
                    : scoreLabelGameObject.GetComponent<GameOverScoreLabelBhv>();
                if (scoreLabel != null) yield return scoreLabel;
            }
        }

        private static GameObject GetGameObject(object instance)
        {
            if (instance == null) return null;
            // The property is looked up on each element's runtime type, so an element type without
            // it is logged as a missing property once per element.
            return GetPropertyValue(instance.GetType().GetProperty("gameObject"), instance, "gameObject") as
                GameObject;
        }

        private static string BuildContinueLabel(GameOverScreenWidgetBhv gameOverScreen)
        {
            // The screen's private title field is read as a GameObject, and its first TMP_Text,
            // including inactive children, supplies the continue prompt; a value of any other type
            // gives empty text.
            GameObject continueLabel =
                GetFieldValue(GameOverTitleField, gameOverScreen, "title") as GameObject;
            if (continueLabel == null) return string.Empty;

            TMP_Text text = continueLabel.GetComponentInChildren<TMP_Text>(true);
            return text == null ? string.Empty : text.text;
        }

        private static string GetActiveLocalizedText(GameObject parent, string objectName)
        {
            if (parent == null) return string.Empty;
            foreach (TMP_Text text in parent.GetComponentsInChildren<TMP_Text>(true))
            {
                if (text == null) continue;
                // The search includes inactive objects, so hidden or disabled texts are filtered
                // out here explicitly.
                if (!text.gameObject.activeInHierarchy || !text.enabled) continue;
                if (text.gameObject.name != objectName) continue;
                if (string.IsNullOrWhiteSpace(text.text)) continue;
                return text.text;
            }

            return string.Empty;
        }

        private static DataContextBhv GetDataContext(FieldInfo field, object instance, string fieldPath)
        {
            object value = GetFieldValue(field, instance, fieldPath);
            DataContextBhv dataContext = value as DataContextBhv;
            // Only a non-null value of the wrong type is reported here; a field that exists but
            // holds null passes silently, and FindValue then logs it once per key.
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
            // A missing key or an unreadable context returns defaultValue, which BuildScoreRows
            // passes as true.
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
                GetFieldValue(DataContextValuesField, dataContext, "values") as IEnumerable;
            if (values == null)
            {
                ModLog.LogWarning2("GameOverResults value skipped: values null for key " + key + ".");
                return null;
            }

            // The first entry with an exactly equal Key wins; other element types are skipped, and
            // no match returns null so callers use their empty or default value.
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

        private static object GetPropertyValue(PropertyInfo property, object instance, string propertyPath)
        {
            if (property == null)
            {
                ModLog.LogWarning2("GameOverResults property missing: " + propertyPath);
                return null;
            }

            if (instance == null)
            {
                ModLog.LogWarning2("GameOverResults property skipped: " + propertyPath + " owner null");
                return null;
            }

            try
            {
                // The index argument is null because only parameterless properties such as
                // gameObject are read.
                return property.GetValue(instance, null);
            }
            catch (Exception exception)
            {
                ModLog.LogWarning2("GameOverResults property failed: " + propertyPath + " " + exception.Message);
                return null;
            }
        }
    }
}
