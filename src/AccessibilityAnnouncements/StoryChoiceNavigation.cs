/*
 * Adjusts gamepad navigation on the story screen. FocusStoryChoice moves the event-system
 * selection onto a choice when it is the only selectable one and the gamepad is the active device,
 * and speaks a generic unavailable message when a required object is missing. HandleStoryAxisMove
 * enables a disabled neighbouring choice in the direction of a move, so that Unity navigation can
 * land on it. Both do nothing unless StoryChoiceAnnouncer reports an active story.
 */
using Diagnostics;
using Dd2Accessibility.Services;
using KingdomAccessibility;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Story;
using Assets.Code.Inputs;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Text = Dd2Accessibility.Localization.Loc;

namespace AccessibilityAnnouncements
{
    internal static class StoryChoiceNavigation
    {
        public static void FocusStoryChoice(StoryChoiceButtonBhv instance)
        {
            if (!StoryChoiceAnnouncer.IsStoryActive)
            {
                return;
            }

            if (!SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false))
            {
                Announce("story-select-first-no-instance");
                return;
            }

            // Keyboard and mouse users keep their own selection; only gamepad input gets automatic
            // focus.
            if (SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.Gamepad)
            {
                return;
            }

            if (instance == null)
            {
                Announce("story-select-first-no-controller");
                return;
            }

            StoryScreenBhv storyScreen = instance.GetComponentInParent<StoryScreenBhv>(true);
            if (storyScreen == null)
            {
                Announce("story-select-first-no-screen");
                return;
            }

            // Automatic selection applies only when exactly one story button is selectable and
            // this button is hoverable.
            if (storyScreen.SelectableStoryButtonsCount != 1 || !instance.Hoverable)
            {
                return;
            }

            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                Announce("story-select-first-no-event-system");
                return;
            }

            GameObject current = eventSystem.currentSelectedGameObject;
            // The choice counts as already selected when the current object is the button or any
            // descendant of it. AnnounceGate decides from that, and from whether anything is
            // selected at all, whether to move the selection.
            bool chosenAlreadyActive = current == instance.gameObject || (current != null && current.transform.IsChildOf(instance.transform));
            if (!AnnounceGate.ShouldAnnounce(current != null, chosenAlreadyActive, true))
            {
                return;
            }

            eventSystem.SetSelectedGameObject(instance.gameObject);
            ModLog.LogNotice("story-select-first after selected=" + instance.gameObject.name);
        }

        private static void Announce(string reason)
        {
            // Each skip reason is logged separately, but the same localized message is spoken for
            // all of them.
            ModLog.LogError2("speech-skip owner=hover-icon reason=collection-only relationship=" + reason);
            ScreenReaderService.Say(Text.Get("Story.Choice.NarrationUnavailable"));
        }

        public static void HandleStoryAxisMove(
            Selectable instance,
            AxisEventData eventData)
        {
            if (!StoryChoiceAnnouncer.IsStoryActive || instance == null || eventData == null)
            {
                return;
            }

            // Only moves that start on a hoverable story choice are handled; other selectables are
            // left to normal navigation.
            StoryChoiceButtonBhv sourceChoice = instance.GetComponent<StoryChoiceButtonBhv>();
            if (sourceChoice == null || !sourceChoice.Hoverable)
            {
                return;
            }

            Selectable candidate = FindByDirection(instance, eventData.moveDir);
            // Only a disabled candidate is acted on; an enabled one is already reachable.
            if (candidate == null || candidate.enabled)
            {
                return;
            }

            StoryChoiceButtonBhv candidateChoice = candidate.GetComponent<StoryChoiceButtonBhv>();
            if (candidateChoice == null || !candidateChoice.Hoverable)
            {
                return;
            }

            // The candidate is enabled during the axis move and is not disabled again here.
            candidate.enabled = true;
            ModLog.LogNotice(string.Format(
                "story-selectable-directional-fallback direction={0} source={1} candidate={2}",
                eventData.moveDir,
                instance.gameObject.name,
                candidate.gameObject.name));
        }

        private static Selectable FindByDirection(Selectable source, MoveDirection direction)
        {
            // Maps the move direction to Unity's neighbour lookup; None returns null, so no
            // candidate is touched.
            switch (direction)
            {
                case MoveDirection.Up:
                    return source.FindSelectableOnUp();
                case MoveDirection.Down:
                    return source.FindSelectableOnDown();
                case MoveDirection.Left:
                    return source.FindSelectableOnLeft();
                case MoveDirection.Right:
                    return source.FindSelectableOnRight();
                default:
                    return null;
            }
        }
    }
}
