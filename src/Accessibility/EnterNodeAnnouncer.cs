/*
 * Speaks the opening text of the given screen widget. It takes the first visible, non-blank
 * TextMeshPro text under the screen and passes it through EnterNodeSpeech.FormatOpen. It then logs
 * the result with the screen's hierarchy path and sends it to the screen reader. Nothing is spoken
 * when the screen is null or the formatted text is blank.
 */
using Assets.Code.UI.Widgets;
using Diagnostics;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using TMPro;
using UnityEngine;

namespace Accessibility
{
    internal static class EnterNodeAnnouncer
    {
        public static void Announce(EnterNodeScreenWidgetBhv screen)
        {
            if (screen == null)
            {
                ModLog.LogNotice(Loc.Str("aff.enter.null_screen"));
                return;
            }

            string content = Dd2Accessibility.UI.EnterNodeSpeech.FormatOpen(BestRuleText(screen.gameObject));
            // A blank result covers both the case of no visible text and text that FormatOpen
            // turns into an empty string; either is logged and not spoken.
            if (string.IsNullOrWhiteSpace(content))
            {
                ModLog.LogNotice(Loc.Str("aff.enter.log_title_fail") + Path(screen.transform));
                return;
            }

            ModLog.LogNotice(Loc.Str("aff.enter.log_content") + Path(screen.transform) + Loc.Str("aff.enter.log_content_b") + content + Loc.Str("aff.enter.log_end"));
            ScreenReaderService.Say(content);
        }

        private static string BestRuleText(GameObject screen)
        {
            if (screen == null)
            {
                return string.Empty;
            }

            // Takes the first match in hierarchy order, so with several visible labels the
            // earliest in child order wins; inactive children are searched but then rejected.
            TextMeshProUGUI[] texts = screen.GetComponentsInChildren<TextMeshProUGUI>(true);
            for (int i = 0; i < texts.Length; i++)
            {
                TextMeshProUGUI text = texts[i];
                if (text != null && text.gameObject.activeInHierarchy && text.enabled &&
                    !string.IsNullOrWhiteSpace(text.text))
                {
                    return text.text;
                }
            }

            return string.Empty;
        }

        private static string Path(Transform transform)
        {
            if (transform == null)
            {
                return Loc.Str("common.null");
            }

            string path = transform.name;
            Transform parent = transform.parent;
            while (parent != null)
            {
                path = parent.name + Loc.Str("aff.nav.path_joiner") + path;
                parent = parent.parent;
            }
            return path;
        }
    }
}
