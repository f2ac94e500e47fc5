/*
 * Speaks the boss-selection screen through the screen reader. Focusing the widget clears the
 * dedupe state and says a fixed prompt. Each focused option becomes speech built from its first
 * visible label, whether it has a boss definition, and whether its Button is interactable.
 * Confirming speaks the last option's text through a confirmation phrase, so AnnounceConfirmed
 * depends on AnnounceOption having stored text since the last widget focus. A separate finder
 * recognizes the widget's non-public confirm button through reflection and returns its localized
 * label. The Dd2Accessibility.UI formatters return an empty string for blank input, and callers
 * treat that as "say nothing".
 */
using AltarAccessibility;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Dd2Accessibility.UI;

namespace AltarAccessibility
{
    internal static class BossSelectAnnouncer
    {
        /// <summary>
        /// All announce methods share this gate. Widget focus and speechless options reset it, and
        /// each option passes its instance ID and speech text to decide whether the line is spoken.
        /// </summary>
        private static readonly global::Accessibility.AnnouncementQueue announcementQueue = new global::Accessibility.AnnouncementQueue();
        /// <summary>
        /// Holds the raw label text, not the formatted speech, of the latest option that produced
        /// speech. Widget focus clears it, and AnnounceConfirmed reads it.
        /// </summary>
        private static string lastOptionText = string.Empty;

        public static void AnnounceWidgetFocus(Assets.Code.UI.Widgets.BossSelectWidgetBhv widget)
        {
            if (widget == null)
            {
                global::Diagnostics.ModLog.LogNotice(App.Text.StringTable.CachedText368());
                return;
            }

            // Resetting here means the first option focused after entering the widget is not
            // compared against options from an earlier visit.
            announcementQueue.Reset();
            lastOptionText = string.Empty;
            global::Diagnostics.ModLog.LogNotice(App.Text.StringTable.CachedText369() +
                          GetPath(widget.transform));
            ScreenReaderService.Say(Loc.Get(App.Text.StringTable.CachedText370()));
        }

        public static void AnnounceOption(Assets.Code.UI.SelectBossOptionBhv option)
        {
            if (option == null)
            {
                global::Diagnostics.ModLog.LogNotice(App.Text.StringTable.CachedText371());
                return;
            }

            // Three inputs pick the spoken form: no boss definition wraps the label in one
            // template; a definition with a non-interactable button wraps it in another; otherwise
            // the sanitized label is spoken as is.
            string nativeText = GetVisibleText(option.gameObject);
            bool hasBossDefinition = option.GetBossDefinition() != null;
            bool interactable = IsInteractable(option.gameObject);
            string speech = BossSelectOptionSpeech.FormatOption(nativeText, hasBossDefinition, interactable);
            string path = GetPath(option.transform);
            // An option with no usable label resets the gate, so a following option is never
            // suppressed as a repeat. lastOptionText keeps its previous value.
            if (string.IsNullOrWhiteSpace(speech))
            {
                announcementQueue.Reset();
                global::Diagnostics.ModLog.LogNotice(App.Text.StringTable.CachedText372() + path);
                return;
            }

            // This is stored before the duplicate check, so a suppressed repeat still becomes the
            // text used by a later confirmation.
            lastOptionText = nativeText;
            int instanceId = option.GetInstanceID();
            if (!announcementQueue.ShouldAnnounce(instanceId, speech))
            {
                global::Diagnostics.ModLog.LogNotice(
                    App.Text.StringTable.CachedText373() +
                    path + App.Text.StringTable.CachedText251() + speech + App.Text.StringTable.CachedText252());
                return;
            }

            global::Diagnostics.ModLog.LogNotice(App.Text.StringTable.Text374() + path + App.Text.StringTable.CachedText251() + speech + App.Text.StringTable.CachedText252());
            ScreenReaderService.Say(speech);
        }

        public static void AnnounceConfirmed(Assets.Code.UI.Widgets.BossSelectWidgetBhv widget)
        {
            // If no option has produced speech since focus, lastOptionText is empty, so the speech
            // is empty and only a log line is written. The widget is used only for that log path
            // and may be null.
            string speech = BossSelectOptionSpeech.FormatConfirmed(lastOptionText);
            if (string.IsNullOrWhiteSpace(speech))
            {
                global::Diagnostics.ModLog.LogNotice(
                    App.Text.StringTable.Text375() +
                    GetPath(widget == null ? null : widget.transform) + App.Text.StringTable.Text376());
                return;
            }

            global::Diagnostics.ModLog.LogNotice(App.Text.StringTable.Text377() + speech +
                          App.Text.StringTable.CachedText252());
            ScreenReaderService.Say(speech);
        }

        private static bool IsInteractable(UnityEngine.GameObject gameObject)
        {
            // A missing object or missing Button counts as not interactable, which makes
            // FormatOption pick the non-interactable wording when a boss definition exists.
            UnityEngine.UI.Button button = gameObject == null
                ? null
                : gameObject.GetComponent<UnityEngine.UI.Button>();
            return button != null && button.interactable;
        }

        private static string GetVisibleText(UnityEngine.GameObject gameObject)
        {
            if (gameObject == null) return string.Empty;

            // Inactive children are fetched too, then filtered by activeInHierarchy and enabled.
            // The first label that passes, in GetComponentsInChildren order, wins.
            TMPro.TextMeshProUGUI[] labels =
                gameObject.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true);
            for (int i = 0; i < labels.Length; i++)
            {
                TMPro.TextMeshProUGUI label = labels[i];
                if (label != null &&
                    label.gameObject.activeInHierarchy &&
                    label.enabled &&
                    !string.IsNullOrWhiteSpace(label.text))
                    return label.text;
            }

            return string.Empty;
        }

        /// <summary>
        /// Builds a root-first chain of object names joined by a fixed separator, for log lines
        /// only. For example, Canvas → Widget → Option gives "Canvas", separator, "Widget",
        /// separator, "Option". A null transform yields a fixed placeholder.
        /// </summary>
        private static string GetPath(UnityEngine.Transform transform)
        {
            if (transform == null) return App.Text.StringTable.CachedText289();

            string path = transform.name;
            UnityEngine.Transform parent = transform.parent;
            while (parent != null)
            {
                path = parent.name + App.Text.StringTable.CachedText75() + path;
                parent = parent.parent;
            }

            return path;
        }
    }

    /// <summary>
    /// Returns the confirm button's spoken label only when the selected object is that button or
    /// lies inside it. Otherwise it returns an empty string.
    /// </summary>
    internal static class ConfirmButtonFinder
    {
        private const string ContinueButtonFieldName = "m_continueButton";
        private const string ButtonTextKey = "boss_select_button";

        public static string FindConfirmButtonText(UnityEngine.GameObject selected)
        {
            if (selected == null) return string.Empty;

            // The search walks upward from the selection and includes inactive parents, so any
            // object inside a boss-select widget finds that widget.
            Assets.Code.UI.Widgets.BossSelectWidgetBhv widget =
                selected.GetComponentInParent<Assets.Code.UI.Widgets.BossSelectWidgetBhv
                >(true);
            if (widget == null || !IsConfirmButton(widget, selected))
                return string.Empty;

            string speech = BossSelectConfirmButtonSpeech.FormatButton(Localize(App.Text.StringTable.Text378()));
            if (string.IsNullOrWhiteSpace(speech))
                global::Diagnostics.ModLog.LogNotice(App.Text.StringTable.Text379());
            return speech;
        }

        private static bool IsConfirmButton(
            Assets.Code.UI.Widgets.BossSelectWidgetBhv widget,
            UnityEngine.GameObject selected)
        {
            UnityEngine.UI.Button button = GetConfirmButton(widget);
            // A child of the button also matches, for example its text label holding the
            // selection.
            return button != null &&
                   selected != null &&
                   (selected == button.gameObject ||
                    selected.transform.IsChildOf(button.transform));
        }

        private static UnityEngine.UI.Button GetConfirmButton(
            Assets.Code.UI.Widgets.BossSelectWidgetBhv widget)
        {
            // The button is held in a non-public instance field looked up by name. Both a missing
            // field and a reflection exception log and return null, which makes IsConfirmButton
            // false.
            try
            {
                System.Reflection.FieldInfo field = typeof(
                    Assets.Code.UI.Widgets.BossSelectWidgetBhv).GetField(
                    App.Text.StringTable.Text380(), System.Reflection.BindingFlags.Instance |
                       System.Reflection.BindingFlags.NonPublic);
                if (field == null)
                {
                    global::Diagnostics.ModLog.LogNotice(App.Text.StringTable.Text381());
                    return null;
                }

                return field.GetValue(widget) as UnityEngine.UI.Button;
            }
            catch (System.Exception ex)
            {
                global::Diagnostics.ModLog.LogNotice(
                    App.Text.StringTable.Text382() +
                    ex.GetType().Name +
                    App.Text.StringTable.CachedText229() +
                    ex.Message);
                return null;
            }
        }

        private static string Localize(string key)
        {
            Assets.Code.Locale.Localization localization;
            // A blank key or a missing Localization singleton gives an empty string, which
            // FormatButton passes through as empty.
            if (string.IsNullOrWhiteSpace(key) ||
                !Assets.Code.Utils.Singleton<Assets.Code.Locale.Localization>
                    .TryGetInstance(out localization))
                return string.Empty;

            return localization.TryGetString(key, false);
        }
    }
}

namespace Dd2Accessibility.UI
{
    public static class BossSelectConfirmButtonSpeech
    {
        /// <summary>
        /// Runs the text through TextSanitizer.ForLog and collapses a whitespace-only result to an
        /// empty string.
        /// </summary>
        public static string FormatButton(string nativeButtonText)
        {
            string sanitized =
                Dd2Accessibility.Text.TextSanitizer.ForLog(nativeButtonText);
            return string.IsNullOrWhiteSpace(sanitized) ? string.Empty : sanitized;
        }
    }

    public static class BossSelectOptionSpeech
    {
        public static string FormatOption(
            string nativeText,
            bool hasBossDefinition,
            bool interactable)
        {
            string sanitized =
                Dd2Accessibility.Text.TextSanitizer.ForLog(nativeText);
            if (string.IsNullOrWhiteSpace(sanitized))
                return string.Empty;

            // The boss-definition check comes before the interactable check, so an option without
            // a definition always uses the first template whatever its button state.
            if (!hasBossDefinition)
                return Loc.Get(App.Text.StringTable.Text383(), sanitized);

            return !interactable ? Loc.Get(App.Text.StringTable.Text384(), sanitized) : sanitized;
        }

        /// <summary>
        /// Blank or empty input, including the cleared lastOptionText, returns an empty string
        /// instead of a half-filled template.
        /// </summary>
        public static string FormatConfirmed(string nativeText)
        {
            string sanitized =
                Dd2Accessibility.Text.TextSanitizer.ForLog(nativeText);
            return string.IsNullOrWhiteSpace(sanitized)
                ? string.Empty
                : Loc.Get(App.Text.StringTable.Text385(), sanitized);
        }
    }
}
