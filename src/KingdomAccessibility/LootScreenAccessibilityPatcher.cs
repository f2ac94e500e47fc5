/*
 * Reads loot-screen text out of private widget fields by reflection, speaks it through the screen
 * reader, links keyboard navigation between skill-unlock entries and a controller button, and
 * picks a starting focus. Announce drives the sequence. It first rewires navigation, then builds
 * speech from up to six keyed data-context values plus one description per visible skill unlock,
 * then speaks it and sets focus only if nothing is already selected. LootSpeechBuilder orders the
 * parts, sanitizes them and trims a repeated ending from each gain line. Every reflective read
 * goes through GetFieldValue, so a missing field, null owner or failed read is logged and becomes
 * null or empty text rather than an exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using App.Text;
using Assets.Code.Data;
using Assets.Code.UI;
using Assets.Code.UI.Controllers;
using Assets.Code.UI.Items;
using Assets.Code.UI.Widgets;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Dd2Accessibility.UI;
using Diagnostics;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace KingdomAccessibility
{
    internal static class LootScreenAnnouncer
    {
        private const string LootTitleKey = "loot_title";
        private const string LootDescriptionKey = "loot_description";
        private const string LootHeroPointsKey = "loot_hero_points";
        private const string LootTorchGainKey = "loot_torch_gain";
        private const string LootCoachStatsGainKey = "loot_coach_stats_gain";
        private const string LootCloseKey = "loot_close";
        /// <summary>
        /// Field handles are resolved once, when the type initializes. AccessTools.Field yields
        /// null for a field it cannot find, and GetFieldValue and FindValue check for that on every
        /// use.
        /// </summary>
        private static readonly FieldInfo LootContextField = AccessTools.Field(typeof(LootScreenWidgetBhv), StringTable.CachedText231());
        private static readonly FieldInfo ControllerField = AccessTools.Field(typeof(LootScreenWidgetBhv), StringTable.ControllerFieldName());
        private static readonly FieldInfo ItemContainerField = AccessTools.Field(typeof(LootScreenWidgetBhv), StringTable.ItemContainerFieldName());
        private static readonly FieldInfo SkillUnlocksField = AccessTools.Field(typeof(LootScreenWidgetBhv), StringTable.SkillUnlocksFieldName());
        private static readonly FieldInfo PrimaryButtonField = AccessTools.Field(typeof(LootUiControllerBhv), StringTable.PrimaryButtonFieldName());
        private static readonly FieldInfo FallbackButtonField = AccessTools.Field(typeof(LootUiControllerBhv), StringTable.FallbackButtonFieldName());
        private static readonly FieldInfo ValuesField = AccessTools.Field(typeof(DataContextBhv), StringTable.CachedText246());

        /// <summary>
        /// Navigation is linked before the empty-speech check, so links are applied even when
        /// nothing gets spoken. Focus is only adjusted after speech was actually produced.
        /// </summary>
        public static void Announce(LootScreenWidgetBhv widget)
        {
            if (widget == null)
            {
                ModLog.LogWarning2(StringTable.LootWidgetMissing());
                return;
            }

            LinkSkillNavigation(widget);
            string speech = BuildSpeech(widget);
            if (string.IsNullOrWhiteSpace(speech))
            {
                ModLog.LogNotice(StringTable.LootSpeechEmpty());
                return;
            }

            ModLog.LogNotice(StringTable.LootSpeechPrefix() + TextSanitizer.ForLog(speech));
            ScreenReaderService.Say(speech);
            // Runs after Say, so the focus change lands after the screen announcement has been
            // queued.
            EnsureSelection(widget);
        }

        /// <summary>
        /// Missing or unknown values come back from ReadString as empty strings, and blank gains
        /// are dropped by AddValue. Part order is fixed by ComposeSpeech: title, description,
        /// gains, skills, closing.
        /// </summary>
        private static string BuildSpeech(LootScreenWidgetBhv widget)
        {
            DataContextBhv context = GetDataContext(LootContextField, widget, StringTable.CachedText231());
            string title = ReadString(context, StringTable.TitleKey());
            string description = ReadString(context, StringTable.DescriptionKey());
            string closing = ReadString(context, StringTable.ClosingKey());
            List<string> gains = new List<string>();
            AddValue(gains, context, StringTable.FirstGainKey());
            AddValue(gains, context, StringTable.SecondGainKey());
            AddValue(gains, context, StringTable.ThirdGainKey());
            List<string> skills = CollectSkillUnlockTexts(widget);
            return LootSpeechBuilder.ComposeSpeech(title, description, gains, skills, closing);
        }

        private static List<string> CollectSkillUnlockTexts(LootScreenWidgetBhv widget)
        {
            List<string> texts = new List<string>();
            foreach (LootSkillUnlockBhv unlock in EnumerateSkillUnlocks(widget))
            {
                // Inactive unlock slots are skipped so hidden entries are not read aloud. Blank
                // descriptions are dropped as well.
                if (unlock == null || !unlock.gameObject.activeInHierarchy)
                    continue;

                string text = SkillUnlockSpeech.DescribeSkillUnlock(unlock.gameObject);
                if (!string.IsNullOrWhiteSpace(text))
                    texts.Add(text);
            }

            return texts;
        }

        /// <summary>
        /// Nothing is changed unless the button from FallbackButtonField is active and
        /// interactable. Each active, interactable skill selectable becomes Explicit with down
        /// pointing at that button, and the button's up points back at the last such skill in
        /// enumeration order. For example, with three usable skills A, B and C, each gets down set
        /// to the button, the button gets up set to C, and linked is 3.
        /// </summary>
        private static void LinkSkillNavigation(LootScreenWidgetBhv widget)
        {
            Selectable fallback = GetFallbackButton(widget);
            if (fallback == null || !fallback.gameObject.activeInHierarchy || !fallback.IsInteractable())
            {
                ModLog.LogNotice(StringTable.FallbackButtonUnavailable());
                return;
            }

            Selectable lastSkill = null;
            int linked = 0;
            Navigation fallbackNavigation;
            foreach (LootSkillUnlockBhv unlock in EnumerateSkillUnlocks(widget))
            {
                Selectable skillSelectable = GetSelectable(unlock);
                if (skillSelectable == null || !skillSelectable.gameObject.activeInHierarchy || !skillSelectable.IsInteractable())
                    continue;

                Navigation skillNavigation = skillSelectable.navigation;
                // FindSelectableOn* results depend on the current navigation mode, so the
                // automatic left, right and up targets are captured before the mode is switched.
                // Otherwise those directions would be left as stored in the struct.
                if (skillNavigation.mode != Navigation.Mode.Explicit)
                {
                    skillNavigation.selectOnLeft = skillSelectable.FindSelectableOnLeft();
                    skillNavigation.selectOnRight = skillSelectable.FindSelectableOnRight();
                    skillNavigation.selectOnUp = skillSelectable.FindSelectableOnUp();
                }
                skillNavigation.mode = Navigation.Mode.Explicit;
                // A down target already stored is kept, and only an empty one is pointed at the
                // fallback button.
                if (skillNavigation.selectOnDown == null)
                    skillNavigation.selectOnDown = fallback;
                skillSelectable.navigation = skillNavigation;
                lastSkill = skillSelectable;
                linked++;
            }

            if (lastSkill == null)
            {
                ModLog.LogNotice(StringTable.NoSkillUnlockSelectable());
                return;
            }

            fallbackNavigation = fallback.navigation;
            // The same capture as for the skills is applied to the button's left, right and down
            // targets before forcing Explicit. An up target it already has is left untouched.
            if (fallbackNavigation.mode != Navigation.Mode.Explicit)
            {
                fallbackNavigation.selectOnLeft = fallback.FindSelectableOnLeft();
                fallbackNavigation.selectOnRight = fallback.FindSelectableOnRight();
                fallbackNavigation.selectOnDown = fallback.FindSelectableOnDown();
            }
            fallbackNavigation.mode = Navigation.Mode.Explicit;
            if (fallbackNavigation.selectOnUp == null)
                fallbackNavigation.selectOnUp = lastSkill;
            fallback.navigation = fallbackNavigation;

            ModLog.LogNotice(string.Format(StringTable.SkillNavigationLinkedFormat(), linked, fallback.gameObject.name));
        }

        /// <summary>
        /// Without an EventSystem, or when no target qualifies, the no-focus message is spoken
        /// instead. An existing selection is never replaced. Candidates are tried in order: the
        /// first active loot item, then the primary button, then the fallback button.
        /// </summary>
        private static void EnsureSelection(LootScreenWidgetBhv widget)
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                ModLog.LogWarning2(StringTable.EventSystemMissing());
                ScreenReaderService.Say(Loc.Get(StringTable.NoFocusAnnouncementKey()));
                return;
            }

            if (eventSystem.currentSelectedGameObject != null)
                return;

            LootInventoryItemBhv firstItem = FindFirstLootItem(widget);
            if (firstItem != null)
            {
                ModLog.LogNotice(StringTable.FocusLootItemPrefix() + firstItem.gameObject.name);
                eventSystem.SetSelectedGameObject(firstItem.gameObject);
                return;
            }

            Selectable primary = GetPrimaryButton(widget);
            if (IsUsable(primary))
            {
                ModLog.LogNotice(StringTable.FocusPrimaryButtonPrefix() + primary.gameObject.name);
                eventSystem.SetSelectedGameObject(primary.gameObject);
                return;
            }

            Selectable fallback = GetFallbackButton(widget);
            if (!IsUsable(fallback))
            {
                ModLog.LogWarning2(StringTable.FallbackButtonNotUsable());
                ScreenReaderService.Say(Loc.Get(StringTable.NoFocusAnnouncementKey()));
                return;
            }

            // Inactive children are included here and filtered out below. The fallback button, its
            // descendants and its ancestors do not count as other selectables. If any remaining
            // enabled, active, interactable selectable exists, only a log line is written and
            // focus is left unset.
            Selectable[] selectables = widget.GetComponentsInChildren<Selectable>(true);
            for (int index = 0; index < selectables.Length; index++)
            {
                Selectable other = selectables[index];
                if (other == null || other == fallback || other.transform.IsChildOf(fallback.transform) || fallback.transform.IsChildOf(other.transform) || !other.enabled || !other.gameObject.activeInHierarchy || !other.IsInteractable())
                    continue;

                ModLog.LogNotice(StringTable.OtherSelectablePresentPrefix() + other.gameObject.name);
                return;
            }

            ModLog.LogNotice(StringTable.FocusFallbackButtonPrefix() + fallback.gameObject.name);
            eventSystem.SetSelectedGameObject(fallback.gameObject);
        }

        /// <summary>
        /// A field value of the wrong type is logged and treated as no item. A null container
        /// returns null without another warning, because GetFieldValue has already logged it.
        /// </summary>
        private static LootInventoryItemBhv FindFirstLootItem(LootScreenWidgetBhv widget)
        {
            object value = GetFieldValue(ItemContainerField, widget, StringTable.ItemContainerFieldName());
            LootInventoryItemContainerBhv container = value as LootInventoryItemContainerBhv;
            if (value != null && container == null)
            {
                ModLog.LogWarning2(StringTable.ItemContainerTypeMismatch());
                return null;
            }

            if (container == null)
                return null;

            // The element count is read once, and the first enabled, active item in container
            // order wins.
            for (int count = container.GetElementCount(), index = 0; index < count; index++)
            {
                LootInventoryItemBhv item = container.GetElementAsDerived<LootInventoryItemBhv>(index);
                if (item != null && item.enabled && item.gameObject.activeInHierarchy)
                    return item;
            }

            return null;
        }

        /// <summary>
        /// When the controller is null, GetFieldValue logs the missing owner and null is returned.
        /// Only a Button is accepted, and any other object in the field is logged as a mismatch and
        /// yields null.
        /// </summary>
        private static Selectable GetPrimaryButton(LootScreenWidgetBhv widget)
        {
            LootUiControllerBhv controller = GetController(widget);
            object value = GetFieldValue(PrimaryButtonField, controller, StringTable.PrimaryButtonFieldName());
            Button button = value as Button;
            if (value != null && button == null)
            {
                ModLog.LogWarning2(StringTable.PrimaryButtonTypeMismatch());
            }
            return button;
        }

        /// <summary>
        /// Works like GetPrimaryButton but reads FallbackButtonField. Both LinkSkillNavigation and
        /// EnsureSelection depend on it.
        /// </summary>
        private static Selectable GetFallbackButton(LootScreenWidgetBhv widget)
        {
            LootUiControllerBhv controller = GetController(widget);
            object value = GetFieldValue(FallbackButtonField, controller, StringTable.FallbackButtonFieldName());
            Button button = value as Button;
            if (value != null && button == null)
            {
                ModLog.LogWarning2(StringTable.FallbackButtonTypeMismatch());
            }
            return button;
        }

        private static LootUiControllerBhv GetController(LootScreenWidgetBhv widget)
        {
            object value = GetFieldValue(ControllerField, widget, StringTable.ControllerFieldName());
            LootUiControllerBhv controller = value as LootUiControllerBhv;
            if (value != null && controller == null)
            {
                ModLog.LogWarning2(StringTable.ControllerTypeMismatch());
            }
            return controller;
        }

        /// <summary>
        /// Requires all four checks: non-null, component enabled, active in the hierarchy, and
        /// interactable.
        /// </summary>
        private static bool IsUsable(Selectable selectable)
        {
            return selectable != null && selectable.enabled && selectable.gameObject.activeInHierarchy && selectable.IsInteractable();
        }

        private static Selectable GetSelectable(LootSkillUnlockBhv unlock)
        {
            return unlock == null ? null : unlock.GetComponent<Selectable>();
        }

        /// <summary>
        /// Because this is a lazy iterator, the field is read again, with its warning if any, each
        /// time it is enumerated, which is twice per Announce. Null entries and entries of other
        /// types are skipped.
        /// </summary>
        private static IEnumerable<LootSkillUnlockBhv> EnumerateSkillUnlocks(LootScreenWidgetBhv widget)
        {
            IEnumerable unlocks = GetFieldValue(SkillUnlocksField, widget, StringTable.SkillUnlocksFieldName()) as IEnumerable;
            if (unlocks == null)
            {
                ModLog.LogWarning2(StringTable.SkillUnlocksNotEnumerable());
                yield break;
            }

            foreach (object entry in unlocks)
            {
                LootSkillUnlockBhv unlock = entry as LootSkillUnlockBhv;
                if (unlock != null)
                    yield return unlock;
            }
        }

        private static void AddValue(List<string> values, DataContextBhv context, string key)
        {
            string value = ReadString(context, key);
            if (!string.IsNullOrWhiteSpace(value))
                values.Add(value);
        }

        private static DataContextBhv GetDataContext(FieldInfo field, object owner, string fieldName)
        {
            object value = GetFieldValue(field, owner, fieldName);
            DataContextBhv context = value as DataContextBhv;
            if (value != null && context == null)
            {
                ModLog.LogWarning2(StringTable.DataContextTypeMismatchPrefix() + fieldName);
            }
            return context;
        }

        /// <summary>
        /// Any key outside the six accepted by IsKnownKey is rejected with a warning before lookup.
        /// A missing context or value gives an empty string.
        /// </summary>
        private static string ReadString(DataContextBhv context, string key)
        {
            if (!IsKnownKey(key))
            {
                ModLog.LogWarning2(StringTable.UnknownKeyPrefix() + key);
                return string.Empty;
            }

            IReadDataContextValue value = FindValue(context, key);
            return value == null ? string.Empty : value.StringValue;
        }

        /// <summary>
        /// Performs a linear scan of the context's values collection, where the first entry whose
        /// Key equals the key ordinally wins, so later duplicates are ignored.
        /// </summary>
        private static IReadDataContextValue FindValue(DataContextBhv context, string key)
        {
            if (context == null)
            {
                ModLog.LogWarning2(StringTable.DataContextMissingPrefix() + key + StringTable.Text468());
                return null;
            }

            if (ValuesField == null)
            {
                ModLog.LogWarning2(StringTable.ValuesFieldMissing());
                return null;
            }

            IEnumerable values = GetFieldValue(ValuesField, context, StringTable.CachedText246()) as IEnumerable;
            if (values == null)
            {
                ModLog.LogWarning2(StringTable.ValuesNotEnumerablePrefix() + key + StringTable.CachedText128());
                return null;
            }

            foreach (object entry in values)
            {
                IReadDataContextValue value = entry as IReadDataContextValue;
                if (value != null && value.Key == key)
                    return value;
            }

            return null;
        }

        /// <summary>
        /// Serves as the single point for reflective reads. A missing field, a null owner and an
        /// exception from GetValue each log the field name and return null, so callers cannot tell
        /// these apart from a field that genuinely holds null.
        /// </summary>
        private static object GetFieldValue(FieldInfo field, object owner, string fieldName)
        {
            if (field == null)
            {
                ModLog.LogWarning2(StringTable.FieldMissingPrefix() + fieldName);
                return null;
            }

            if (owner == null)
            {
                ModLog.LogWarning2(StringTable.FieldOwnerMissingPrefix() + fieldName + StringTable.Text472());
                return null;
            }

            try
            {
                return field.GetValue(owner);
            }
            catch (Exception exception)
            {
                ModLog.LogWarning2(StringTable.FieldReadFailedPrefix() + fieldName + StringTable.CachedText229() + exception.Message);
                return null;
            }
        }

        /// <summary>
        /// Only the title, description, three gain keys and closing key are accepted.
        /// </summary>
        private static bool IsKnownKey(string key)
        {
            return key == StringTable.TitleKey() || key == StringTable.DescriptionKey() || key == StringTable.FirstGainKey() || key == StringTable.SecondGainKey() || key == StringTable.ThirdGainKey() || key == StringTable.ClosingKey();
        }
    }

    /// <summary>
    /// Every part is sanitized with TextSanitizer.ForLog and dropped if blank before being joined
    /// by CharacterSheetTargetSpeech.Build.
    /// </summary>
    internal static class LootSpeechBuilder
    {
        internal static string ComposeSpeech(string title, string description, IEnumerable<string> gains, IEnumerable<string> skills, string closing)
        {
            List<string> parts = new List<string>();
            AddPart(parts, title);
            AddPart(parts, description);
            // Only gain lines get repeated-tail collapsing. Skill texts and the other parts are
            // added as they are.
            AddAllCollapsed(parts, gains);
            AddAll(parts, skills);
            AddPart(parts, closing);
            return CharacterSheetTargetSpeech.Build(parts.ToArray());
        }

        private static void AddAll(List<string> parts, IEnumerable<string> values)
        {
            if (values == null)
                return;

            foreach (string value in values)
                AddPart(parts, value);
        }

        private static void AddAllCollapsed(List<string> parts, IEnumerable<string> values)
        {
            if (values == null)
                return;

            foreach (string value in values)
                AddPart(parts, CollapseRepeatedTail(TextSanitizer.ForLog(value)));
        }

        private static void AddPart(List<string> parts, string value)
        {
            string sanitized = TextSanitizer.ForLog(value);
            if (!string.IsNullOrWhiteSpace(sanitized))
                parts.Add(sanitized);
        }

        /// <summary>
        /// Tries tail lengths from half the trimmed length down to 2, so the longest match wins.
        /// When the last n characters equal the n before them, ignoring case, the earlier copy is
        /// removed once. For example, "Torch 10Torch 10" (16 characters) matches at n = 8 and
        /// becomes "Torch 10", while "x+5+5" matches at n = 2 and becomes "x+5". Strings shorter
        /// than 4 characters are only trimmed.
        /// </summary>
        private static string CollapseRepeatedTail(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return string.Empty;

            string trimmed = value.Trim();
            for (int length = trimmed.Length / 2; length >= 2; length--)
            {
                int tailStart = trimmed.Length - length;
                int previousStart = tailStart - length;
                if (previousStart < 0)
                    continue;

                string previous = trimmed.Substring(previousStart, length);
                string tail = trimmed.Substring(tailStart, length);
                if (string.Equals(previous, tail, StringComparison.OrdinalIgnoreCase))
                    return trimmed.Substring(0, previousStart) + tail;
            }

            return trimmed;
        }
    }
}
