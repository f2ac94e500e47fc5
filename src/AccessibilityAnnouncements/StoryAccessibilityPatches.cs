/*
 * Turns story screen data into screen-reader speech. StoryChoiceAnnouncer reaches DataContextBhv
 * components through reflected private fields of the story screen, choice buttons and preview
 * bars. It builds sentences from their string values with StoryChoiceSpeechContent and speaks them
 * through ScreenReaderService, unless its per-object duplicate guard rejects the text.
 * StoryChoiceLabelReader builds the same choice text as a returned label, adding the preview last
 * recorded by SetActorPreview when the button's actor matches. Reflection fields are resolved once
 * at type load, and a missing field, object or value leads to a logged warning and an empty
 * string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Accessibility;
using App.Text;
using Assets.Code.Data;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Story;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Diagnostics;
using HarmonyLib;

namespace AccessibilityAnnouncements
{
    internal static class StoryChoiceAnnouncer
    {
        /// <summary>
        /// Data-context keys read below. IsAllowedContextValueKey accepts only these six, so any
        /// other key yields an empty string after a warning.
        /// </summary>
        private const string StoryBubbleTitleKey = "story_bubble_title";
        private const string actorNameKey = "actor_name";
        private const string QuirkNameKey = "quirk_name";
        private const string BarkTextKey = "bark_text";
        private const string PreviewValueKey = "preview_value";
        private const string ChoicePreviewLabelKey = "choice_preview_label";

        /// <summary>
        /// Takes a game object's instance ID and the built text; when TryChange returns false, the
        /// text is not spoken. It is reset at story start and end.
        /// </summary>
        private static readonly AnnouncementDeduplicator m_DuplicateAnnouncementGuard = new AnnouncementDeduplicator();
        /// <summary>
        /// Each field is looked up once and left null if absent, so later reads log a warning and
        /// produce no text instead of throwing. The story bubble field name comes from StringTable.
        /// </summary>
        private static readonly FieldInfo m_StoryBubbleField = AccessTools.Field(typeof(StoryScreenBhv), StringTable.CachedText134());
        private static readonly FieldInfo m_ChoiceContextField = AccessTools.Field(typeof(StoryChoiceButtonBhv), "m_DataContextBhv");
        private static readonly FieldInfo m_ChoicePreviewMembersField = AccessTools.Field(typeof(StoryChoicePreviewBarBhv), "m_DataContextbhv");
        private static readonly FieldInfo m_DataContextValuesField = AccessTools.Field(typeof(DataContextBhv), "m_dataValues");
        /// <summary>
        /// Set true by AnnounceStoryStart and false by AnnounceStoryEnd; no other code here changes
        /// it.
        /// </summary>
        private static bool m_IsStoryActive;

        public static bool IsStoryActive
        {
            get
            {
                return m_IsStoryActive;
            }
            private set
            {
                m_IsStoryActive = value;
            }
        }

        /// <summary>
        /// Resets the duplicate guard and the affinity announcer before anything is spoken, so both
        /// start fresh for this story.
        /// </summary>
        public static void AnnounceStoryStart(StoryScreenBhv storyScreen)
        {
            IsStoryActive = true;
            m_DuplicateAnnouncementGuard.Reset();
            StoryAffinityChangeAnnouncer.ResetAnnouncement();

            string storyBubbleTitle = Dd2Accessibility.UI.StoryChoiceSpeechContent.BuildTitle(
                GetDataContextValue(
                    GetDataContext(m_StoryBubbleField, storyScreen, StringTable.CachedText134()),
                    StoryBubbleTitleKey));
            // A blank title, including one caused by a missing field or context, falls back to the
            // generic story-progressed message.
            if (string.IsNullOrWhiteSpace(storyBubbleTitle))
            {
                ModLog.LogWarning2(Loc.StoryChoiceTitleMissing);
                ScreenReaderService.Say(Loc.Get(Loc.StoryProgressed));
                return;
            }

            ModLog.LogNotice(Loc.StoryChoiceTitleSpoken + storyBubbleTitle);
            ScreenReaderService.Say(storyBubbleTitle);
        }

        public static void AnnounceStoryEnd()
        {
            IsStoryActive = false;
            m_DuplicateAnnouncementGuard.Reset();
            StoryAffinityChangeAnnouncer.ResetAnnouncement();
            ModLog.LogNotice(Loc.StoryClosed);
        }

        /// <summary>
        /// This and AnnounceChoiceButtonFocus both delegate to AnnounceChoice, so they build
        /// identical text for the same button.
        /// </summary>
        public static void AnnounceChoiceButton(StoryChoiceButtonBhv storyChoiceButton)
        {
            AnnounceChoice(storyChoiceButton);
        }

        public static void AnnounceChoiceButtonFocus(StoryChoiceButtonBhv storyChoiceButton)
        {
            AnnounceChoice(storyChoiceButton);
        }

        /// <summary>
        /// Chips come from the bar's reflected list, and each needs its own DataContextBhv. Only
        /// the value and label go into BuildChoice. Non-blank chip texts are joined, so two chips
        /// giving "A" and "B" yield "A", then Loc.ListItemSeparator, then "B".
        /// </summary>
        public static void AnnounceChoicePreviewBar(StoryChoicePreviewBarBhv storyChoicePreviewBar)
        {
            if (storyChoicePreviewBar == null)
            {
                ModLog.LogWarning2(Loc.StoryPreviewBarMissing);
                return;
            }

            List<UnityEngine.GameObject> chipObjects = GetPreviewChipObjects(storyChoicePreviewBar);
            List<string> chipAnnouncements = new List<string>();
            foreach (UnityEngine.GameObject chipObject in chipObjects)
            {
                DataContextBhv chipContext = chipObject.GetComponent<DataContextBhv>();
                if (chipContext == null)
                {
                    ModLog.LogWarning2(Loc.StoryPreviewChipContextMissing + chipObject.name);
                    continue;
                }

                // Read through the raw values list rather than GetStringValue.
                string chipValue = GetLiveDataContextValue(chipContext, PreviewValueKey);
                string chipLabel = GetLiveDataContextValue(chipContext, ChoicePreviewLabelKey);
                string chipAnnouncement = Dd2Accessibility.UI.StoryChoiceSpeechContent.BuildChoice(
                    null,
                    null,
                    null,
                    chipValue,
                    chipLabel);
                if (!string.IsNullOrWhiteSpace(chipAnnouncement))
                {
                    chipAnnouncements.Add(chipAnnouncement);
                }
            }

            // With no chip text, nothing is spoken and the duplicate guard is not consulted.
            if (chipAnnouncements.Count == 0)
            {
                ModLog.LogNotice(Loc.StoryOutcomePreviewNoValues);
                return;
            }

            string announcement = string.Join(Loc.ListItemSeparator, chipAnnouncements.ToArray());
            if (!m_DuplicateAnnouncementGuard.TryChange(storyChoicePreviewBar.gameObject.GetInstanceID(), announcement))
            {
                return;
            }

            ModLog.LogNotice(Loc.StoryOutcomePreviewSpoken + announcement);
            ScreenReaderService.Say(announcement);
        }

        /// <summary>
        /// Entries that are not GameObjects are dropped, and a missing field or a non-enumerable
        /// value yields an empty list.
        /// </summary>
        private static List<UnityEngine.GameObject> GetPreviewChipObjects(StoryChoicePreviewBarBhv storyChoicePreviewBar)
        {
            List<UnityEngine.GameObject> chipObjects = new List<UnityEngine.GameObject>();
            if (m_ChoicePreviewMembersField == null)
            {
                ModLog.LogWarning2(Loc.StoryPreviewMembersFieldMissing);
                return chipObjects;
            }

            IEnumerable chipObjectsEnumerable = m_ChoicePreviewMembersField.GetValue(storyChoicePreviewBar) as IEnumerable;
            if (chipObjectsEnumerable == null)
            {
                ModLog.LogWarning2(Loc.StoryPreviewMembersUnavailable);
                return chipObjects;
            }

            foreach (object chipObjectObject in chipObjectsEnumerable)
            {
                UnityEngine.GameObject chipObject = chipObjectObject as UnityEngine.GameObject;
                if (chipObject != null)
                {
                    chipObjects.Add(chipObject);
                }
            }

            return chipObjects;
        }

        /// <summary>
        /// Speech is built from the actor, quirk and bark. The relationship preview is appended
        /// after a separator, or used alone when that speech is blank.
        /// </summary>
        private static void AnnounceChoice(StoryChoiceButtonBhv storyChoicePreviewBar)
        {
            if (storyChoicePreviewBar == null)
            {
                ModLog.LogWarning2(Loc.StoryChoiceButtonMissing);
                return;
            }

            DataContextBhv dataContext = GetDataContext(m_ChoiceContextField, storyChoicePreviewBar, "m_DataContextBhv");
            string actorName = GetDataContextValue(dataContext, actorNameKey);
            string quirkName = GetDataContextValue(dataContext, QuirkNameKey);
            string barkText = GetDataContextValue(dataContext, BarkTextKey);
            string speechAnnouncement = Dd2Accessibility.UI.StoryChoiceSpeechContent.BuildChoice(
                actorName,
                quirkName,
                barkText,
                null,
                null);

            string previewAnnouncement = StoryChoiceDefinitionLookup.BuildRelationshipPreview(storyChoicePreviewBar);
            if (!string.IsNullOrWhiteSpace(previewAnnouncement))
            {
                speechAnnouncement = string.IsNullOrWhiteSpace(speechAnnouncement)
                    ? previewAnnouncement
                    : speechAnnouncement + Loc.ListItemSeparator + previewAnnouncement;
            }

            // When both parts are blank, it logs a warning and stays silent.
            if (string.IsNullOrWhiteSpace(speechAnnouncement))
            {
                ModLog.LogWarning2(Loc.StoryChoiceTextEmpty);
                return;
            }

            UnityEngine.GameObject storyChoiceObject = storyChoicePreviewBar.gameObject;
            if (!m_DuplicateAnnouncementGuard.TryChange(storyChoiceObject.GetInstanceID(), speechAnnouncement))
            {
                return;
            }

            ModLog.LogNotice(Loc.StoryChoiceSpoken + speechAnnouncement);
            ScreenReaderService.Say(speechAnnouncement);
        }

        /// <summary>
        /// A missing field, null instance or null value logs a warning and returns null. A value of
        /// another type also logs a warning and returns null.
        /// </summary>
        private static DataContextBhv GetDataContext(FieldInfo field, object instance, string memberName)
        {
            if (field == null)
            {
                ModLog.LogWarning2(Loc.DataContextFieldMissing + memberName);
                return null;
            }

            if (instance == null)
            {
                ModLog.LogWarning2(Loc.DataContextInstanceNull + memberName + StringTable.Text472());
                return null;
            }

            object value = field.GetValue(instance);
            if (value == null)
            {
                ModLog.LogWarning2(Loc.DataContextNull + memberName);
                return null;
            }

            DataContextBhv context = value as DataContextBhv;
            if (context == null)
            {
                ModLog.LogWarning2(Loc.DataContextWrongType + memberName);
            }

            return context;
        }

        /// <summary>
        /// Reads through DataContextBhv.GetStringValue once the allow-list and null checks pass.
        /// </summary>
        private static string GetDataContextValue(DataContextBhv dataContext, string key)
        {
            if (!IsAllowedContextValueKey(key))
            {
                ModLog.LogWarning2(Loc.DataContextDisallowedKey + key);
                return string.Empty;
            }

            if (dataContext == null)
            {
                ModLog.LogWarning2(Loc.DataContextNullKey + key + Loc.DataContextValueLookupSuffix);
                return string.Empty;
            }

            return dataContext.GetStringValue(key);
        }

        /// <summary>
        /// Scans the reflected m_dataValues collection and returns the StringValue of the first
        /// entry whose Key matches. No match, a missing field or a non-enumerable value gives an
        /// empty string.
        /// </summary>
        private static string GetLiveDataContextValue(DataContextBhv dataContext, string key)
        {
            if (!IsAllowedContextValueKey(key))
            {
                ModLog.LogWarning2(Loc.DataContextDisallowedKey + key);
                return string.Empty;
            }

            if (dataContext == null)
            {
                ModLog.LogWarning2(Loc.DataContextNullKey + key + Loc.DataContextValueLookupSuffix);
                return string.Empty;
            }

            if (m_DataContextValuesField == null)
            {
                ModLog.LogWarning2(Loc.DataContextValuesFieldMissing);
                return string.Empty;
            }

            IEnumerable values = m_DataContextValuesField.GetValue(dataContext) as IEnumerable;
            if (values == null)
            {
                ModLog.LogWarning2(Loc.DataContextValuesMissingKey + key + Loc.DataContextValueReplacementSuffix);
                return string.Empty;
            }

            foreach (object valueObject in values)
            {
                IReadDataContextValue value = valueObject as IReadDataContextValue;
                if (value != null && value.Key == key)
                {
                    return value.StringValue;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Uses exact, case-sensitive string comparison.
        /// </summary>
        private static bool IsAllowedContextValueKey(string key)
        {
            return key == StoryBubbleTitleKey ||
                key == actorNameKey ||
                key == QuirkNameKey ||
                key == BarkTextKey ||
                key == PreviewValueKey ||
                key == ChoicePreviewLabelKey;
        }
    }

    /// <summary>
    /// Builds the same choice text as StoryChoiceAnnouncer but returns it as a label instead of
    /// speaking it. It has no duplicate guard and no key allow-list, and its reflection reads go
    /// through GetDataContextValueObject, which catches exceptions.
    /// </summary>
    internal static class StoryChoiceLabelReader
    {
        private const string actorNameKey = "actor_name";
        private const string QuirkNameKey = "quirk_name";
        private const string BarkTextKey = "bark_text";
        private const string PreviewValueKey = "preview_value";
        private const string ChoicePreviewLabelKey = "choice_preview_label";

        private static readonly FieldInfo m_ChoiceContextField = AccessTools.Field(typeof(StoryChoiceButtonBhv), "m_DataContextBhv");
        private static readonly FieldInfo m_ChoicePreviewMembersField = AccessTools.Field(typeof(StoryChoicePreviewBarBhv), "m_DataContextbhv");
        private static readonly FieldInfo m_DataContextValuesField = AccessTools.Field(typeof(DataContextBhv), "m_dataValues");
        /// <summary>
        /// Recorded by SetActorPreview. Until that runs, the stored preview is empty, so
        /// GetChoiceLabel adds nothing for it.
        /// </summary>
        private static uint m_LastActorGuid;
        private static string m_LastPreviewAnnouncement = string.Empty;

        /// <summary>
        /// Finds the button on the object or a parent, including inactive ones. The label is the
        /// voice text, then the stored preview when the button's ActorGuid matches the recorded
        /// one, then the relationship preview. Separators go only between non-blank parts, so voice
        /// "V" with no matching preview and relationship "R" gives "V", a separator, then "R".
        /// </summary>
        public static string GetChoiceLabel(UnityEngine.GameObject storyChoiceObject)
        {
            if (storyChoiceObject == null)
            {
                return string.Empty;
            }

            StoryChoiceButtonBhv storyChoiceButton = storyChoiceObject.GetComponentInParent<StoryChoiceButtonBhv>(true);
            if (storyChoiceButton == null)
            {
                return string.Empty;
            }

            DataContextBhv context = GetDataContext(m_ChoiceContextField, storyChoiceButton, "m_DataContextBhv");
            string actorName = GetDataContextValue(context, actorNameKey);
            string quirkName = GetDataContextValue(context, QuirkNameKey);
            string barkText = GetDataContextValue(context, BarkTextKey);
            string previewPrefix = storyChoiceButton.ActorGuid == m_LastActorGuid ? m_LastPreviewAnnouncement : string.Empty;
            string voiceAnnouncement = Dd2Accessibility.UI.StoryChoiceSpeechContent.BuildChoice(
                actorName,
                quirkName,
                barkText,
                null,
                null);
            string relationshipPreview = StoryChoiceDefinitionLookup.BuildRelationshipPreview(storyChoiceButton);

            return CombineAnnouncements(CombineAnnouncements(voiceAnnouncement, previewPrefix), relationshipPreview);
        }

        /// <summary>
        /// Stores a snapshot, so later changes to the bar are not reflected until this is called
        /// again.
        /// </summary>
        public static void SetActorPreview(StoryChoicePreviewBarBhv storyChoicePreviewBar, uint actorGuid)
        {
            m_LastActorGuid = actorGuid;
            m_LastPreviewAnnouncement = GetVisiblePreviewAnnouncement(storyChoicePreviewBar);
        }

        /// <summary>
        /// Reads chips the same way as StoryChoiceAnnouncer.AnnounceChoicePreviewBar, but returns
        /// the joined text, or empty when no chip yields any, instead of speaking it.
        /// </summary>
        private static string GetVisiblePreviewAnnouncement(StoryChoicePreviewBarBhv storyChoicePreviewBar)
        {
            if (storyChoicePreviewBar == null)
            {
                ModLog.LogWarning2(Loc.StoryPreviewBarMissing);
                return string.Empty;
            }

            List<UnityEngine.GameObject> previewChips = GetPreviewChipObjects(storyChoicePreviewBar);
            List<string> previewValues = new List<string>();
            foreach (UnityEngine.GameObject previewChip in previewChips)
            {
                DataContextBhv chipContext = previewChip.GetComponent<DataContextBhv>();
                if (chipContext == null)
                {
                    ModLog.LogWarning2(Loc.StoryPreviewChipContextMissing + previewChip.name);
                    continue;
                }

                string chipValue = GetLiveDataContextValue(chipContext, PreviewValueKey);
                string chipLabel = GetLiveDataContextValue(chipContext, ChoicePreviewLabelKey);
                string chipAnnouncement = Dd2Accessibility.UI.StoryChoiceSpeechContent.BuildChoice(
                    null,
                    null,
                    null,
                    chipValue,
                    chipLabel);
                if (!string.IsNullOrWhiteSpace(chipAnnouncement))
                {
                    previewValues.Add(chipAnnouncement);
                }
            }

            return string.Join(Loc.ListItemSeparator, previewValues.ToArray());
        }

        /// <summary>
        /// A blank first part returns the second, or empty for null; a blank second part returns
        /// the first unchanged.
        /// </summary>
        private static string CombineAnnouncements(string firstAnnouncement, string secondAnnouncement)
        {
            if (string.IsNullOrWhiteSpace(firstAnnouncement))
            {
                return secondAnnouncement ?? string.Empty;
            }

            if (string.IsNullOrWhiteSpace(secondAnnouncement))
            {
                return firstAnnouncement;
            }

            return firstAnnouncement + Loc.ListItemSeparator + secondAnnouncement;
        }

        private static List<UnityEngine.GameObject> GetPreviewChipObjects(StoryChoicePreviewBarBhv storyChoicePreviewBar)
        {
            List<UnityEngine.GameObject> chipObjects = new List<UnityEngine.GameObject>();
            if (m_ChoicePreviewMembersField == null)
            {
                ModLog.LogWarning2(Loc.StoryPreviewMembersFieldMissing);
                return chipObjects;
            }

            IEnumerable chipObjectsEnumerable = GetDataContextValueObject(
                m_ChoicePreviewMembersField,
                storyChoicePreviewBar,
                "m_DataContextbhv") as IEnumerable;
            if (chipObjectsEnumerable == null)
            {
                ModLog.LogWarning2(Loc.StoryPreviewMembersUnavailable);
                return chipObjects;
            }

            foreach (object chipObject in chipObjectsEnumerable)
            {
                UnityEngine.GameObject chipGameObject = chipObject as UnityEngine.GameObject;
                if (chipGameObject != null)
                {
                    chipObjects.Add(chipGameObject);
                }
            }

            return chipObjects;
        }

        /// <summary>
        /// GetDataContextValueObject already logs a null field, instance or value, so only a value
        /// of the wrong type is warned about here.
        /// </summary>
        private static DataContextBhv GetDataContext(FieldInfo field, object instance, string memberName)
        {
            object value = GetDataContextValueObject(field, instance, memberName);
            DataContextBhv context = value as DataContextBhv;
            if (value != null && context == null)
            {
                ModLog.LogWarning2(Loc.DataContextWrongType + memberName);
            }

            return context;
        }

        /// <summary>
        /// Applies no key allow-list, unlike the announcer's version.
        /// </summary>
        private static string GetDataContextValue(DataContextBhv dataContext, string key)
        {
            if (dataContext == null)
            {
                ModLog.LogWarning2(Loc.DataContextNullKey + key + Loc.DataContextValueLookupSuffix);
                return string.Empty;
            }

            return dataContext.GetStringValue(key);
        }

        private static string GetLiveDataContextValue(DataContextBhv dataContext, string key)
        {
            if (dataContext == null)
            {
                ModLog.LogWarning2(Loc.DataContextNullKey + key + Loc.DataContextValueLookupSuffix);
                return string.Empty;
            }

            if (m_DataContextValuesField == null)
            {
                ModLog.LogWarning2(Loc.DataContextValuesFieldMissing);
                return string.Empty;
            }

            IEnumerable values = GetDataContextValueObject(m_DataContextValuesField, dataContext, "m_dataValues") as IEnumerable;
            if (values == null)
            {
                ModLog.LogWarning2(Loc.DataContextValuesMissingKey + key + Loc.DataContextValueReplacementSuffix);
                return string.Empty;
            }

            foreach (object valueObject in values)
            {
                IReadDataContextValue value = valueObject as IReadDataContextValue;
                if (value != null && value.Key == key)
                {
                    return value.StringValue;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Turns any exception from FieldInfo.GetValue into a warning and null, so callers get the
        /// same result as for a missing value.
        /// </summary>
        private static object GetDataContextValueObject(FieldInfo field, object instance, string memberName)
        {
            if (field == null)
            {
                ModLog.LogWarning2(Loc.DataContextFieldMissing + memberName);
                return null;
            }

            if (instance == null)
            {
                ModLog.LogWarning2(Loc.DataContextInstanceNull + memberName + StringTable.Text472());
                return null;
            }

            try
            {
                return field.GetValue(instance);
            }
            catch (Exception exception)
            {
                ModLog.LogWarning2(Loc.DataContextReadFailedPrefix + memberName + Loc.DataContextReadFailedSuffix + exception.Message);
                return null;
            }
        }
    }
}
