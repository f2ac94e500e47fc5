/*
 * Keeps controller focus and speech coherent around a debug scene traverser overlay.
 * CaptureSelection records the focused control on the top screen as pending; BeginTraversal adopts
 * the overlay as the active traverser, moves the pending pair into the restore pair and announces
 * the overlay's focused element. While a traverser is active, the Announce methods speak only for
 * it and for objects inside it. EndTraversal for that same traverser clears all state and tries to
 * put focus back, so the expected order is CaptureSelection, BeginTraversal, then EndTraversal;
 * without a capture there is nothing to restore and a fallback applies.
 */
using App.Text;
using Assets.Code.Inputs;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Dd2Accessibility;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AccessibilityAnnouncements
{
    internal static class SceneTraverserFocus
    {
        /// <summary>
        /// Set by BeginTraversal and cleared only by EndTraversal for the same instance; every
        /// Announce method checks against it.
        /// </summary>
        private static DebugSceneTraverserUiBhv activeTraverser;
        /// <summary>
        /// The pending pair is written by CaptureSelection and consumed by BeginTraversal; the
        /// restore pair is what EndTraversal will try to refocus.
        /// </summary>
        private static Selectable pendingSelectable;
        private static GameObject pendingScreen;
        private static Selectable restoreSelectable;
        private static GameObject restoreScreen;

        public static void CaptureSelection()
        {
            // Cleared first so that a failed or skipped capture never leaves an older selection to
            // be restored later.
            pendingSelectable = null;
            pendingScreen = null;

            if (!IsControllerActive())
            {
                return;
            }

            var eventSystem = EventSystem.current;

            if (eventSystem == null || eventSystem.currentSelectedGameObject == null || !SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false))
            {
                ReportUnavailable(StringTable.Text3201());
                return;
            }

            var screen = SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostScreenInstance();
            var selectedObject = eventSystem.currentSelectedGameObject;
            var selectable = selectedObject.GetComponentInParent<Selectable>(true);

            // The captured control must be usable and lie on the top screen's object, or nothing
            // is captured.
            if (screen == null || screen.m_screenObj == null || !IsUsable(selectable) || !IsWithin(selectable.gameObject, screen.m_screenObj))
            {
                ReportUnavailable(StringTable.Text3202());
                return;
            }

            pendingSelectable = selectable;
            pendingScreen = screen.m_screenObj;
            global::Diagnostics.ModLog.LogNotice(StringTable.Text3427() + GetPath(selectable.transform) + StringTable.Text1468() + screen.m_screenObj.name);
        }

        public static void BeginTraversal(DebugSceneTraverserUiBhv traverser)
        {
            // On a null traverser the pending capture is kept and the current traverser state is
            // untouched.
            if (traverser == null)
            {
                ReportUnavailable(StringTable.Text3428());
                return;
            }

            activeTraverser = traverser;
            // A second BeginTraversal without a new capture copies the cleared pending values and
            // so overwrites any earlier restore target with null.
            restoreSelectable = pendingSelectable;
            restoreScreen = pendingScreen;
            pendingSelectable = null;
            pendingScreen = null;
            global::Diagnostics.ModLog.LogNotice(StringTable.Text3429() + GetPath(traverser.transform));
            AnnounceSelection(StringTable.Text3430());
        }

        public static void AnnounceTraverserActive(DebugSceneTraverserUiBhv traverser)
        {
            if (IsActiveTraverser(traverser))
            {
                AnnounceSelection(StringTable.Text3431());
            }
        }

        public static void AnnounceTraverserMessage(DebugSceneTraverserUiBhv traverser, string text)
        {
            if (!IsActiveTraverser(traverser) || string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            global::Diagnostics.ModLog.LogNotice(StringTable.Text3432() + text + StringTable.CachedText252());
            ScreenReaderService.Say(text);
        }

        public static void AnnounceTraversableElement(TraversableGameObjectUiElement uiElement)
        {
            // The element must be active and inside the active traverser, and focus must be on the
            // element or a child of it; an element active in hierarchy implies its traverser is
            // active too.
            if (uiElement == null || activeTraverser == null || !uiElement.gameObject.activeInHierarchy || !IsWithin(uiElement.gameObject, activeTraverser.gameObject))
            {
                return;
            }

            var selectedObject = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;

            if (selectedObject == null || !IsWithin(selectedObject, uiElement.gameObject))
            {
                return;
            }

            var summary = DebugSceneTextReader.GetDebugElementText(selectedObject);

            if (string.IsNullOrWhiteSpace(summary))
            {
                ReportUnavailable(StringTable.Text3433());
                return;
            }

            global::Diagnostics.ModLog.LogNotice(StringTable.Text3434() + summary + StringTable.CachedText252());
            ScreenReaderService.Say(summary);
        }

        public static void EndTraversal(DebugSceneTraverserUiBhv traverser)
        {
            // Only the traverser that began the session can end it; calls for any other instance
            // are ignored.
            if (traverser == null || activeTraverser == null || !ReferenceEquals(traverser, activeTraverser))
            {
                return;
            }

            var selectable = restoreSelectable;
            var screen = restoreScreen;
            global::Diagnostics.ModLog.LogNotice(StringTable.Text3435() + GetPath(traverser.transform));

            // State is cleared before restoring, so the traverser no longer counts as active even
            // if restoring fails.
            activeTraverser = null;
            restoreSelectable = null;
            restoreScreen = null;

            RestoreSelection(selectable, screen);
        }

        public static bool IsTraverserObject(GameObject gameObject)
        {
            return gameObject != null
                && activeTraverser != null
                && activeTraverser.gameObject.activeInHierarchy
                && IsWithin(gameObject, activeTraverser.gameObject);
        }

        /// <summary>
        /// Reads the focused object's debug text first, then falls back to the generic selectable
        /// text reader.
        /// </summary>
        private static void AnnounceSelection(string actionName)
        {
            var selectedObject = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;

            if (!IsTraverserObject(selectedObject))
            {
                ReportUnavailable(StringTable.Text3436() + actionName);
                return;
            }

            var summary = DebugSceneTextReader.GetDebugElementText(selectedObject);

            if (string.IsNullOrWhiteSpace(summary) && !global::Accessibility.SelectableTextReader.TryReadSelectableText(selectedObject, out summary))
            {
                ReportUnavailable(StringTable.Text3437() + actionName);
                return;
            }

            // Catches the fallback succeeding with blank text.
            if (string.IsNullOrWhiteSpace(summary))
            {
                ReportUnavailable(StringTable.Text3437() + actionName);
                return;
            }

            global::Diagnostics.ModLog.LogNotice(StringTable.Text3438() + actionName + StringTable.CachedText261() + GetPath(selectedObject.transform) + StringTable.CachedText251() + summary + StringTable.CachedText252());
            ScreenReaderService.Say(summary);
        }

        private static bool IsActiveTraverser(DebugSceneTraverserUiBhv traverser)
        {
            return traverser != null
                && activeTraverser != null
                && ReferenceEquals(traverser, activeTraverser)
                && traverser.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Priority: keep a usable current focus already on the top screen; otherwise reselect the
        /// captured control if its screen is still on top; otherwise focus the first option of an
        /// options menu; otherwise report unavailable, with a message that depends on whether the
        /// screen matched.
        /// </summary>
        private static void RestoreSelection(Selectable selectable, GameObject screenObject)
        {
            if (!IsControllerActive())
            {
                return;
            }

            var eventSystem = EventSystem.current;

            if (eventSystem == null || !SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false))
            {
                ReportUnavailable(StringTable.Text3229());
                return;
            }

            var screen = SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostScreenInstance();

            if (screen == null || screen.m_screenObj == null)
            {
                global::Diagnostics.ModLog.LogNotice(StringTable.Text3439());
                return;
            }

            var currentSelectableObject = eventSystem.currentSelectedGameObject;
            var currentSelectable = currentSelectableObject == null ? null : currentSelectableObject.GetComponentInParent<Selectable>(true);

            if (IsUsable(currentSelectable) && IsWithin(currentSelectable.gameObject, screen.m_screenObj))
            {
                global::Diagnostics.ModLog.LogNotice(StringTable.Text3440() + GetPath(currentSelectable.transform));
                return;
            }

            // Compared by reference, so a different screen object does not match the captured one
            // even if it shows the same screen.
            var screenMatches = screenObject != null && screen.m_screenObj == screenObject;

            if (screenMatches && IsUsable(selectable) && IsWithin(selectable.gameObject, screen.m_screenObj))
            {
                global::Diagnostics.ModLog.LogNotice(StringTable.Text3441() + GetPath(selectable.transform));
                eventSystem.SetSelectedGameObject(selectable.gameObject);
                return;
            }

            var optionsMenu = screen.m_screenObj.GetComponent<OptionsMenuUiBhv>();

            if (optionsMenu != null)
            {
                global::Diagnostics.ModLog.LogWarning2(StringTable.Text3442());
                global::Accessibility.ScreenNavigation.OptionsMenuFocuser.FocusFirstOptionControl(optionsMenu);
                return;
            }

            ReportUnavailable(screenMatches ? StringTable.Text3235() : StringTable.Text3234());
        }

        private static bool IsControllerActive()
        {
            return SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false)
                && SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER;
        }

        private static bool IsUsable(Selectable selectable)
        {
            return selectable != null && selectable.enabled && selectable.gameObject.activeInHierarchy && selectable.IsInteractable();
        }

        /// <summary>
        /// True for the root itself or any descendant; false if either argument is null.
        /// </summary>
        private static bool IsWithin(GameObject gameObject, GameObject root)
        {
            return gameObject != null && root != null && (gameObject == root || gameObject.transform.IsChildOf(root.transform));
        }

        /// <summary>
        /// The argument reaches only the log; the spoken text is always the same localized message.
        /// </summary>
        private static void ReportUnavailable(string actionName)
        {
            global::Diagnostics.ModLog.LogWarning2(StringTable.Text3443() + actionName);
            ScreenReaderService.Say(Loc.Get(StringTable.Text2876()));
        }

        /// <summary>
        /// Builds the path from the root down to the given transform by prepending each parent's
        /// name with a separator, so Canvas, Menu and Button come out in that order; a null
        /// transform gives a fixed placeholder.
        /// </summary>
        private static string GetPath(Transform transform)
        {
            if (transform == null)
            {
                return StringTable.CachedText289();
            }

            var name = transform.name;
            var current = transform.parent;

            while (current != null)
            {
                name = current.name + StringTable.CachedText75() + name;
                current = current.parent;
            }

            return name;
        }
    }
}
