/*
 * Harmony patches that route story screen events to the story announcers and navigation helpers.
 * Opening the story screen and starting to close it announce its start and end. When a choice
 * button sees the story state change to kChoices, it is focused and announced, and entering or
 * selecting a button announces its focus. Axis moves on any Selectable go to StoryChoiceNavigation
 * first, and preview-bar and affinity-leaning events feed the label reader and announcers.
 */
using Assets.Code.Affinity.Events;
using Assets.Code.Story;
using Assets.Code.Story.Events;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Story;
using AccessibilityAnnouncements;
using HarmonyLib;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dd2Accessibility.Patches;

internal static class StoryTextPatches
{
  [HarmonyPatch(typeof(StoryScreenBhv), "OnScreenOpenStart")]
  internal static class StoryScreenOnScreenOpenStartPatch
  {
    private static void Postfix(StoryScreenBhv __instance)
    {
      StoryChoiceAnnouncer.AnnounceStoryStart(__instance);
    }
  }

  [HarmonyPatch(typeof(StoryScreenBhv), "OnScreenCloseStart")]
  internal static class StoryScreenOnScreenCloseStartPatch
  {
    private static void Postfix()
    {
      StoryChoiceAnnouncer.AnnounceStoryEnd();
    }
  }

  [HarmonyPatch(typeof(StoryChoiceButtonBhv), "HandleEventStoryStateChanged")]
  internal static class StoryChoiceHandleEventStoryStateChangedPatch
  {
    private static void Postfix(
      StoryChoiceButtonBhv __instance,
      EventStoryStateChanged storyStateChangedEvent)
    {
      // Only a non-null event that moves into kChoices triggers focus and announcement. Focus is
      // set before the announcement is made.
      if (storyStateChangedEvent != null && storyStateChangedEvent.m_ToStoryState == StoryState.kChoices)
      {
        StoryChoiceNavigation.FocusStoryChoice(__instance);
        StoryChoiceAnnouncer.AnnounceChoiceButton(__instance);
      }
    }
  }

  [HarmonyPatch(typeof(StoryChoiceButtonBhv), "OnEnter")]
  internal static class StoryChoiceOnEnterPatch
  {
    private static void Postfix(StoryChoiceButtonBhv __instance)
    {
      StoryChoiceAnnouncer.AnnounceChoiceButtonFocus(__instance);
    }
  }

  [HarmonyPatch(typeof(StoryChoiceButtonBhv), "OnSelect")]
  internal static class StoryChoiceOnSelectPatch
  {
    private static void Postfix(StoryChoiceButtonBhv __instance)
    {
      StoryChoiceAnnouncer.AnnounceChoiceButtonFocus(__instance);
    }
  }

  /// <summary>
  /// Patching Selectable.OnMove covers every UI control, so HandleStoryAxisMove sees all axis
  /// moves, not only those on story buttons. As a prefix, it runs before the control's own
  /// navigation.
  /// </summary>
  [HarmonyPatch(typeof(Selectable), nameof(Selectable.OnMove))]
  internal static class StoryChoiceSelectableOnMovePatch
  {
    private static void Prefix(Selectable __instance, AxisEventData eventData)
    {
      StoryChoiceNavigation.HandleStoryAxisMove(__instance, eventData);
    }
  }

  [HarmonyPatch(typeof(StoryChoicePreviewBarBhv), "HandleEventShowStoryChoicePreviewBar")]
  internal static class StoryChoicePreviewBarHandleEventShowStoryChoicePreviewBarPatch
  {
    private static void Postfix(StoryChoicePreviewBarBhv __instance, EventShowStoryChoicePreviewBar obj)
    {
      // The actor preview is set only when the event is present, but the bar is announced either
      // way.
      if (obj != null)
      {
        StoryChoiceLabelReader.SetActorPreview(__instance, obj.m_actorGuid);
      }

      StoryChoiceAnnouncer.AnnounceChoicePreviewBar(__instance);
    }
  }

  [HarmonyPatch(typeof(StoryChoiceButtonBhv), "HandleEventAffinityConnectionLeaningChange")]
  internal static class StoryChoiceHandleEventAffinityConnectionLeaningChangePatch
  {
    private static void Postfix(StoryChoiceButtonBhv __instance, EventAffinityConnectionLeaningChange obj)
    {
      StoryAffinityChangeAnnouncer.AnnounceLeaningChange(__instance, obj);
    }
  }
}
