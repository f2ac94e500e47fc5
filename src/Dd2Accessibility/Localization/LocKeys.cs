namespace Dd2Accessibility.Localization
{
    /// <summary>Localization keys used throughout the mod.</summary>
    public static class LocKeys
    {
        // -- General ---------------------------------------------------------
        public const string NoFocus = "NoFocus";
        // -- Credits ---------------------------------------------------------
        public const string CreditsEnded = "CreditsEnded";
        /// <summary>
        /// Resolved through Loc.Get with position, count and the line text as arguments, in that
        /// order.
        /// </summary>
        public const string CreditsLineFormat = "CreditsLineFormat";
        public const string CreditsFullFormat = "CreditsFullFormat";
        /// <summary>
        /// Also passed straight to string.Format as a format string with the line count.
        /// </summary>
        public const string CreditsLinesAnnounced = "CreditsLinesAnnounced";
        /// <summary>
        /// Used as a format string with the chunk count and the character limit.
        /// </summary>
        public const string CreditsChunkAnnounced = "CreditsChunkAnnounced";
        public const string CreditsNoLines = "CreditsNoLines";
        // -- Speech history --------------------------------------------------
        public const string NoMessageHistory = "NoMessageHistory";

        public static class Debug
        {
            /// <summary>Log label of the debug mode toggle.</summary>
            public const string OutputLabel = "Debug.OutputLabel";
        }

        public static class Mod
        {
            public const string DebugModeEnabled = "Mod.DebugModeEnabled";
            public const string DebugModeDisabled = "Mod.DebugModeDisabled";
        }

        public static class Hotkey
        {
            /// <summary>Logged when the speech history hotkey steps back.</summary>
            public const string SpeechHistoryPreviousEvent = "Hotkey.SpeechHistoryPreviousEvent";
            /// <summary>Logged when the speech history hotkey steps forward.</summary>
            public const string SpeechHistoryNextEvent = "Hotkey.SpeechHistoryNextEvent";
        }
    }
}
