/*
 * Static wrapper around a BepInEx ManualLogSource; until SetLogSource supplies one, every call is
 * dropped. The methods ending in 2 always write at their own level. LogCategory and its shorthands
 * write at info level only while DebugMode is on, prefixed with the tag, as in "[Notice] text".
 */
using App.Text;
using BepInEx.Logging;
using UnityEngine;

namespace Diagnostics
{
    internal static class ModLog
    {
        private static ManualLogSource _logSource;
        private static bool _debugMode;

        public static bool DebugMode
        {
            get { return _debugMode; }
            set { _debugMode = value; }
        }

        public static void SetLogSource(ManualLogSource source)
        {
            _logSource = source;
        }

        public static void LogInfo2(string message)
        {
            _logSource?.LogInfo(message);
        }

        public static void LogWarning2(string message)
        {
            _logSource?.LogWarning(message);
        }

        public static void LogError2(string message)
        {
            _logSource?.LogError(message);
        }

        public static void LogCategory(LogTag tag, string message)
        {
            if (!DebugMode)
                return;
            _logSource?.LogInfo($"[{tag}] {message}");
        }

        public static void LogTrace(string msg) { LogCategory(LogTag.Trace, msg); }

        /// <summary>
        /// Label and message are joined with the StringTable separator into one message under the
        /// Labeled tag.
        /// </summary>
        public static void LogLabeled(string label, string message) { LogCategory(LogTag.Labeled, label + StringTable.LogLabelSeparator() + message); }

        public static void LogNotice(string msg) { LogCategory(LogTag.Notice, msg); }

        public static void LogVerbose(string msg) { LogCategory(LogTag.Verbose, msg); }

        public static void LogDetailed(string msg) { LogCategory(LogTag.Detailed, msg); }
    }
}
