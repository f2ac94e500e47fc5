/*
 * Drives keyboard focus on the hero select screen while the mouse is the active input device.
 * InvokeHeroSelectInput fires a private HeroSelectBhv input handler through reflection, then
 * selects the actor path entry for the spawned actor and rewires navigation. ApplyNavigation and
 * ApplyNavigationAndFocus repeat that rewiring for a given instance. RestoreSelectableNavigation
 * gives actor path entries, a named close button and roster slots explicit links, first recording
 * each control's earlier Navigation in originalNavigation under navigationOwner. HandleFocusChange
 * puts the recorded values back when the screen regains focus unobscured, then schedules selection
 * of the spawned hero's UI object.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using App.Text;
using Assets.Code.Campaign;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Library;
using Assets.Code.UI;
using Assets.Code.UI.HeroSelect;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using Diagnostics;
using Dd2Accessibility.Localization;
using HarmonyLib;
using KingdomAccessibility;
using UnityEngine;
using UnityEngine.UI;

namespace Accessibility
{
    internal static class HeroSelectFocusController
    {
        /// <summary>
        /// Resolved once by name through Harmony's AccessTools with a (string,
        /// InputActionDelegateValues) signature. It stays null when no such method exists, and
        /// InvokeHeroSelectInput checks for that before use.
        /// </summary>
        private static readonly MethodInfo heroSelectInputMethod = AccessTools.Method(
            typeof(HeroSelectBhv),
            StringTable.SS(),
            new System.Type[]
            {
                typeof(string),
                typeof(InputActionDelegateValues)
            },
            null);

        /// <summary>
        /// Private field of HeroSelectBhv read by TryGetEquippedActorPath; when the lookup fails it
        /// is null, and that method then reports failure.
        /// </summary>
        private static readonly FieldInfo equippedPathField = AccessTools.Field(typeof(HeroSelectBhv), StringTable.Ss());

        /// <summary>
        /// Navigation each control had before it was first overridden, keyed by the control.
        /// MemoryOriginalNavigation adds a key only once, so the earliest recorded value survives
        /// repeated rewiring.
        /// </summary>
        private static readonly Dictionary<Selectable, Navigation> originalNavigation = new Dictionary<Selectable, Navigation>();

        /// <summary>
        /// Hero select instance whose overrides the dictionary currently holds. Under Unity's
        /// equality a destroyed instance compares equal to null, and MemorizeNavigation treats that
        /// case as leftover entries to put back.
        /// </summary>
        private static HeroSelectBhv navigationOwner;

        /// <summary>
        /// Returns true only when the reflected handler ran without throwing. Exceptions from the
        /// invocation, from selection or from rewiring all land in the catch and yield false.
        /// </summary>
        public static bool InvokeHeroSelectInput()
        {
            HeroSelectBhv heroSelect;
            // Requires hero select mode, the mouse as active device and an active HeroSelectBhv in
            // the scene.
            if (!TryGetHeroSelect(out heroSelect))
            {
                return false;
            }

            if (heroSelectInputMethod == null)
            {
                ModLog.LogError2(StringTable.SH());
                return false;
            }

            InputActionDelegateValues values = new InputActionDelegateValues(true, false, false, 0f, StringTable.CachedText350());

            ModLog.LogLabeled(StringTable.CachedText352(), StringTable.Sh());

            try
            {
                // The handler runs first, so selection and navigation are worked out against the
                // state it leaves behind. Invoke wraps an exception thrown inside the handler in a
                // TargetInvocationException, which the catch below logs.
                heroSelectInputMethod.Invoke(heroSelect, new object[]
                {
                    StringTable.SI(),
                    values
                });

                SelectSpawnedActor(heroSelect);
                RestoreSelectableNavigation(heroSelect);
                return true;
            }
            catch (Exception exception)
            {
                ModLog.LogError2(string.Format(StringTable.Si(), exception));
                return false;
            }
        }

        /// <summary>
        /// Rewires navigation without moving focus, and does nothing unless IsMouseHeroSelect holds
        /// for the given instance.
        /// </summary>
        public static void ApplyNavigation(HeroSelectBhv heroSelect)
        {
            if (!IsMouseHeroSelect(heroSelect))
            {
                return;
            }

            RestoreSelectableNavigation(heroSelect);
        }

        /// <summary>
        /// Same guard as ApplyNavigation, but also schedules selection of the spawned actor's entry
        /// once the links are in place.
        /// </summary>
        public static void ApplyNavigationAndFocus(HeroSelectBhv heroSelect)
        {
            if (!IsMouseHeroSelect(heroSelect))
            {
                return;
            }

            RestoreSelectableNavigation(heroSelect);
            SelectSpawnedActor(heroSelect);
        }

        /// <summary>
        /// Restoring runs before the mouse check, so the original navigation comes back even after
        /// input has left the mouse. Focus moves to the spawned hero only in mouse mode, and
        /// explicit links are not reapplied here.
        /// </summary>
        public static void HandleFocusChange(HeroSelectBhv heroSelect, bool isFocused, bool isObscured)
        {
            if (heroSelect == null || !isFocused || isObscured)
            {
                return;
            }

            RestoreOriginalNavigation(heroSelect);
            if (!IsMouseHeroSelect(heroSelect))
            {
                return;
            }

            SelectSpawnedHero(heroSelect);
        }

        /// <summary>
        /// Finds the instance from global state, while IsMouseHeroSelect checks one the caller
        /// already holds. FindObjectOfType skips inactive objects by default, so the result is null
        /// when none is active.
        /// </summary>
        private static bool TryGetHeroSelect(out HeroSelectBhv heroSelect)
        {
            heroSelect = null;
            if (GameModeMgr.CurrentMode != GameModeType.HERO_SELECT)
            {
                return false;
            }

            if (!SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false)
                || SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.MOUSE)
            {
                return false;
            }

            heroSelect = UnityEngine.Object.FindObjectOfType<HeroSelectBhv>();
            return heroSelect != null && heroSelect.gameObject.activeInHierarchy;
        }

        private static bool IsMouseHeroSelect(HeroSelectBhv heroSelect)
        {
            return heroSelect != null
                && heroSelect.gameObject.activeInHierarchy
                && GameModeMgr.CurrentMode == GameModeType.HERO_SELECT
                && SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false)
                && SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.MOUSE;
        }

        /// <summary>
        /// Looks the spawned actor up by GUID in the actor library singleton. It then picks the
        /// first active, enabled, interactable ActorPathSelectBhv whose PathId equals the actor's
        /// data path Id under ordinal comparison. Selection goes through CommonUiBhv.WaitThenSelect
        /// as a coroutine started on heroSelect, so it stops if that object is deactivated. With no
        /// match, only a notice with the path Id is logged.
        /// </summary>
        private static void SelectSpawnedActor(HeroSelectBhv heroSelect)
        {
            if (heroSelect == null || !SingletonMonoBehaviour<Library<uint, Assets.Code.Actor.ActorInstance>>.HasInstance(false))
            {
                return;
            }

            uint spawnedActorGuid = heroSelect.GetSpawnedActorGuid();
            Assets.Code.Actor.ActorInstance spawned = SingletonMonoBehaviour<Library<uint, Assets.Code.Actor.ActorInstance>>.Instance.GetLibraryElement(spawnedActorGuid);
            if (spawned == null || spawned.ActorDataPath == null)
            {
                ModLog.LogNotice(StringTable.SJ());
                return;
            }

            string pathId = spawned.ActorDataPath.Id;
            // Passing true includes inactive children; the activeInHierarchy check below then
            // drops them.
            ActorPathSelectBhv[] entries = heroSelect.GetComponentsInChildren<ActorPathSelectBhv>(true);
            for (int i = 0; i < entries.Length; i++)
            {
                ActorPathSelectBhv candidate = entries[i];
                if (candidate == null || !candidate.gameObject.activeInHierarchy || !string.Equals(candidate.PathId, pathId, StringComparison.Ordinal))
                {
                    continue;
                }

                Selectable selectable = candidate.GetComponent<Selectable>();
                if (selectable != null && selectable.enabled && selectable.IsInteractable())
                {
                    heroSelect.StartCoroutine(CommonUiBhv.WaitThenSelect(candidate.gameObject));
                    ModLog.LogNotice(StringTable.Sj() + Describe(candidate.transform));
                    return;
                }
            }

            ModLog.LogNotice(StringTable.SK() + pathId);
        }

        /// <summary>
        /// Builds explicit navigation in three groups. Actor paths form a vertical chain: up goes
        /// to the previous entry, down to the next, and the last entry goes down to the close
        /// button; left leads to the first roster slot. The close button goes up to the last actor
        /// path. Roster slots form a grid: left and right step through the list, the last slot goes
        /// right to the equipped actor path, and up and down jump by the column count.
        /// </summary>
        private static void RestoreSelectableNavigation(HeroSelectBhv heroSelect)
        {
            if (heroSelect == null)
            {
                return;
            }

            List<Selectable> candidates = GetInteractableActorPaths(heroSelect);
            // With no actor paths nothing is recorded or changed, since every other link hangs off
            // this list.
            if (candidates.Count == 0)
            {
                ModLog.LogNotice(StringTable.Sk());
                return;
            }

            Selectable closeButton = FindNamedSelectable(heroSelect.transform, StringTable.SL());
            List<Selectable> rosterSlots = FindRosterSlots(heroSelect.transform);

            // The first roster slot is where left leads from any actor path. With no roster slots
            // it is null, and left leads nowhere.
            Selectable missingActor = rosterSlots.Count == 0 ? null : rosterSlots[0];
            Selectable equippedActor = null;
            int rosterColumns = 0;
            // The equipped path and the column count are needed only when roster slots exist. If
            // either lookup fails, the method stops before anything is recorded or changed, and
            // the user hears the skip message.
            if (rosterSlots.Count > 0)
            {
                if (!TryGetEquippedActorPath(heroSelect, candidates, out equippedActor)
                    || !TryGetRosterColumnCount(missingActor, out rosterColumns))
                {
                    SayRestoreSkipped(StringTable.Sl());
                    return;
                }
            }

            Selectable lastActorPath = candidates[candidates.Count - 1];
            // Called only after every lookup has succeeded, so an early return above leaves both
            // the dictionary and the owner untouched.
            MemorizeNavigation(heroSelect);

            int restored = 0;
            for (int i = 0; i < candidates.Count; i++)
            {
                Selectable current = candidates[i];
                Selectable previous = (i == 0) ? null : candidates[i - 1];
                Selectable next = (i + 1 >= candidates.Count) ? null : candidates[i + 1];

                // Recorded before any edit, so the stored value is the navigation from before the
                // override. Navigation is a struct, so the copy is changed and then written back
                // through the property.
                MemoryOriginalNavigation(current);
                Navigation navigation = current.navigation;
                navigation.mode = Navigation.Mode.Explicit;
                navigation.selectOnUp = previous;
                navigation.selectOnDown = (next == null) ? closeButton : next;
                navigation.selectOnLeft = missingActor;
                navigation.selectOnRight = null;
                current.navigation = navigation;
                restored++;
            }

            if (closeButton != null)
            {
                MemoryOriginalNavigation(closeButton);
                Navigation footer = closeButton.navigation;
                footer.mode = Navigation.Mode.Explicit;
                footer.selectOnUp = lastActorPath;
                footer.selectOnDown = null;
                footer.selectOnLeft = null;
                footer.selectOnRight = null;
                closeButton.navigation = footer;
                restored++;
            }

            for (int i = 0; i < rosterSlots.Count; i++)
            {
                Selectable current = rosterSlots[i];

                Selectable previous = (i == 0) ? null : rosterSlots[i - 1];
                Selectable next = (i + 1 >= rosterSlots.Count) ? null : rosterSlots[i + 1];
                // Example with 3 columns and 7 slots: index 4 goes up to 1 and left to 3. Its down
                // index is 7, which is out of range, so down is null, and right goes to 5. Index 6
                // has no next slot and goes right to the equipped actor path. Indexes 0 to 2 have
                // no up link.
                Selectable up = (i < rosterColumns) ? null : rosterSlots[i - rosterColumns];
                int lowerIndex = i + rosterColumns;
                Selectable down = (lowerIndex >= rosterSlots.Count) ? null : rosterSlots[lowerIndex];

                MemoryOriginalNavigation(current);
                Navigation navigation = current.navigation;
                navigation.mode = Navigation.Mode.Explicit;
                navigation.selectOnUp = up;
                navigation.selectOnDown = down;
                navigation.selectOnLeft = previous;
                navigation.selectOnRight = (next == null) ? equippedActor : next;
                current.navigation = navigation;
                restored++;
            }

            // The restored count is the number of actor paths plus the number of roster slots,
            // plus one when a close button was found.
            ModLog.LogNotice(string.Format(StringTable.SM(), restored, candidates.Count, rosterSlots.Count, rosterColumns, Describe(closeButton == null ? null : closeButton.transform), Describe(equippedActor == null ? null : equippedActor.transform), Describe(missingActor == null ? null : missingActor.transform)));
        }

        /// <summary>
        /// Before a new owner records overrides, entries left by a destroyed or different instance
        /// go to SelectableNavigation.RestoreNavigation. &amp;&amp; binds tighter than ||, so the
        /// test reads: leftover entries with no live owner, or a live owner other than this one.
        /// Re-entry from the same instance keeps what was recorded.
        /// </summary>
        private static void MemorizeNavigation(HeroSelectBhv heroSelect)
        {
            if (navigationOwner == null && originalNavigation.Count > 0 || navigationOwner != null && navigationOwner != heroSelect)
            {
                SelectableNavigation.RestoreNavigation(originalNavigation, StringTable.Sm());
            }

            navigationOwner = heroSelect;
        }

        private static void MemoryOriginalNavigation(Selectable selectable)
        {
            if (selectable != null && !originalNavigation.ContainsKey(selectable))
            {
                originalNavigation.Add(selectable, selectable.navigation);
            }
        }

        /// <summary>
        /// Ignores calls from an instance that does not own the recorded overrides. With no owner,
        /// or when called by the owner, it restores everything recorded and clears ownership.
        /// </summary>
        private static void RestoreOriginalNavigation(HeroSelectBhv heroSelect)
        {
            if (navigationOwner != null && navigationOwner != heroSelect)
            {
                return;
            }

            SelectableNavigation.RestoreNavigation(originalNavigation, StringTable.SN());
            navigationOwner = null;
        }

        /// <summary>
        /// Selects the spawned actor's UI object, found through the screen's own GUID lookup;
        /// SelectSpawnedActor selects its actor path entry instead. A missing, inactive, disabled
        /// or non-interactable target logs a warning and speaks the skip message.
        /// </summary>
        private static void SelectSpawnedHero(HeroSelectBhv heroSelect)
        {
            HeroSelectActorUIBhv spawnedHeroUi = heroSelect.GetHeroSelectObject(heroSelect.GetSpawnedActorGuid());
            Selectable spawnedHeroSelectable = spawnedHeroUi == null
                ? null
                : spawnedHeroUi.GetComponent<Selectable>();

            if (spawnedHeroUi == null || !spawnedHeroUi.gameObject.activeInHierarchy || spawnedHeroSelectable == null || !spawnedHeroSelectable.enabled || !spawnedHeroSelectable.IsInteractable())
            {
                SayRestoreSkipped(StringTable.Sn());
                return;
            }

            heroSelect.StartCoroutine(CommonUiBhv.WaitThenSelect(spawnedHeroUi.gameObject));
            ModLog.LogNotice(StringTable.SO() + Describe(spawnedHeroUi.transform));
        }

        /// <summary>
        /// Collects the active, enabled, interactable actor path selectables in sibling order.
        /// Sibling index is counted per parent, so this matches layout order when the entries share
        /// one parent. List.Sort is unstable, so equal indexes keep no fixed order.
        /// </summary>
        private static List<Selectable> GetInteractableActorPaths(HeroSelectBhv heroSelect)
        {
            List<Selectable> candidates = new List<Selectable>();
            ActorPathSelectBhv[] entries = heroSelect.GetComponentsInChildren<ActorPathSelectBhv>(true);
            for (int i = 0; i < entries.Length; i++)
            {
                ActorPathSelectBhv candidate = entries[i];
                if (candidate == null || !candidate.gameObject.activeInHierarchy)
                {
                    continue;
                }

                Selectable selectable = candidate.GetComponent<Selectable>();
                if (selectable != null && selectable.enabled && selectable.IsInteractable())
                {
                    candidates.Add(selectable);
                }
            }

            candidates.Sort((left, right) => left.transform.GetSiblingIndex().CompareTo(right.transform.GetSiblingIndex()));
            return candidates;
        }

        /// <summary>
        /// Returns the first active, enabled selectable whose GameObject name matches exactly, in
        /// GetComponentsInChildren order. Interactability is not checked here.
        /// </summary>
        private static Selectable FindNamedSelectable(Transform root, string name)
        {
            if (root == null || string.IsNullOrWhiteSpace(name))
            {
                return null;
            }

            Selectable[] selectables = root.GetComponentsInChildren<Selectable>(true);
            for (int i = 0; i < selectables.Length; i++)
            {
                Selectable candidate = selectables[i];
                if (candidate == null
                    || !candidate.gameObject.activeInHierarchy
                    || !candidate.enabled
                    || !string.Equals(candidate.gameObject.name, name, StringComparison.Ordinal))
                {
                    continue;
                }

                return candidate;
            }

            return null;
        }

        /// <summary>
        /// A selectable counts as a roster slot when its full path from Describe contains a marker
        /// text. A match on an ancestor's name therefore also takes in every active, interactable
        /// selectable nested under it.
        /// </summary>
        private static List<Selectable> FindRosterSlots(Transform root)
        {
            List<Selectable> candidates = new List<Selectable>();
            if (root == null)
            {
                return candidates;
            }

            Selectable[] selectables = root.GetComponentsInChildren<Selectable>(true);
            for (int i = 0; i < selectables.Length; i++)
            {
                Selectable candidate = selectables[i];
                if (candidate == null
                    || !candidate.gameObject.activeInHierarchy
                    || !candidate.enabled
                    || !candidate.IsInteractable()
                    || !Describe(candidate.transform).Contains(StringTable.So()))
                {
                    continue;
                }

                candidates.Add(candidate);
            }

            candidates.Sort((left, right) => left.transform.GetSiblingIndex().CompareTo(right.transform.GetSiblingIndex()));
            return candidates;
        }

        /// <summary>
        /// Reads the equipped path Id from HeroSelectBhv's private field and returns the actor path
        /// selectable whose PathId matches it exactly. A missing field, a read that throws, a blank
        /// value or no matching entry each log a warning and return false.
        /// </summary>
        private static bool TryGetEquippedActorPath(HeroSelectBhv heroSelect, List<Selectable> actorPaths, out Selectable equippedActor)
        {
            equippedActor = null;
            if (equippedPathField == null)
            {
                ModLog.LogWarning2(StringTable.SP());
                return false;
            }

            string equippedPath;
            try
            {
                equippedPath = equippedPathField.GetValue(heroSelect) as string;
            }
            catch (Exception exception)
            {
                ModLog.LogWarning2(string.Format(StringTable.Sp(), exception));
                return false;
            }

            if (string.IsNullOrWhiteSpace(equippedPath))
            {
                ModLog.LogWarning2(StringTable.SQ());
                return false;
            }

            for (int i = 0; i < actorPaths.Count; i++)
            {
                ActorPathSelectBhv candidate = actorPaths[i].GetComponent<ActorPathSelectBhv>();
                if (candidate != null && string.Equals(candidate.PathId, equippedPath, StringComparison.Ordinal))
                {
                    equippedActor = actorPaths[i];
                    return true;
                }
            }

            ModLog.LogWarning2(StringTable.Sq() + equippedPath);
            return false;
        }

        /// <summary>
        /// Takes the column count from the nearest GridLayoutGroup on the slot or its parents. It
        /// is accepted only when the grid is constrained to a fixed, positive column count; any
        /// other layout returns false with columnCount 0.
        /// </summary>
        private static bool TryGetRosterColumnCount(Selectable rosterSlot, out int columnCount)
        {
            columnCount = 0;

            GridLayoutGroup rosterLayout = rosterSlot == null ? null : rosterSlot.GetComponentInParent<GridLayoutGroup>();
            if (rosterLayout == null || rosterLayout.constraint != GridLayoutGroup.Constraint.FixedColumnCount || rosterLayout.constraintCount <= 0)
            {
                ModLog.LogWarning2(StringTable.SR());
                return false;
            }

            columnCount = rosterLayout.constraintCount;
            return true;
        }

        /// <summary>
        /// Logs the reason and also speaks a localized notice through the screen reader, so a
        /// skipped rewire is audible to the user.
        /// </summary>
        private static void SayRestoreSkipped(string reason)
        {
            ModLog.LogWarning2(StringTable.Sr() + reason);
            Dd2Accessibility.Services.ScreenReaderService.Say(Dd2Accessibility.Localization.Loc.Get(StringTable.Text476()));
        }

        /// <summary>
        /// Builds the hierarchy path root first, joining names with a separator from the string
        /// table. For Root, Panel and Button it gives Root, separator, Panel, separator, Button. A
        /// null target returns a fixed placeholder. FindRosterSlots also matches against this text.
        /// </summary>
        private static string Describe(Transform target)
        {
            if (target == null)
            {
                return StringTable.CachedText289();
            }

            string text = target.name;
            Transform parent = target.parent;
            while (parent != null)
            {
                text = parent.name + StringTable.CachedText75() + text;
                parent = parent.parent;
            }

            return text;
        }
    }
}
