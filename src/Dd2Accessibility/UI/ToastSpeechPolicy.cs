namespace Dd2Accessibility.UI
{
    /// <summary>
    /// Takes plain flags, and callers pass the current story and subtitle states.
    /// </summary>
    public static class ToastSpeechPolicy
    {
        /// <summary>
        /// True only when no story is active and no subtitle is being spoken.
        /// </summary>
        public static bool ShouldSpeak(bool storyActive, bool subtitleActive)
        {
            return !storyActive && !subtitleActive;
        }
    }
}
