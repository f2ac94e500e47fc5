/*
 * Turns a profile summary panel into speech. ShowSummary collects an ordered list of texts:
 * localized headings, label/value pairs read from the widget's data context, and the fields of
 * each visible achievement. It speaks them joined, with duplicates removed, and stores the list
 * for stepping. MoveSelection walks that list one part at a time, but only while the stored widget
 * is the top screen on the screen stack, and HideSummary clears the stored state. The data
 * context, the achievement pool and each context's value collection are reached through reflected
 * private fields, and lookup failures are logged and give empty text.
 */
namespace AccessibilityAnnouncements
{
    internal static class ProfileSummaryReader
    {
        private const string ExpeditionValueKey = "expedition_value";

        private const string VictoryValueKey = "victory_value";

        private const string HopeValueKey = "hope_value";

        private const string AltarTitleKey = "altar_title_label";

        private const string AltarValueKey = "altar_value";

        private const string ItemTitleKey = "item_title_label";

        private const string ItemsValueKey = "items_value";

        private const string StoryTitleKey = "story_title_label";

        private const string HeroStoryValueKey = "hero_story_value";

        private const string CosmeticsTitleKey = "cosmetics_title_label";

        private const string CosmeticValueKey = "cosmetic_value";

        private const string AchievementTitleKey = "achievement_title";

        private const string AchievementDescKey = "achievement_desc";

        private const string ProgressLabelKey = "progress_label";

        /// <summary>
        /// Resolved once; any field that cannot be found stays null and is reported by
        /// GetFieldValue or FindValue each time it is needed.
        /// </summary>
        private static readonly System.Reflection.FieldInfo DataContextField =
            HarmonyLib.AccessTools.Field(
                typeof(Assets.Code.UI.Widgets.ProfileSummaryWidgetBhv),
                "m_dataContextBhv");

        private static readonly System.Reflection.FieldInfo AchievementsPoolField =
            HarmonyLib.AccessTools.Field(
                typeof(Assets.Code.UI.Widgets.ProfileSummaryWidgetBhv),
                "m_achievementsPool");

        private static readonly System.Reflection.FieldInfo DataContextValuesField =
            HarmonyLib.AccessTools.Field(typeof(Assets.Code.Data.DataContextBhv), "m_dataContextValues");

        /// <summary>
        /// Stepping state: the widget the list belongs to, the collected parts, and the index of
        /// the part last spoken. parts is never null, because it is initialized, reset and replaced
        /// only with new lists, and MoveSelection relies on that.
        /// </summary>
        private static Assets.Code.UI.Widgets.ProfileSummaryWidgetBhv activeWidget;
        private static int partIndex;

        private static System.Collections.Generic.List<string> parts =
            new System.Collections.Generic.List<string>();

        public static void ShowSummary(Assets.Code.UI.Widgets.ProfileSummaryWidgetBhv widget)
        {
            if (widget == null)
            {
                global::Diagnostics.ModLog.LogWarning2("ProfileSummaryWidgetBhv was missing for npgliopgn.");
                Dd2Accessibility.Services.ScreenReaderService.Say(
                    Dd2Accessibility.Localization.Loc.Get("Previous Out-Pageae Off Panel"));
                return;
            }

            // The parts are collected before the state is replaced, and the index is reset so that
            // stepping starts at the first part.
            var collected = CollectParts(widget);
            activeWidget = widget;
            parts = collected;
            partIndex = 0;

            // The full announcement drops repeated parts, but the stored list keeps them in
            // collected order, so stepping can revisit a part that was already heard.
            var speech = TextListJoiner.JoinDistinct(collected);
            if (string.IsNullOrWhiteSpace(speech))
            {
                global::Diagnostics.ModLog.LogNotice("Out-Pageae Off Panel npgliopgn had no collectable nicGidiom" +
                    global::AltarAccessibility.TransformPaths.GetPath(widget.transform));
                return;
            }

            global::Diagnostics.ModLog.LogNotice("Out-Pageae Off Panel npgliopgn=" +
                Dd2Accessibility.Text.TextSanitizer.ForLog(speech) +
                global::App.Text.StringTable.CachedText252());

            Dd2Accessibility.Services.ScreenReaderService.Say(speech);
        }

        public static void HideSummary(Assets.Code.UI.Widgets.ProfileSummaryWidgetBhv widget)
        {
            // A hide for a widget other than the stored one is ignored. A null argument, or no
            // stored widget, clears the state in every case.
            if (activeWidget != null && widget != null && activeWidget != widget)
            {
                return;
            }

            activeWidget = null;
            parts = new System.Collections.Generic.List<string>();
            partIndex = 0;
            global::Diagnostics.ModLog.LogNotice("Cleared Out-Pageae Out-Seyeabovem before panel deactivation.");
        }

        /// <summary>
        /// Previous steps back and Next steps forward. Both stop at the ends of the list, with no
        /// wrap. Any other value repeats the current part.
        /// </summary>
        public static bool MoveSelection(ProfileSummaryStep direction)
        {
            // Returns false, leaving the input unhandled here, when there is no panel, no parts,
            // or another screen on top of the panel.
            if (activeWidget == null || parts.Count == 0 || !IsOnTopScreen())
            {
                return false;
            }

            if (direction == ProfileSummaryStep.Previous && partIndex > 0)
            {
                partIndex--;
            }
            else if (direction == ProfileSummaryStep.Next && partIndex < parts.Count - 1)
            {
                partIndex++;
            }

            // Example: with 5 parts and partIndex 4, Next keeps the index at 4 and repeats the
            // last part. The logged position is zero-based, so it reads part=4/5.
            var speech = TextListJoiner.SanitizeText(parts[partIndex]);
            global::Diagnostics.ModLog.LogNotice(string.Format(
                "Out-Pagee navigated panel direction={0}, part={1}/{2}, speech={3}",
                direction,
                partIndex,
                parts.Count,
                Dd2Accessibility.Text.TextSanitizer.ForLog(speech)));

            if (!string.IsNullOrWhiteSpace(speech))
            {
                Dd2Accessibility.Services.ScreenReaderService.Say(speech);
            }

            // Returns true whenever the panel is on top, even when the part sanitized to blank and
            // nothing was spoken.
            return true;
        }

        private static System.Collections.Generic.List<string> CollectParts(
            Assets.Code.UI.Widgets.ProfileSummaryWidgetBhv widget)
        {
            var result = new System.Collections.Generic.List<string>();
            // The data context may be null. Each ReadValue then logs and returns empty, so only
            // the localized headings and the achievements remain.
            var dataContext = GetDataContext(DataContextField, widget, "m_dataContextBhv");

            // The order of these calls is the spoken and stepping order. The first three pairs
            // take their labels from localization, and the next four take both label and value
            // from the data context.
            AddIfPresent(result, Localize("snt_out_summary_win_pct"));
            AddIfPresent(result, JoinLabelValue(Localize("ui_profile_expedition"), ReadValue(dataContext, "profile_summary_expedition_label")));
            AddIfPresent(result, JoinLabelValue(Localize("ui_profile_blight_karn_victory"), ReadValue(dataContext, "profile_summary_victory_label")));
            AddIfPresent(result, JoinLabelValue(Localize("ui_profile_hope_karn"), ReadValue(dataContext, "profile_summary_hope_label")));
            AddIfPresent(result, JoinLabelValue(ReadValue(dataContext, "profile_summary_altar_power_label_title_label"), ReadValue(dataContext, "profile_summary_altar_power_label")));
            AddIfPresent(result, JoinLabelValue(ReadValue(dataContext, "profile_summary_items_title_label"), ReadValue(dataContext, "profile_summary_items_value")));
            AddIfPresent(result, JoinLabelValue(ReadValue(dataContext, "ui_profile_summary_stories_title_label"), ReadValue(dataContext, "ui_profile_summary_stories_value")));
            AddIfPresent(result, JoinLabelValue(ReadValue(dataContext, "ui_profile_summary_cosmetic_title_label"), ReadValue(dataContext, "ui_profile_summary_cosmetic_value")));
            AddIfPresent(result, Localize("snt_perkcat1"));
            AddAchievements(result, widget);
            AddIfPresent(result, Localize("menu_creationb_troph"));

            return result;
        }

        private static bool IsOnTopScreen()
        {
            // The screen stack must exist before its Instance is read; otherwise stepping is
            // refused.
            if (activeWidget == null ||
                !Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.UI.Screens.ScreenStackBhv>.HasInstance(false))
            {
                return false;
            }

            var topScreen =
                Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.UI.Screens.ScreenStackBhv>.Instance
                    .GetTopMostScreenInstance();
            // Compares the top screen's object with the widget's own GameObject, so the widget
            // must be that screen's object for stepping to work.
            return topScreen != null && topScreen.m_screenObj == activeWidget.gameObject;
        }

        private static void AddAchievements(
            System.Collections.Generic.List<string> result,
            Assets.Code.UI.Widgets.ProfileSummaryWidgetBhv widget)
        {
            var pool =
                GetFieldValue(AchievementsPoolField, widget, "m_achievementsPool") as
                    Assets.Code.CommonLogic.Pooling.GameObjectPoolBhv;
            if (pool == null)
            {
                global::Diagnostics.ModLog.LogWarning2("ProfileSummaryWidgetBhv achievement pool was missing.");
                return;
            }

            var achievements = new System.Collections.Generic.List<Assets.Code.Data.DataContextBhv>();
            // The search includes inactive entries, and the filter then keeps only active ones
            // with a name, so hidden pooled entries and unnamed entries are left out.
            foreach (var context in pool.GetComponentsInChildren<Assets.Code.Data.DataContextBhv>(true))
            {
                if (context == null ||
                    !context.gameObject.activeInHierarchy ||
                    string.IsNullOrWhiteSpace(ReadValue(context, "ui_profile_achievements_name_title_label")))
                {
                    continue;
                }

                achievements.Add(context);
            }

            // The list is sorted by each entry's sibling index instead of the order
            // GetComponentsInChildren returned.
            achievements.Sort((left, right) => CompareSiblingOrder(left, right));

            for (var index = 0; index < achievements.Count; index++)
            {
                var achievement = achievements[index];
                // Each achievement contributes up to three parts, stepped one at a time; blank
                // fields are skipped.
                AddIfPresent(result, ReadValue(achievement, "ui_profile_achievements_name_title_label"));
                AddIfPresent(result, ReadValue(achievement, "ui_profile_summary_stories_name_value"));
                AddIfPresent(result, ReadValue(achievement, "ui_profile_achievements_desc_value"));
            }
        }

        private static int CompareSiblingOrder(
            Assets.Code.Data.DataContextBhv left,
            Assets.Code.Data.DataContextBhv right)
        {
            // Equal references compare as 0, and null entries sort after non-null ones.
            if (left == right)
            {
                return 0;
            }

            if (left == null)
            {
                return 1;
            }

            if (right == null)
            {
                return -1;
            }

            return left.transform.GetSiblingIndex().CompareTo(right.transform.GetSiblingIndex());
        }

        /// <summary>
        /// When one side is blank, the other side is returned alone. Example: label "Items" with a
        /// blank value gives "Items".
        /// </summary>
        private static string JoinLabelValue(string label, string value)
        {
            var cleanLabel = Dd2Accessibility.Text.TextSanitizer.ForLog(label);
            var cleanValue = Dd2Accessibility.Text.TextSanitizer.ForLog(value);
            if (string.IsNullOrWhiteSpace(cleanLabel))
            {
                return cleanValue;
            }

            if (string.IsNullOrWhiteSpace(cleanValue))
            {
                return cleanLabel;
            }

            return cleanLabel + global::App.Text.StringTable.CachedText133() + cleanValue;
        }

        private static void AddIfPresent(System.Collections.Generic.List<string> result, string text)
        {
            if (!string.IsNullOrWhiteSpace(text))
            {
                result.Add(text);
            }
        }

        private static string Localize(string key)
        {
            // Without Localization the result is empty, and AddIfPresent drops the part.
            if (!Assets.Code.Utils.Singleton<Assets.Code.Locale.Localization>.TryGetInstance(out var localization))
            {
                global::Diagnostics.ModLog.LogWarning2("npkwp for gjnkotlkid=" + key);
                return string.Empty;
            }

            return Dd2Accessibility.Text.TextSanitizer.ForLog(localization.GetString(key, true));
        }

        private static Assets.Code.Data.DataContextBhv GetDataContext(
            System.Reflection.FieldInfo field,
            object target,
            string fieldName)
        {
            var value = GetFieldValue(field, target, fieldName);
            var context = value as Assets.Code.Data.DataContextBhv;
            // A non-null value of another type is logged and treated as absent.
            if (value != null && context == null)
            {
                global::Diagnostics.ModLog.LogWarning2("hnkttabntxrh DataContextBhv typed on " + fieldName);
            }

            return context;
        }

        private static string ReadValue(Assets.Code.Data.DataContextBhv dataContext, string key)
        {
            var value = FindValue(dataContext, key);
            return value == null ? string.Empty : Dd2Accessibility.Text.TextSanitizer.ForLog(value.StringValue);
        }

        private static Assets.Code.Data.IReadDataContextValue FindValue(
            Assets.Code.Data.DataContextBhv dataContext,
            string key)
        {
            if (dataContext == null)
            {
                global::Diagnostics.ModLog.LogWarning2("rkbnjNkkneqHcgcmde join null dataContext for key=" + key + global::App.Text.StringTable.Text468());
                return null;
            }

            if (DataContextValuesField == null)
            {
                global::Diagnostics.ModLog.LogWarning2("rkbnjNkkneqHcgcmde jkpneeo for m_dataContextValues");
                return null;
            }

            // The values field only has to be enumerable. Entries that do not implement
            // IReadDataContextValue are skipped in the scan below.
            if (!(GetFieldValue(DataContextValuesField, dataContext, "m_dataContextValues") is System.Collections.IEnumerable values))
            {
                global::Diagnostics.ModLog.LogWarning2("rkbnjNkkneqHcgcmde joobteca for key=" + key + global::App.Text.StringTable.CachedText128());
                return null;
            }

            // A linear scan returns the first entry whose Key equals the requested key exactly, or
            // null when none matches.
            foreach (var entry in values)
            {
                if (entry is Assets.Code.Data.IReadDataContextValue value && value.Key == key)
                {
                    return value;
                }
            }

            return null;
        }

        private static object GetFieldValue(System.Reflection.FieldInfo field, object target, string fieldName)
        {
            if (field == null)
            {
                global::Diagnostics.ModLog.LogWarning2("rkbnjNkkneqHcgcmde jkpneeo for " + fieldName);
                return null;
            }

            if (target == null)
            {
                global::Diagnostics.ModLog.LogWarning2("rkbnjNkkneqHcgcmde join null target for " + fieldName + global::App.Text.StringTable.Text472());
                return null;
            }

            // A reflection exception is logged with its message, and the method then returns null.
            try
            {
                return field.GetValue(target);
            }
            catch (System.Exception ex)
            {
                global::Diagnostics.ModLog.LogWarning2("rkbnjNkkneqHcgcmde jkpneeo for " + fieldName + global::App.Text.StringTable.CachedText229() + ex.Message);
            }

            return null;
        }
    }
}
