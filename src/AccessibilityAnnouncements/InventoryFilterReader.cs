/*
 * Names an inventory filter for speech by finding the InventoryFilterBhv on the object or an
 * ancestor and localizing its title key. When localization is unavailable, or the lookup is blank
 * or equal to the key, the sanitized key itself is returned, so a filter that has a key is not
 * silent. A missing filter or a blank key gives empty.
 */
namespace AccessibilityAnnouncements
{
    internal static class InventoryFilterReader
    {
        public static string ReadInventoryFilterFromObject(UnityEngine.GameObject target)
        {
            return target == null
                ? string.Empty
                : ReadInventoryFilter(target.GetComponentInParent<Assets.Code.UI.InventoryFilterBhv>(true));
        }

        public static string ReadInventoryFilter(Assets.Code.UI.InventoryFilterBhv filter)
        {
            if (filter == null)
            {
                return string.Empty;
            }

            var titleKey = filter.GetTitleLocKey();
            if (string.IsNullOrWhiteSpace(titleKey))
            {
                return string.Empty;
            }

            if (!Assets.Code.Utils.Singleton<Assets.Code.Locale.Localization>.TryGetInstance(out var localization))
            {
                return Dd2Accessibility.Text.TextSanitizer.ForLog(titleKey);
            }

            var localized = localization.TryGetString(titleKey, false);
            if (string.IsNullOrWhiteSpace(localized) || localized == titleKey)
            {
                return Dd2Accessibility.Text.TextSanitizer.ForLog(titleKey);
            }

            return Dd2Accessibility.Text.TextSanitizer.ForLog(localized);
        }
    }
}
