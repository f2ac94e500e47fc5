namespace Dd2Accessibility
{
    /// <summary>
    /// Names the language Loc speaks in. The game's localization, as the add-on reaches it, only
    /// turns keys into text and exposes no language setting, so the answer is English, the
    /// language of the table the add-on ships.
    /// </summary>
    public static class UiLanguageResolver
    {
        public static string Resolve()
        {
            return "en";
        }
    }
}
