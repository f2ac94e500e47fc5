/*
 * Replaces Unity UI navigation with explicit links on Altar of Hope sub-screens while keyboard and
 * mouse is the active input device, and can put the earlier navigation back. Each SetUp method
 * first calls PrepareLayout, which records the screen and mode and subscribes to input-device
 * changes. It then gathers usable Selectables, saves their navigation into the shared backup and
 * writes explicit neighbours. When the device changes away from keyboard and mouse, the backup is
 * restored. When it changes back, the SetUp method for the recorded mode runs again. ResetState,
 * which OnElementDisabled also calls for the tracked screen, unsubscribes, restores and clears all
 * static state.
 */
using App.Text;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.UI;
using Assets.Code.UI.Events;
using Assets.Code.UI.Items;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Diagnostics;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace AltarAccessibility
{
    internal static class AltarNavigation
    {
        /// <summary>
        /// This is passed as the listener priority when subscribing to device-change events.
        /// </summary>
        private const int EVENT_PRIORITY = -1000;
        /// <summary>
        /// Holds each Selectable's navigation from before this class changed it. Only the first
        /// value is stored per key, so a later write never overwrites the saved one.
        /// RestoreNavigation empties the map.
        /// </summary>
        private static readonly Dictionary<Selectable, Navigation> _navigationBackup = new Dictionary<Selectable, Navigation>();

        /// <summary>
        /// This is the screen whose navigation is currently managed. Null means nothing is tracked
        /// and device-change events are ignored.
        /// </summary>
        private static SubScreenElementBhv _activeScreen;
        private static AltarScreenKind _activeMode;
        /// <summary>
        /// This guards RemoveListener so that ResetState only unsubscribes after a successful
        /// AddListener.
        /// </summary>
        private static bool _eventRegistered;
        /// <summary>
        /// When true, Log has already spoken its message since the last ResetState.
        /// </summary>
        private static bool _instructionsAnnounced;

        private enum AltarScreenKind
        {
            None,
            ClassScreen,
            GeneralScreen,
            CollectionScreen,
            ItemScreen
        }

        internal static void SetUpClassScreen(AltarClassSubScreenBhv screen)
        {
            // PrepareLayout runs before the input check. A screen opened with another device is
            // therefore still tracked, and gets laid out later when the device switches to
            // keyboard and mouse.
            if (!PrepareLayout(screen, AltarScreenKind.ClassScreen, StringTable.CachedText160()) || !SelectableInputAvailable())
                return;

            AltarClassHeroBhv[] heroes = screen.GetComponentsInChildren<AltarClassHeroBhv>(true);
            // Heroes are sorted by sibling index, with nulls last. The columns list therefore
            // follows the hierarchy order, and up and down moves between heroes in that order.
            Array.Sort(heroes, CompareClassHeroes);

            List<List<Selectable>> columns = new List<List<Selectable>>();
            for (int i = 0; i < heroes.Length; i++)
            {
                AltarClassHeroBhv hero = heroes[i];
                if (hero == null || !hero.gameObject.activeInHierarchy)
                    continue;

                // Each active hero gives one row: its button, then its milestones from left to
                // right. Heroes without any usable Selectable are left out, so no empty column is
                // added.
                List<Selectable> column = CollectCollapsedTrackColumn(hero);
                if (column.Count > 0)
                    columns.Add(column);
            }

            if (columns.Count == 0)
            {
                Log(StringTable.CachedText161());
                return;
            }

            int total = ApplyHorizontalProgressTrackColumns(columns);
            ModLog.LogNotice(string.Format(StringTable.CachedText162(), columns.Count, total));
        }

        internal static void SetUpGeneralScreen(AltarGeneralSubScreenBhv screen)
        {
            // This has the same flow as the class screen, with one row per active objective.
            if (!PrepareLayout(screen, AltarScreenKind.GeneralScreen, StringTable.CachedText163()) || !SelectableInputAvailable())
                return;

            AltarGeneralObjectBhv[] objectives = screen.GetComponentsInChildren<AltarGeneralObjectBhv>(true);
            Array.Sort(objectives, CompareGeneralObjectives);

            List<List<Selectable>> columns = new List<List<Selectable>>();
            for (int i = 0; i < objectives.Length; i++)
            {
                AltarGeneralObjectBhv objective = objectives[i];
                if (objective == null || !objective.gameObject.activeInHierarchy)
                    continue;

                List<Selectable> column = CollectCollapsedTrackColumn(objective);
                if (column.Count > 0)
                    columns.Add(column);
            }

            if (columns.Count == 0)
            {
                Log(StringTable.CachedText164());
                return;
            }

            int total = ApplyHorizontalProgressTrackColumns(columns);
            ModLog.LogNotice(string.Format(StringTable.CachedText165(), columns.Count, total));
        }

        /// <summary>
        /// The collection screen keeps Unity's own spatial neighbours, but only neighbours that are
        /// also rewards. Links to anything outside the reward set are cut.
        /// </summary>
        internal static void SetUpCollectionScreen(AltarCollectionSubscreenBhv screen)
        {
            if (!PrepareLayout(screen, AltarScreenKind.CollectionScreen, StringTable.CachedText166()) || !SelectableInputAvailable())
                return;

            UninteractableRewardItemBhv[] items = screen.GetComponentsInChildren<UninteractableRewardItemBhv>(true);
            List<Selectable> rewards = new List<Selectable>();
            for (int i = 0; i < items.Length; i++)
            {
                UninteractableRewardItemBhv item = items[i];
                if (item == null || !item.gameObject.activeInHierarchy)
                    continue;

                AddSelectable(rewards, item.GetComponent<Selectable>());
            }

            if (rewards.Count == 0)
            {
                Log(StringTable.CachedText167());
                return;
            }

            // Neighbours must be computed before any reward is switched to Explicit mode. Unity's
            // FindSelectableOn methods return the explicit targets once the mode is Explicit, so
            // later lookups would see links already rewritten in this loop.
            Dictionary<Selectable, SelectableNeighbors> neighbors = PreserveNavigation(rewards);
            for (int i = 0; i < rewards.Count; i++)
                BackupNavigation(rewards[i]);

            for (int i = 0; i < rewards.Count; i++)
            {
                Selectable reward = rewards[i];
                // Every reward is a key here, because PreserveNavigation added an entry for each
                // element of the same list.
                SelectableNeighbors around = neighbors[reward];
                Navigation navigation = reward.navigation;
                navigation.mode = Navigation.Mode.Explicit;
                navigation.selectOnLeft = around.Left;
                navigation.selectOnUp = around.Up;
                navigation.selectOnRight = around.Right;
                navigation.selectOnDown = around.Down;
                reward.navigation = navigation;
            }

            ModLog.LogNotice(string.Format(StringTable.CachedText168(), rewards.Count));
        }

        internal static void SetUpItemScreen(SubScreenElementBhv screen)
        {
            // Only item and cosmetic sub-screens are handled. Any other screen returns before any
            // state is touched.
            if (!(screen is AltarItemSubScreenBhv) && !(screen is AltarCosmeticSubScreenBhv))
                return;

            if (!PrepareLayout(screen, AltarScreenKind.ItemScreen, StringTable.CachedText169()) || !SelectableInputAvailable())
                return;

            AltarItemRewardButtonBhv[] buttons = screen.GetComponentsInChildren<AltarItemRewardButtonBhv>(true);
            List<Selectable> rewards = new List<Selectable>();
            for (int i = 0; i < buttons.Length; i++)
            {
                AltarItemRewardButtonBhv button = buttons[i];
                // Null buttons go through as a null Selectable, and AddSelectable filters them
                // out.
                Selectable selectable = button == null ? null : button.GetComponent<Selectable>();
                AddSelectable(rewards, selectable);
            }

            if (rewards.Count == 0)
            {
                Log(StringTable.CachedText170());
                return;
            }

            // The buttons keep the GetComponentsInChildren order, with no sorting.
            ApplyHorizontalNavigation(rewards);
            ModLog.LogNotice(string.Format(StringTable.CachedText171(), rewards.Count));
        }

        internal static void OnElementDisabled(SubScreenElementBhv screen)
        {
            // Disabling a screen other than the tracked one leaves the current layout and
            // subscription in place.
            if (screen == null || !ReferenceEquals(_activeScreen, screen))
                return;

            ResetState();
        }

        internal static void ResetState()
        {
            // The listener is removed only if it was added, and navigation is restored before the
            // tracked screen is cleared.
            if (_eventRegistered)
                EventManager.RemoveListener<EventActiveInputDeviceChanged>(OnActiveInputDeviceChanged);

            RestoreNavigation();
            _activeScreen = null;
            _activeMode = AltarScreenKind.None;
            _eventRegistered = false;
            _instructionsAnnounced = false;
        }

        /// <summary>
        /// Returns false for a null screen, for a game mode other than Altar of Hope, or when no
        /// input system exists. In these cases only the null and missing-input cases log.
        /// </summary>
        private static bool PrepareLayout(SubScreenElementBhv screen, AltarScreenKind mode, string logLabel)
        {
            if (screen == null)
            {
                Log(logLabel + StringTable.CachedText172());
                return false;
            }

            if (GameModeMgr.CurrentMode != GameModeType.ALTAR_OF_HOPE)
                return false;

            if (!SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false))
            {
                Log(logLabel + StringTable.CachedText173());
                return false;
            }

            // A different screen first resets the previous one, which restores its navigation and
            // unsubscribes. It then subscribes once for the new screen.
            if (!ReferenceEquals(_activeScreen, screen))
            {
                ResetState();
                _activeScreen = screen;
                _activeMode = mode;
                EventManager.AddListener<EventActiveInputDeviceChanged>(OnActiveInputDeviceChanged, false, EVENT_PRIORITY);
                _eventRegistered = true;
            }
            else
            {
                // For the same screen, the old navigation is restored first. The rebuild then
                // reads and backs up the original values rather than its own earlier links.
                RestoreNavigation();
                _activeMode = mode;
            }

            // An inactive screen stays tracked and subscribed even though this returns false.
            return screen.gameObject.activeInHierarchy;
        }

        private static List<Selectable> CollectCollapsedTrackColumn(AltarProgressTrackBaseBhv tracker)
        {
            List<Selectable> column = new List<Selectable>();
            // The track's button is always the first element of the row, at index 0.
            AddSelectable(column, tracker.GetButton());

            ProgressTrackMilestoneBhv[] milestones = tracker.GetComponentsInChildren<ProgressTrackMilestoneBhv>(true);
            // Milestones are ordered by local x position, with nulls sorted to the end. For
            // example, milestones at x 40, -20 and 10 end up in the order -20, 10, 40.
            Array.Sort(milestones, delegate(ProgressTrackMilestoneBhv left, ProgressTrackMilestoneBhv right)
            {
                if (left == null)
                    return right == null ? 0 : 1;
                if (right == null)
                    return -1;

                return left.transform.localPosition.x.CompareTo(right.transform.localPosition.x);
            });

            for (int i = 0; i < milestones.Length; i++)
            {
                ProgressTrackMilestoneBhv milestone = milestones[i];
                if (milestone == null || !milestone.gameObject.activeInHierarchy)
                    continue;

                Selectable selectable = milestone.GetComponent<Selectable>();
                // If the milestone itself has no Selectable, the first one among its children is
                // used. AddSelectable later rejects it if it is inactive or not interactable.
                if (selectable == null)
                    selectable = milestone.GetComponentInChildren<Selectable>(true);

                AddSelectable(column, selectable);
            }

            return column;
        }

        /// <summary>
        /// All elements are backed up before any navigation is written. Left and right move along a
        /// row, with null at both ends. Up and down jump to the neighbouring row, and the return
        /// value is the number of elements that were rewired.
        /// </summary>
        private static int ApplyHorizontalProgressTrackColumns(IList<List<Selectable>> columns)
        {
            int total = 0;
            for (int c = 0; c < columns.Count; c++)
            {
                List<Selectable> column = columns[c];
                for (int r = 0; r < column.Count; r++)
                    BackupNavigation(column[r]);
            }

            for (int c = 0; c < columns.Count; c++)
            {
                List<Selectable> column = columns[c];
                for (int r = 0; r < column.Count; r++)
                {
                    Selectable element = column[r];
                    Navigation navigation = element.navigation;
                    navigation.mode = Navigation.Mode.Explicit;
                    navigation.selectOnLeft = r == 0 ? null : column[r - 1];
                    // For example, with rows of sizes 3 and 2, element (0, 2) goes down to row 1
                    // index 1, because the index is clamped by Math.Min. Element (1, 1) goes up to
                    // row 0 index 1.
                    navigation.selectOnUp = FindFirstColumnElement(columns, c, r, -1);
                    navigation.selectOnRight = r == column.Count - 1 ? null : column[r + 1];
                    navigation.selectOnDown = FindFirstColumnElement(columns, c, r, 1);
                    element.navigation = navigation;
                    total++;
                }
            }

            return total;
        }

        private static Selectable FindFirstColumnElement(IList<List<Selectable>> columns, int fromColumn, int row, int direction)
        {
            // The search steps one row at a time in the given direction, skipping empty rows. It
            // stops at either end and returns null, so navigation never wraps around.
            for (int c = fromColumn + direction; c >= 0 && c < columns.Count; c += direction)
            {
                List<Selectable> column = columns[c];
                if (column.Count == 0)
                    continue;

                return column[Math.Min(row, column.Count - 1)];
            }

            return null;
        }

        private static Dictionary<Selectable, SelectableNeighbors> PreserveNavigation(IList<Selectable> elements)
        {
            // The set makes the membership checks in FilterSelectable constant-time.
            HashSet<Selectable> set = new HashSet<Selectable>(elements);
            Dictionary<Selectable, SelectableNeighbors> neighbors = new Dictionary<Selectable, SelectableNeighbors>();
            for (int i = 0; i < elements.Count; i++)
            {
                Selectable element = elements[i];
                // Add throws on a duplicate element. AddSelectable's Contains check keeps the
                // rewards list free of duplicates.
                neighbors.Add(element, new SelectableNeighbors
                {
                    Left = FilterSelectable(set, element.FindSelectableOnLeft()),
                    Up = FilterSelectable(set, element.FindSelectableOnUp()),
                    Right = FilterSelectable(set, element.FindSelectableOnRight()),
                    Down = FilterSelectable(set, element.FindSelectableOnDown())
                });
            }

            return neighbors;
        }

        private static Selectable FilterSelectable(ISet<Selectable> allowedSelectables, Selectable candidate)
        {
            if (candidate != null && allowedSelectables.Contains(candidate))
                return candidate;

            return null;
        }

        /// <summary>
        /// Builds a single chain. Up mirrors left and down mirrors right, so both axes step through
        /// the list. For example, with rewards A, B and C, B gets A for left and up, and C for
        /// right and down. A has null for left and up.
        /// </summary>
        private static void ApplyHorizontalNavigation(IList<Selectable> rewards)
        {
            for (int i = 0; i < rewards.Count; i++)
                BackupNavigation(rewards[i]);

            for (int i = 0; i < rewards.Count; i++)
            {
                Selectable reward = rewards[i];
                Selectable previous = i == 0 ? null : rewards[i - 1];
                Selectable next = i == rewards.Count - 1 ? null : rewards[i + 1];
                Navigation navigation = reward.navigation;
                navigation.mode = Navigation.Mode.Explicit;
                navigation.selectOnLeft = previous;
                navigation.selectOnUp = previous;
                navigation.selectOnRight = next;
                navigation.selectOnDown = next;
                reward.navigation = navigation;
            }
        }

        private static void BackupNavigation(Selectable selectable)
        {
            // Null entries and Selectables already backed up are skipped. This keeps the first
            // saved value across repeated setups on the same screen.
            if (selectable != null && !_navigationBackup.ContainsKey(selectable))
                _navigationBackup.Add(selectable, selectable.navigation);
        }

        private static void RestoreNavigation()
        {
            foreach (KeyValuePair<Selectable, Navigation> item in _navigationBackup)
            {
                // Entries whose Selectable was destroyed compare equal to null under Unity's rules
                // and are skipped.
                if (item.Key != null)
                    item.Key.navigation = item.Value;
            }

            if (_navigationBackup.Count > 0)
                ModLog.LogNotice(string.Format(StringTable.CachedText174(), _navigationBackup.Count));

            // Clearing the map means the next setup saves fresh values.
            _navigationBackup.Clear();
        }

        private static void OnActiveInputDeviceChanged(EventActiveInputDeviceChanged evt)
        {
            if (_activeScreen == null || ReferenceEquals(evt, null))
                return;

            // Any device other than keyboard and mouse gets the original navigation back, but the
            // screen stays tracked for a later switch.
            if (evt.m_inputDevice != InputSystemBhv.InputDevice.KeyboardMouse)
            {
                RestoreNavigation();
                return;
            }

            switch (_activeMode)
            {
                case AltarScreenKind.ClassScreen:
                    // The screen is cast with as. A screen that does not match the recorded mode
                    // becomes null, and PrepareLayout then logs and stops.
                    SetUpClassScreen(_activeScreen as AltarClassSubScreenBhv);
                    break;
                case AltarScreenKind.GeneralScreen:
                    SetUpGeneralScreen(_activeScreen as AltarGeneralSubScreenBhv);
                    break;
                case AltarScreenKind.CollectionScreen:
                    SetUpCollectionScreen(_activeScreen as AltarCollectionSubscreenBhv);
                    break;
                case AltarScreenKind.ItemScreen:
                    SetUpItemScreen(_activeScreen);
                    break;
            }
        }

        private static bool SelectableInputAvailable()
        {
            return SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) &&
                   SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.KeyboardMouse;
        }

        private static bool IsUsableSelectable(Selectable selectable)
        {
            // A Selectable is usable only if it is non-null, active in the hierarchy, enabled and
            // interactable. Hidden and disabled controls therefore never become navigation
            // targets.
            return selectable != null &&
                   selectable.gameObject.activeInHierarchy &&
                   selectable.enabled &&
                   selectable.IsInteractable();
        }

        private static void AddSelectable(ICollection<Selectable> target, Selectable selectable)
        {
            // Duplicates are rejected, so a Selectable found twice appears only once in a row or
            // list.
            if (IsUsableSelectable(selectable) && !target.Contains(selectable))
                target.Add(selectable);
        }

        private static int CompareClassHeroes(AltarClassHeroBhv left, AltarClassHeroBhv right)
        {
            // Null heroes sort after all non-null ones, and non-null heroes follow their transform
            // sibling index.
            if (left == null)
                return right == null ? 0 : 1;
            if (right == null)
                return -1;

            return left.transform.GetSiblingIndex().CompareTo(right.transform.GetSiblingIndex());
        }

        private static int CompareGeneralObjectives(AltarGeneralObjectBhv left, AltarGeneralObjectBhv right)
        {
            // This uses the same ordering as CompareClassHeroes: nulls last, then sibling index.
            if (left == null)
                return right == null ? 0 : 1;
            if (right == null)
                return -1;

            return left.transform.GetSiblingIndex().CompareTo(right.transform.GetSiblingIndex());
        }

        private static void Log(string message)
        {
            // Every message is logged as an error. Only the first message since the last
            // ResetState also speaks a localized announcement.
            ModLog.LogError2(StringTable.CachedText175() + message);

            if (_instructionsAnnounced)
                return;

            _instructionsAnnounced = true;
            ScreenReaderService.Say(Loc.Get(StringTable.CachedText176()));
        }

        /// <summary>
        /// Holds the four filtered neighbours found for one reward before any navigation is
        /// changed.
        /// </summary>
        private struct SelectableNeighbors
        {
            internal Selectable Left;
            internal Selectable Up;
            internal Selectable Right;
            internal Selectable Down;
        }
    }
}
