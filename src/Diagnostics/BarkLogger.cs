/*
 * Writes one debug-mode log line per displayed bark, identified either by an actor hash or by a
 * target transform. Both public entry points return at once outside debug mode, then pass their
 * data to LogBarkText. That line holds the game mode, id, name, target, source, frame, display
 * type, the text key looked up in the bark's data context, and the sanitized text. Describe turns
 * any blank field into "<unknown>".
 */
using AltarAccessibility;
using App.Text;
using Assets.Code.Bark;
using Assets.Code.Game;
using Assets.Code.Source;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Dd2Accessibility;
using Dd2Accessibility.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using TMPro;
using UI = UnityEngine.UI;

namespace Diagnostics
{
    internal static class BarkLogger
    {
        private const string BarkTextMarker = "bark_text";

        public static void LogBarkById(
            BarkInstanceBhv bark,
            uint barkHash,
            BarkDisplayType displayType,
            SourceType source,
            string frameFile,
            string text)
        {
            if (!ModLog.DebugMode)
                return;

            // The hash is logged as its decimal string and is also resolved to an actor
            // description, with a fallback name when none is found; the target field stays empty.
            string barkName = ActorNameFormatter.GetActorDescriptionById(
                barkHash,
                StringTable.BarkNameFallback());

            LogBarkText(bark, barkHash.ToString(), barkName, string.Empty, displayType, source, frameFile, text);
        }

        public static void LogBarkByTransform(
            BarkInstanceBhv bark,
            Transform target,
            BarkDisplayType displayType,
            SourceType source,
            string frameFile,
            string text)
        {
            if (!ModLog.DebugMode)
                return;

            // Only the target's object name identifies this bark, so id and name are passed empty
            // and print as "<unknown>".
            LogBarkText(
                bark,
                string.Empty,
                string.Empty,
                target == null ? string.Empty : target.name,
                displayType,
                source,
                frameFile,
                text);
        }

        private static void LogBarkText(
            BarkInstanceBhv bark,
            string barkId,
            string barkName,
            string target,
            BarkDisplayType displayType,
            SourceType source,
            string frameFile,
            string text)
        {
            // The null-conditional lookups leave this null when the bark or its data context is
            // missing.
            string publicTextKey = bark?.DataContext?.GetStringValue(StringTable.BarkTextKey());
            string frameData = TextSanitizer.ForLog(text);

            ModLog.LogNotice($"BarkText[mode={GameModeMgr.CurrentMode}] " +
                $"id={Describe(barkId)} " +
                $"name={Describe(barkName)} " +
                $"target={Describe(target)} " +
                $"source={Describe(source?.GetName())} " +
                $"frame={Describe(frameFile)} " +
                $"displayType={Describe(displayType?.GetName())} " +
                $"barkTextPresent={Describe(publicTextKey)}" +
                StringTable.CachedText251() + Describe(frameData) + StringTable.CachedText252());
        }

        private static string Describe(string value)
        {
            string frameData = TextSanitizer.ForLog(value);
            return string.IsNullOrWhiteSpace(frameData) ? "<unknown>" : frameData;
        }
    }
}
