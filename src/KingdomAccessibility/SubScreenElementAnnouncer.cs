/*
 * Speaks the sanitized screen name of an active sub-screen element and logs it with the element's
 * object name. Null or inactive elements are ignored.
 */
using App.Text;
using Assets.Code.UI.Widgets;
using Diagnostics;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using UnityEngine;

namespace KingdomAccessibility
{
    internal static class SubScreenElementAnnouncer
    {
        public static void AnnounceSubScreenElement(SubScreenElementBhv subScreenElement)
        {
            if (subScreenElement == null ||
                !subScreenElement.gameObject.activeInHierarchy)
            {
                return;
            }

            string title = TextSanitizer.ForLog(
                subScreenElement.GetScreenName());
            // A blank title is only logged as a warning, so nothing is spoken instead of an empty
            // announcement.
            if (string.IsNullOrWhiteSpace(title))
            {
                ModLog.LogWarning2(StringTable.InnSubScreenMissingTitle() + subScreenElement.name);
                return;
            }

            ModLog.LogNotice(
                StringTable.InnSubScreenSelected() +
                subScreenElement.name +
                StringTable.CachedText251() +
                title +
                StringTable.CachedText252());
            ScreenReaderService.Say(title);
        }
    }
}
