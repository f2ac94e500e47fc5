/*
 * Fills the localized key-event log template with the key, raw event type, last focused option,
 * both button states and the selected object name, in that order.
 */
using Dd2Accessibility.Localization;

namespace AltarAccessibility
{
    internal static class KeyEventLogFormatter
    {
        public static string FormatKeyEvent(
            string key,
            string rawType,
            ConfirmationDialogOption option,
            bool confirmActive,
            bool declineActive,
            string selected)
        {
            return string.Format(Loc.Log.DIALOG_KEY_EVENT, new object[] { key, rawType, option, confirmActive, declineActive, selected });
        }
    }
}
