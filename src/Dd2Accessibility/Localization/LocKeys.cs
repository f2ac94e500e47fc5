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
    }
}
