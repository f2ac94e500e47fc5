/*
 * Moves keyboard focus into a token glossary widget so its entries can be stepped through with
 * keyboard and mouse. FocusGlossary records the widget as the focus target and subscribes to
 * input-device changes. It then builds a temporary explicit navigation chain over the visible
 * entries that carry tooltip text, keeping their earlier navigation in SavedNavigation for
 * restoring later, and selects the first linked entry when AnnounceGate allows. A change back to
 * keyboard and mouse rebuilds the chain and may reselect. A change to any other device, or
 * ReleaseGlossary for the same widget, restores navigation, removes the listener and forgets the
 * target. All of this state is static and shared across calls.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using App.Text;
using Assets.Code.Events;
using Assets.Code.Inputs;
using Assets.Code.UI.Events;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Diagnostics;
using HarmonyLib;
using KingdomAccessibility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AccessibilityAnnouncements
{
    internal static class GlossaryFocusController
    {
        private const int ListenerPriority = -1000;

        /// <summary>
        /// Reflection handle for the TokenGlossaryWidgetBhv field that holds the visible entry
        /// objects. The lookup can come back null, so GetVisibleTokenEntries checks it before
        /// reading.
        /// </summary>
        private static readonly FieldInfo VisibleTokenEntriesField = AccessTools.Field(typeof(TokenGlossaryWidgetBhv), StringTable.ajV());
        /// <summary>
        /// Navigation each selectable had before ApplyExplicitNavigation rewired it, keyed by the
        /// selectable. It is handed to RestoreNavigation when the chain is torn down.
        /// </summary>
        private static readonly Dictionary<Selectable, UnityEngine.UI.Navigation> SavedNavigation =
            new Dictionary<Selectable, UnityEngine.UI.Navigation>();
        /// <summary>
        /// Selectables in the current temporary chain, in the order they were collected. Index 0 is
        /// the one that gets selected, and the list is emptied on every reset.
        /// </summary>
        private static readonly List<Selectable> TemporarySelectables = new List<Selectable>();
        /// <summary>
        /// Glossary that currently owns focus, compared by reference; it is null when no glossary
        /// is focused.
        /// </summary>
        private static TokenGlossaryWidgetBhv focusTarget;
        /// <summary>
        /// Records whether OnActiveInputDeviceChanged is subscribed, so ClearState removes it only
        /// when it was added.
        /// </summary>
        private static bool listenerInstalled;

        public static void FocusGlossary(TokenGlossaryWidgetBhv glossary)
        {
            if (glossary == null)
            {
                ModLog.LogWarning2(StringTable.ajn());
                return;
            }

            // Only a new target resets the old chain and subscribes. Calling again for the same
            // glossary skips this block, so the listener is not added a second time.
            if (!ReferenceEquals(focusTarget, glossary))
            {
                ResetTemporaryNavigation(StringTable.ajO());
                focusTarget = glossary;
                EventManager.AddListener<EventActiveInputDeviceChanged>(OnActiveInputDeviceChanged, false, ListenerPriority);
                listenerInstalled = true;
            }

            // The target and listener stay set even when this or the checks below fail, so a later
            // switch to keyboard and mouse can still build the chain through the listener.
            if (EventSystem.current == null)
            {
                ModLog.LogWarning2(StringTable.ajo());
                return;
            }

            if (!SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false))
            {
                ModLog.LogWarning2(StringTable.ajP());
                return;
            }

            InputSystemBhv inputManager = SingletonMonoBehaviour<InputSystemBhv>.Instance;
            if (inputManager.ActiveInputDevice != InputSystemBhv.InputDevice.KEYBOARD_AND_MOUSE)
            {
                ModLog.LogNotice(string.Format(StringTable.ajp(), inputManager.ActiveInputDevice));
                return;
            }

            // Rebuilds the chain from scratch. False means nothing usable was linked, and the
            // current selection is left untouched.
            if (!PrepareTemporaryNavigation(glossary, StringTable.ajQ()))
            {
                return;
            }

            GameObject currentSelection = EventSystem.current.currentSelectedGameObject;
            bool hasSelection = currentSelection != null;
            bool selectionIsTemporary = IsCurrentSelectionTemporary(currentSelection);
            Selectable firstTemporary = TemporarySelectables.Count == 0 ? null : TemporarySelectables[0];
            // AnnounceGate decides from three facts: whether anything is selected, whether that
            // selection already lies inside the chain, and whether the chain has a first entry.
            // When it declines, only the empty-chain case is logged.
            if (!AnnounceGate.ShouldAnnounce(
                    hasSelection,
                    selectionIsTemporary,
                    firstTemporary != null))
            {
                if (firstTemporary == null)
                {
                    ModLog.LogNotice(StringTable.ajq());
                }

                return;
            }

            ModLog.LogNotice(StringTable.ajR() + GetTransformPath(firstTemporary.transform));
            EventSystem.current.SetSelectedGameObject(firstTemporary.gameObject);
        }

        public static void ReleaseGlossary(TokenGlossaryWidgetBhv glossary)
        {
            // Only the current target clears state, so releasing a different or stale widget
            // leaves the active focus alone.
            if (ReferenceEquals(focusTarget, glossary))
            {
                ClearState(StringTable.Text521());
            }
        }

        /// <summary>
        /// Returns true only when the glossary is still the target and the topmost screen, keyboard
        /// and mouse is active, and every eligible entry was linked. Once the first check passes,
        /// the old chain is always restored before anything new is built. TemporarySelectables
        /// therefore ends up either empty or holding exactly the linked set.
        /// </summary>
        private static bool PrepareTemporaryNavigation(TokenGlossaryWidgetBhv glossary, string reason)
        {
            if (glossary == null || !ReferenceEquals(focusTarget, glossary) || !IsGlossaryTopScreen() ||
                !SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) ||
                SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice !=
                InputSystemBhv.InputDevice.KEYBOARD_AND_MOUSE)
            {
                return false;
            }

            ResetTemporaryNavigation(StringTable.Text551() + reason);
            List<Selectable> selectables = CollectEligibleSelectables(glossary);
            if (selectables.Count == 0)
            {
                ModLog.LogNotice(StringTable.ajr() + reason);
                return false;
            }

            int linkedSelectables = SelectableNavigation.ApplyExplicitNavigation(selectables, SavedNavigation, StringTable.ajS() + reason, false);
            // ApplyExplicitNavigation reports how many selectables it linked. For example, 5
            // collected but 4 linked counts as a failure, and the partial wiring is restored
            // through ResetTemporaryNavigation.
            if (linkedSelectables != selectables.Count)
            {
                ResetTemporaryNavigation(StringTable.VJ() + reason);
                return false;
            }

            TemporarySelectables.AddRange(selectables);
            ModLog.LogNotice(string.Format(StringTable.ajs(), reason, linkedSelectables));
            return true;
        }

        /// <summary>
        /// Walks the visible entries in list order. For each active entry it keeps the first usable
        /// selectable, as long as the entry or that selectable has tooltip text. A selectable
        /// shared by two entries appears only once, and a null entry list gives an empty result.
        /// </summary>
        private static List<Selectable> CollectEligibleSelectables(TokenGlossaryWidgetBhv glossary)
        {
            List<Selectable> selectables = new List<Selectable>();
            IList<GameObject> visibleEntries = GetVisibleTokenEntries(glossary);
            if (visibleEntries == null)
            {
                return selectables;
            }

            for (int i = 0; i < visibleEntries.Count; i++)
            {
                GameObject entry = visibleEntries[i];
                if (entry == null || !entry.activeInHierarchy)
                {
                    continue;
                }

                Selectable selectable = FindSelectable(entry);
                if (selectable == null || !CanUseSelectable(entry, selectable.gameObject))
                {
                    continue;
                }

                if (!selectables.Contains(selectable))
                {
                    selectables.Add(selectable);
                }
            }

            return selectables;
        }

        /// <summary>
        /// A missing field handle, a value that is not an IList&lt;GameObject&gt;, or an exception
        /// during the read all log a warning and return null.
        /// </summary>
        private static IList<GameObject> GetVisibleTokenEntries(TokenGlossaryWidgetBhv glossary)
        {
            if (VisibleTokenEntriesField == null)
            {
                ModLog.LogWarning2(StringTable.ajT());
                return null;
            }

            try
            {
                IList<GameObject> entries = VisibleTokenEntriesField.GetValue(glossary) as IList<GameObject>;
                if (entries == null)
                {
                    ModLog.LogWarning2(StringTable.ajt());
                }

                return entries;
            }
            catch (Exception exception)
            {
                ModLog.LogWarning2(StringTable.ajU() + exception.GetType().Name);
                return null;
            }
        }

        /// <summary>
        /// Prefers a usable Selectable on the entry itself, then the first usable one found under
        /// it. Passing true to GetComponentsInChildren also returns inactive objects, but
        /// IsUsableSelectable filters those out.
        /// </summary>
        private static Selectable FindSelectable(GameObject entry)
        {
            Selectable own = entry.GetComponent<Selectable>();
            if (IsUsableSelectable(own))
            {
                return own;
            }

            Selectable[] descendants = entry.GetComponentsInChildren<Selectable>(true);
            for (int i = 0; i < descendants.Length; i++)
            {
                if (IsUsableSelectable(descendants[i]))
                {
                    return descendants[i];
                }
            }

            return null;
        }

        private static bool IsUsableSelectable(Selectable selectable)
        {
            // Usable means non-null, active in the hierarchy, enabled and interactable.
            return selectable != null && selectable.gameObject.activeInHierarchy && selectable.enabled &&
                selectable.IsInteractable();
        }

        private static bool CanUseSelectable(GameObject entry, GameObject selectable)
        {
            // Accepts the entry when it has tooltip text of its own. Otherwise it accepts only
            // when the selectable is a different object from the entry and has tooltip text.
            // Whitespace-only text counts as no text.
            return !string.IsNullOrWhiteSpace(TooltipTextResolver.GetTooltipText(entry)) ||
                (!ReferenceEquals(selectable, entry) &&
                !string.IsNullOrWhiteSpace(TooltipTextResolver.GetTooltipText(selectable)));
        }

        private static bool IsGlossaryTopScreen()
        {
            // True only when the target is active and the screen stack's topmost screen object is
            // the glossary's own GameObject, compared by reference.
            if (focusTarget == null || !focusTarget.gameObject.activeInHierarchy ||
                !SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false))
            {
                return false;
            }

            ScreenStackBhv.ScreenOrderItem topScreen = SingletonMonoBehaviour<ScreenStackBhv>.Instance
                .GetTopMostScreenInstance();
            return topScreen != null && ReferenceEquals(topScreen.m_screenObj, focusTarget.gameObject);
        }

        /// <summary>
        /// A selection counts as inside the chain when it is one of the chained selectables or any
        /// descendant of one.
        /// </summary>
        private static bool IsCurrentSelectionTemporary(GameObject current)
        {
            if (current == null)
            {
                return false;
            }

            for (int i = 0; i < TemporarySelectables.Count; i++)
            {
                Selectable selectable = TemporarySelectables[i];
                if (selectable != null && (current.transform == selectable.transform || current.transform.IsChildOf(selectable.transform)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs on every device change while subscribed. Any device other than keyboard and mouse
        /// drops the target entirely, so focus returns only through another FocusGlossary call.
        /// Keyboard and mouse rebuilds the chain and selects its first entry when AnnounceGate
        /// allows.
        /// </summary>
        private static void OnActiveInputDeviceChanged(EventActiveInputDeviceChanged evt)
        {
            if (focusTarget == null || evt == null)
            {
                return;
            }

            if (evt.m_inputDevice != InputSystemBhv.InputDevice.KEYBOARD_AND_MOUSE)
            {
                ClearState(StringTable.Text522());
                return;
            }

            if (!PrepareTemporaryNavigation(focusTarget, StringTable.Text523()))
            {
                return;
            }

            if (EventSystem.current == null)
            {
                return;
            }

            GameObject currentSelection = EventSystem.current.currentSelectedGameObject;
            bool hasSelection = currentSelection != null;
            bool selectionIsTemporary = IsCurrentSelectionTemporary(currentSelection);
            Selectable first = TemporarySelectables.Count == 0 ? null : TemporarySelectables[0];
            if (AnnounceGate.ShouldAnnounce(
                    hasSelection,
                    selectionIsTemporary,
                    first != null))
            {
                EventSystem.current.SetSelectedGameObject(first.gameObject);
                ModLog.LogNotice(StringTable.aju() + GetTransformPath(first.transform));
            }
        }

        /// <summary>
        /// Restores the saved navigation and empties the chain, but leaves the target and listener
        /// in place.
        /// </summary>
        private static void ResetTemporaryNavigation(string reason)
        {
            SelectableNavigation.RestoreNavigation(SavedNavigation, StringTable.ajS() + reason);
            TemporarySelectables.Clear();
        }

        /// <summary>
        /// Full teardown of the chain, the listener and the target. After this, the next
        /// FocusGlossary call treats any glossary as new.
        /// </summary>
        private static void ClearState(string reason)
        {
            ResetTemporaryNavigation(reason);
            if (listenerInstalled)
            {
                EventManager.RemoveListener<EventActiveInputDeviceChanged>(OnActiveInputDeviceChanged);
            }

            listenerInstalled = false;
            focusTarget = null;
        }

        /// <summary>
        /// Prepends each ancestor's name with the cached separator, working upward. For example,
        /// Item under Panel under Canvas yields Canvas, separator, Panel, separator, Item. A null
        /// transform yields fixed placeholder text.
        /// </summary>
        private static string GetTransformPath(Transform value)
        {
            if (value == null)
            {
                return StringTable.CachedText289();
            }

            string path = value.name;
            Transform parent = value.parent;
            while (parent != null)
            {
                path = parent.name + StringTable.CachedText75() + path;
                parent = parent.parent;
            }

            return path;
        }
    }
}
