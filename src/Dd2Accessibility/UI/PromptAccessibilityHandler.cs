/*
 * Entry points for prompts. A readable prompt's native text and action label are combined by
 * PromptSpeechContent, then logged and spoken, or a warning is logged instead when the result is
 * blank. An icon-only prompt is only logged and never spoken.
 */
namespace Dd2Accessibility.UI
{
    public static class PromptAccessibilityHandler
    {
        public static void HandleReadablePrompt(string nativeText, string actionLabel)
        {
            var speech = PromptSpeechContent.Build(nativeText, actionLabel);
            if (string.IsNullOrWhiteSpace(speech))
            {
                global::Diagnostics.ModLog.LogWarning2(global::App.Text.StringTable.agB());
                return;
            }

            global::Diagnostics.ModLog.LogNotice(global::App.Text.StringTable.agb() + speech);
            Dd2Accessibility.Services.ScreenReaderService.Say(speech);
        }

        public static void HandleIconOnlyPrompt(string actionName)
        {
            global::Diagnostics.ModLog.LogNotice(global::App.Text.StringTable.agC() + actionName);
        }
    }
}
