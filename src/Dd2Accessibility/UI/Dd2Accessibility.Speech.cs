/*
 * Formats the game-over results into one screen-reader string. BuildScoreRow merges a score reason
 * with its value. BuildSummary joins the title, details, section label, rows, localized total and
 * continue label in that order and drops blank parts. The parts are joined with no separator, so
 * every part except the total is given closing punctuation to keep a pause between items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Code.UI.DataContext;
using Assets.Code.UI.Tooltips;
using Assets.Code.UI.Widgets;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Dd2Accessibility.UI
{
    public static class GameOverResultsSpeechContent
    {
        public static string BuildScoreRow(string reason, string value)
        {
            string sanitizedReason = Text.TextSanitizer.ForLog(reason);
            string sanitizedValue = Text.TextSanitizer.ForLog(value);
            if (string.IsNullOrWhiteSpace(sanitizedReason)) return sanitizedValue;
            if (string.IsNullOrWhiteSpace(sanitizedValue)) return sanitizedReason;
            // Joined directly with no space: reason "Kills:" and value "30" give "Kills:30".
            return sanitizedReason + sanitizedValue;
        }

        public static string BuildSummary(
            string title,
            string details,
            string sectionLabel,
            IEnumerable<string> scoreRows,
            string totalScore,
            string continueLabel)
        {
            List<string> parts = new List<string>();
            AppendUtterance(parts, title);
            AppendUtterance(parts, details);
            AppendUtterance(parts, sectionLabel);

            if (scoreRows != null)
            {
                foreach (string scoreRow in scoreRows)
                    AppendUtterance(parts, scoreRow);
            }

            string sanitizedTotalScore = Text.TextSanitizer.ForLog(totalScore);
            if (!string.IsNullOrWhiteSpace(sanitizedTotalScore))
                parts.Add(Localization.Loc.Get("game_over_total_announcement",
                    sanitizedTotalScore));

            AppendUtterance(parts, continueLabel);
            return string.Join(string.Empty, parts.ToArray());
        }

        private static void AppendUtterance(List<string> parts, string value)
        {
            string sanitizedValue = Text.TextSanitizer.ForLog(value);
            if (!string.IsNullOrWhiteSpace(sanitizedValue))
                parts.Add(EnsureSentencePause(sanitizedValue));
        }

        private static string EnsureSentencePause(string value)
        {
            // ASCII and full-width terminators both count; anything else, including a trailing
            // colon, gets "。" appended, so "Victory" becomes "Victory。".
            if (value.EndsWith(".") || value.EndsWith("。") || value.EndsWith("！") ||
                value.EndsWith("?") || value.EndsWith("!") || value.EndsWith("？"))
            {
                return value;
            }

            return value + "。";
        }
    }
}
