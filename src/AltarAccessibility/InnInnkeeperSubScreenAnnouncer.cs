using App.Text;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Text;
using KingdomAccessibility;

namespace AltarAccessibility
{
    /// <summary>
    /// Builds the spoken text for a focused sub-screen button: the screen
    /// name, its position, the focused element and the key bindings for
    /// previous, next and the gamepad X button.
    /// </summary>
    internal static class InnInnkeeperSubScreenAnnouncer
    {
        internal static string Announce(
            string screenName,
            int screenPosition,
            string focusedName,
            string previousBinding,
            string nextBinding,
            string gamepadXBinding)
        {
            // Blank names fall back to localized defaults, so the template never gets an empty
            // slot.
            string safeScreenName = TextSanitizer.ForLog(screenName);
            if (string.IsNullOrWhiteSpace(safeScreenName))
            {
                safeScreenName = Loc.Get(StringTable.CachedText157());
            }

            string safeFocusedName = TextSanitizer.ForLog(focusedName);
            if (string.IsNullOrWhiteSpace(safeFocusedName))
            {
                safeFocusedName = Loc.Get(StringTable.CachedText158());
            }

            // The argument order must match the placeholders of the localized template: name,
            // position, focused element, then previous, next and gamepad X bindings.
            return Loc.Get(
                StringTable.CachedText159(),
                new object[]
                {
                    safeScreenName,
                    screenPosition,
                    safeFocusedName,
                    AssetPathLabel.GetLocalizedLabel(previousBinding),
                    AssetPathLabel.GetLocalizedLabel(nextBinding),
                    AssetPathLabel.GetLocalizedLabel(gamepadXBinding)
                });
        }
    }
}
