using Diagnostics;

namespace Dd2Accessibility.Services
{
    /// <summary>
    /// Hands every spoken text to the player's screen reader and keeps it in the speech history,
    /// which the history hotkeys step through.
    /// </summary>
    public static class ScreenReaderService
    {
        /// <summary>Log label for keys the add-on listens for on a screen.</summary>
        public const string PrefixListenMode = "listen";

        private static SpeechHistoryState _history;

        /// <summary>
        /// Starts a new, empty history whose size limit is read from ModConfig each time a text is
        /// recorded. Runs before anything is said (CorePlugin.Awake).
        /// </summary>
        public static void Initialize()
        {
            _history = new SpeechHistoryState(() => ModConfig.SpeechHistoryMaxEntries);
            ModLog.LogNotice("Screen reader service started.");
        }

        /// <summary>
        /// Blank text (null, empty or whitespace) is not spoken.
        /// </summary>
        public static void Say(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            _history.Record(text);
            Speak("say", text);
        }

        /// <summary>
        /// History entries are spoken without being recorded again, so stepping keeps its place.
        /// </summary>
        public static void ReadPreviousHistory()
        {
            Speak("history", _history.GetPreviousHistorySpeech());
        }

        public static void ReadNextHistory()
        {
            Speak("history", _history.GetNextHistorySpeech());
        }

        public static void Shutdown()
        {
            ModLog.LogNotice("Screen reader service stopped.");
        }

        private static void Speak(string label, string text)
        {
            ModLog.LogLabeled(label, text);
            ScreenReader.Speak(text);
        }
    }
}

namespace Dd2Accessibility.Common
{
    // SpeechHistoryState imports this namespace, which holds no type; declaring it lets that
    // using directive resolve.
}
