/*
 * Speaks the kingdom results screen. OnGameModeChanged records the screen when the mode becomes
 * RESULTS, AnnounceResults speaks a summary only for that recorded screen, and OnResultsModeExited
 * clears the record. TryAnnounceResults repeats just the instructions while the recorded screen is
 * active and the game mode is still RESULTS. The summary reads the title, reason, map name,
 * difficulty and score labels through cached reflection fields, requires all of them, and passes
 * them to KingdomResultsSpeechContent.BuildSummary. On failure, announcements are logged and a
 * localized fallback message is spoken.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using App.Text;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Kingdom.UI;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Dd2Accessibility.UI;
using Diagnostics;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace KingdomAccessibility
{
	internal static class KingdomResultsAnnouncer
	{
		/// <summary>
		/// The only shared state: set on entering RESULTS, cleared on leaving it, and compared by
		/// reference in AnnounceResults.
		/// </summary>
		private static KingdomResultsScreenBhv activeResultsScreen;

		public static void OnGameModeChanged(KingdomResultsScreenBhv screen, GameModeType mode)
		{
			if (mode != GameModeType.RESULTS)
			{
				return;
			}

			if (screen == null)
			{
				reportFailure(StringTable.aAe());
				return;
			}

			activeResultsScreen = screen;
			ModLog.LogNotice(StringTable.aAF() + screen.name);
		}

		public static void AnnounceResults(KingdomResultsScreenBhv screen)
		{
			// Calling this before OnGameModeChanged, or for a different screen instance, reports a
			// failure instead of speaking.
			if (screen == null || !ReferenceEquals(screen, activeResultsScreen))
			{
				reportFailure(StringTable.aAf());
				return;
			}

			if (!tryBuildSummary(screen, out var speech))
			{
				reportFailure(StringTable.aAG());
				return;
			}

			ModLog.LogNotice(StringTable.aAg() + TextSanitizer.ForLog(speech) + StringTable.CachedText252());
			ScreenReaderService.Say(speech);
		}

		public static void OnResultsModeExited(KingdomResultsScreenBhv screen, GameModeType mode)
		{
			if (mode != GameModeType.RESULTS)
			{
				return;
			}

			// A null screen clears the record unconditionally; a different non-null screen leaves
			// it in place.
			if (screen == null || ReferenceEquals(screen, activeResultsScreen))
			{
				activeResultsScreen = null;
				ModLog.LogNotice(StringTable.aAH());
			}
		}

		public static bool TryAnnounceResults()
		{
			// Returns false without speaking when no results screen is active, so the caller can
			// tell whether anything was said.
			if (!isResultsScreenActive())
			{
				return false;
			}

			var instructions = Loc.Get(StringTable.aAh());
			ModLog.LogLabeled(StringTable.CachedText154(), StringTable.aAI() + TextSanitizer.ForLog(instructions) + StringTable.CachedText252());
			ScreenReaderService.Say(instructions);
			return true;
		}

		private static bool tryBuildSummary(KingdomResultsScreenBhv screen, out string summary)
		{
			summary = string.Empty;
			// The || chain stops at the first field that cannot be read, and tryReadField has
			// already logged it.
			if (!tryReadField<TMP_Text>(titleField, screen, StringTable.Text646(), out var titleText) ||
				!tryReadField<TMP_Text>(reasonField, screen, StringTable.aAi(), out var reasonText) ||
				!tryReadField<TMP_Text>(mapNameField, screen, StringTable.aAJ(), out var mapNameText) ||
				!tryReadField<TMP_Text>(difficultyField, screen, StringTable.aAj(), out var difficultyText) ||
				!tryReadField<List<GameObject>>(scoreLabelsField, screen, StringTable.aAK(), out var scoreLabels))
			{
				return false;
			}

			var title = TextSanitizer.ForLog(titleText.text);
			var reason = TextSanitizer.ForLog(reasonText.text);
			var mapName = TextSanitizer.ForLog(mapNameText.text);
			var difficulty = TextSanitizer.ForLog(difficultyText.text);
			// All four texts are required; the log records each sanitized length so the empty one
			// can be identified.
			if (string.IsNullOrWhiteSpace(title) || string.IsNullOrWhiteSpace(reason) || string.IsNullOrWhiteSpace(mapName) || string.IsNullOrWhiteSpace(difficulty))
			{
				ModLog.LogError2(string.Format(StringTable.aAk(), title.Length, reason.Length, mapName.Length, difficulty.Length));
				return false;
			}

			var scoreRows = new List<string>();
			for (var i = 0; i < scoreLabels.Count; i++)
			{
				var labelObject = scoreLabels[i];
				// A single null entry aborts the whole summary rather than skipping that row.
				if (labelObject == null)
				{
					ModLog.LogError2(string.Format(StringTable.aAL(), i));
					return false;
				}

				var label = labelObject.GetComponent<GameOverScoreLabelBhv>();
				if (label == null || !tryReadField<DataContextBhv>(scoreLabelDataField, label, StringTable.CachedText231(), out var data))
				{
					ModLog.LogError2(string.Format(StringTable.aAl(), i));
					return false;
				}

				// Only labels whose data context flag is true become rows, and blank rows from
				// BuildScoreRow are dropped.
				if (data.GetBoolValue(StringTable.RK()))
				{
					var row = GameOverResultsSpeechContent.BuildScoreRow(data.GetStringValue(StringTable.Rk()), data.GetStringValue(StringTable.RL()));
					if (!string.IsNullOrWhiteSpace(row))
					{
						scoreRows.Add(row);
					}
				}
			}

			// The instructions use the same localization key that TryAnnounceResults speaks,
			// placed last in the summary.
			summary = KingdomResultsSpeechContent.BuildSummary(title, reason, mapName, difficulty, scoreRows, Loc.Get(StringTable.aAh()));
			return !string.IsNullOrWhiteSpace(summary);
		}

		/// <summary>
		/// Fails on three cases, each logged: a missing field or owner, an exception while reading,
		/// or a value that is null or not of type T.
		/// </summary>
		private static bool tryReadField<T>(FieldInfo field, object owner, string label, out T value) where T : class
		{
			value = null;
			if (field == null || owner == null)
			{
				ModLog.LogError2(string.Format(StringTable.aAM(), label, owner == null));
				return false;
			}

			try
			{
				value = field.GetValue(owner) as T;
			}
			catch (Exception ex)
			{
				ModLog.LogError2(StringTable.aAm() + label + StringTable.CachedText228() + ex.Message);
				return false;
			}

			if (value == null)
			{
				ModLog.LogError2(StringTable.aAN() + label);
				return false;
			}

			return true;
		}

		private static bool isResultsScreenActive()
		{
			// Besides the stored reference, the object must still be active and the global mode
			// must still be RESULTS.
			return activeResultsScreen != null &&
				activeResultsScreen.gameObject != null &&
				activeResultsScreen.gameObject.activeInHierarchy &&
				GameModeMgr.CurrentMode == GameModeType.RESULTS;
		}

		private static void reportFailure(string reason)
		{
			ModLog.LogError2(StringTable.aAn() + reason);
			// Every failure path also speaks a localized fallback message.
			ScreenReaderService.Say(Loc.Get(StringTable.Ya()));
		}

		/// <summary>
		/// Resolved once when the type initializes; a null handle makes tryReadField fail.
		/// </summary>
		private static readonly FieldInfo titleField = AccessTools.Field(typeof(KingdomResultsScreenBhv), StringTable.Text646());
		private static readonly FieldInfo reasonField = AccessTools.Field(typeof(KingdomResultsScreenBhv), StringTable.aAi());
		private static readonly FieldInfo mapNameField = AccessTools.Field(typeof(KingdomResultsScreenBhv), StringTable.aAJ());
		private static readonly FieldInfo difficultyField = AccessTools.Field(typeof(KingdomResultsScreenBhv), StringTable.aAj());
		private static readonly FieldInfo scoreLabelsField = AccessTools.Field(typeof(KingdomResultsScreenBhv), StringTable.aAK());
		private static readonly FieldInfo scoreLabelDataField = AccessTools.Field(typeof(GameOverScoreLabelBhv), StringTable.CachedText231());
	}
}
