/*
 * Builds a spoken preview of which other visible story-choice actors the chosen actor's choice
 * would side with or against. It reaches game internals by reflection: the private button list on
 * StoryScreenBhv, and a TimelineStorage type whose story-choice definition lookup is called by
 * name. Each visible button with a different actor and an affinity connection to the source actor
 * is compared through StoryCalculation.GetAlignmentType. Only Positive or Negative outcomes become
 * preview items. Every failure along the way is logged and yields an empty or partial list, which
 * the speech builder turns into an empty string.
 */
using AltarAccessibility;
using Diagnostics;
using Dd2Accessibility.UI;
using Assets.Code.Game;
using Assets.Code.Story;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Story;
using Assets.Code.Utils;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace AccessibilityAnnouncements
{
    internal static class StoryChoiceDefinitionLookup
    {
        /// <summary>
        /// These reflection handles are resolved once, when the class is first used. Each is null
        /// when its member is absent, and every later step checks for that instead of throwing.
        /// </summary>
        private static readonly Type TimelineStorageType = AccessTools.TypeByName("Assets.Code.Timeline.TimelineStorage");
        private static readonly FieldInfo StoryChoiceButtonsField = AccessTools.Field(typeof(StoryScreenBhv), "m_StoryChoiceButtons");
        /// <summary>
        /// Both storage handles depend on the type; when it is missing they stay null without a
        /// lookup.
        /// </summary>
        private static readonly FieldInfo TimelineFields = TimelineStorageType == null ? null : AccessTools.Field(TimelineStorageType, "FIELDS");
        private static readonly PropertyInfo TimelineStorageInstance = TimelineStorageType == null ? null : AccessTools.Property(TimelineStorageType, "Instance");
        private static readonly MethodInfo GetStoryChoiceDefinitionMethod = TimelineStorageType == null ? null : AccessTools.Method(TimelineStorageType, "GetStoryChoiceDefinition", new[] { typeof(uint) });

        public static string BuildRelationshipPreview(StoryChoiceButtonBhv sourceButton)
        {
            return StoryChoiceRelationshipSpeechContent.BuildPreview(BuildChoicePreviewItems(sourceButton));
        }

        private static List<StoryChoiceRelationshipPreviewItem> BuildChoicePreviewItems(StoryChoiceButtonBhv sourceButton)
        {
            List<StoryChoiceRelationshipPreviewItem> items = new List<StoryChoiceRelationshipPreviewItem>();
            if (sourceButton == null)
            {
                return items;
            }

            // Includes inactive parents, because the button list is read from the enclosing
            // screen.
            StoryScreenBhv storyScreen = sourceButton.GetComponentInParent<StoryScreenBhv>(true);
            if (storyScreen == null)
            {
                ModLog.LogWarning2("Choice affinity preview: story screen not found");
                return items;
            }

            // Without the source definition no alignment can be computed, so the preview stays
            // empty.
            StoryChoiceDefinition sourceDefinition = GetStoryChoiceDefinition(sourceButton.ActorGuid);
            if (sourceDefinition == null)
            {
                return items;
            }

            foreach (StoryChoiceButtonBhv target in GetVisibleStoryChoiceButtons(storyScreen))
            {
                // Both the source button and any other button with the same actor are skipped, so
                // an actor is never previewed against itself.
                if (target == null || target == sourceButton || target.ActorGuid == sourceButton.ActorGuid)
                {
                    continue;
                }

                if (!HasAffinityConnection(sourceButton.ActorGuid, target.ActorGuid))
                {
                    continue;
                }

                StoryChoiceDefinition targetDefinition = GetStoryChoiceDefinition(target.ActorGuid);
                // targetDefinition may be null here and is passed on as it is. Neutral or any
                // other alignment adds no item.
                StoryAlignmentType alignment = StoryCalculation.GetAlignmentType(sourceDefinition, targetDefinition);
                if (alignment == StoryAlignmentType.Positive)
                {
                    AddPreviewItem(items, target, true);
                }
                else if (alignment == StoryAlignmentType.Negative)
                {
                    AddPreviewItem(items, target, false);
                }
            }

            return items;
        }

        private static void AddPreviewItem(
            List<StoryChoiceRelationshipPreviewItem> items,
            StoryChoiceButtonBhv target,
            bool isPositive)
        {
            // Actors with no resolvable description are left out rather than spoken with a blank
            // name.
            string actorIdentity = ActorNameFormatter.GetActorDescriptionById(target.ActorGuid, "Story.Choice.RelationshipPreview.UnknownActor");
            if (string.IsNullOrWhiteSpace(actorIdentity))
            {
                return;
            }

            items.Add(new StoryChoiceRelationshipPreviewItem(actorIdentity, isPositive));
        }

        private static bool HasAffinityConnection(uint leftActorGuid, uint rightActorGuid)
        {
            // A missing manager or a missing connection counts as no connection, so the target is
            // skipped.
            GameTypeMgr gameTypeMgr = Singleton<GameTypeMgr>.Instance;
            if (gameTypeMgr == null || gameTypeMgr.AffinityManager == null)
            {
                return false;
            }

            return gameTypeMgr.AffinityManager.GetConnection(leftActorGuid, rightActorGuid) != null;
        }

        private static StoryChoiceDefinition GetStoryChoiceDefinition(uint actorGuid)
        {
            if (GetStoryChoiceDefinitionMethod == null)
            {
                ModLog.LogWarning2("Story choice affinity: TimelineStorage.GetStoryChoiceDefinition not found");
                return null;
            }

            object timelineStorage = GetTimelineStorage();
            if (timelineStorage == null)
            {
                ModLog.LogWarning2("Story choice affinity: TimelineStorage instance not found");
                return null;
            }

            try
            {
                // The result is cast with as, so a return of another type becomes null, just like
                // a failed call.
                return GetStoryChoiceDefinitionMethod.Invoke(timelineStorage, new object[] { actorGuid }) as StoryChoiceDefinition;
            }
            catch (Exception ex)
            {
                ModLog.LogWarning2("Story choice affinity: GetStoryChoiceDefinition failed for " + actorGuid + ": " + ex.Message);
                return null;
            }
        }

        private static object GetTimelineStorage()
        {
            if (TimelineStorageType == null)
            {
                ModLog.LogWarning2("Story choice affinity: TimelineStorage type not found");
                return null;
            }

            try
            {
                // The static Instance property is preferred, and the static FIELDS field is tried
                // only when that property does not exist. A null from the property is returned
                // without falling back.
                if (TimelineStorageInstance != null)
                {
                    return TimelineStorageInstance.GetValue(null, null);
                }

                if (TimelineFields != null)
                {
                    return TimelineFields.GetValue(null);
                }
            }
            catch (Exception ex)
            {
                ModLog.LogWarning2("Story choice affinity: failed to read TimelineStorage: " + ex.Message);
            }

            return null;
        }

        private static List<StoryChoiceButtonBhv> GetVisibleStoryChoiceButtons(StoryScreenBhv storyScreen)
        {
            List<StoryChoiceButtonBhv> buttons = new List<StoryChoiceButtonBhv>();
            if (StoryChoiceButtonsField == null)
            {
                ModLog.LogWarning2("Story choice affinity: m_StoryChoiceButtons not found");
                return buttons;
            }

            object rawButtons;
            try
            {
                rawButtons = StoryChoiceButtonsField.GetValue(storyScreen);
            }
            catch (Exception ex)
            {
                ModLog.LogWarning2("Story choice affinity: failed to read story choice buttons: " + ex.Message);
                return buttons;
            }

            // The field is read as a plain IEnumerable, so any collection type works without
            // knowing its element type.
            IEnumerable enumerable = rawButtons as IEnumerable;
            if (enumerable == null)
            {
                ModLog.LogWarning2("Story choice affinity: story choice button list is not enumerable");
                return buttons;
            }

            foreach (object rawButton in enumerable)
            {
                StoryChoiceButtonBhv button = rawButton as StoryChoiceButtonBhv;
                // Only buttons active in the hierarchy count as visible; nulls and entries of
                // other types are dropped.
                if (button != null && button.gameObject.activeInHierarchy)
                {
                    buttons.Add(button);
                }
            }

            return buttons;
        }
    }
}
