/*
 * Drives keyboard and controller focus on the screen bound through Bind. It reads that screen's
 * fields by name through HarmonyLib reflection to find relationship buttons, their skill buttons
 * and two panels. CollectFocusTargets gathers the usable ones in that order and rewires their
 * Navigation into one linear chain, saving each original Navigation in a shared backup map.
 * RestoreNavigation, called by Unbind and therefore by every Bind, puts those originals back.
 * Lookup failures go to the bound info sink, or to the mod log when none is bound.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Code.Affinity;
using Assets.Code.UI;
using Diagnostics;
using Dd2Accessibility.Localization;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Accessibility
{
    internal static class EmbarkNavigator
    {
        /// <summary>
        /// The bound screen, or null between Unbind and the next Bind; every lookup that reads it
        /// then fails softly through Fail.
        /// </summary>
        private static EmbarkUiBhv Embark;
        /// <summary>
        /// Receives failure messages from Fail; when null they go to the mod log as warnings
        /// instead.
        /// </summary>
        private static Action<string> InfoSink;

        /// <summary>
        /// Each handle is resolved once at type load by field name and is null if the field is
        /// absent; every reader checks for null before calling GetValue.
        /// </summary>
        private static readonly FieldInfo ConnectionsField = AccessTools.Field(typeof(EmbarkUiBhv), "_connections");
        private static readonly FieldInfo ContextField = AccessTools.Field(typeof(EmbarkUiBhv), "_context");
        private static readonly FieldInfo SelectedDetailsField = AccessTools.Field(typeof(EmbarkUiBhv), "selectedDetails");
        private static readonly FieldInfo ConnectionField = AccessTools.Field(typeof(EmbarkRelationshipBtnBhv), "_connection");
        /// <summary>
        /// Holds the original Navigation of each Selectable this class has rewired, recorded on the
        /// first rewire so later rewires never overwrite the true original.
        /// </summary>
        private static readonly Dictionary<Selectable, Navigation> NavigationBackups = new Dictionary<Selectable, Navigation>();

        /// <summary>
        /// Unbind runs first so that navigation rewired for a previously bound screen is restored
        /// before the new screen replaces it.
        /// </summary>
        internal static void Bind(EmbarkUiBhv embarkUi, Action<string> infoSink)
        {
            Unbind();
            Embark = embarkUi;
            InfoSink = infoSink;
        }

        internal static void Unbind()
        {
            RestoreNavigation();
            Embark = null;
            InfoSink = null;
        }

        /// <summary>
        /// The reason string is used only in the log line; the returned list is the exact order of
        /// the navigation chain, so index 0 is the first focus stop.
        /// </summary>
        internal static List<Selectable> CollectFocusTargets(string reason)
        {
            List<Selectable> targets = CollectNavigationTargets();

            ApplyNavigation(targets);
            ModLog.LogNotice(string.Format(Loc.Str("aff.nav.apply_auto"), reason, targets.Count));
            return targets;
        }

        /// <summary>
        /// Returns true only when the object lies under the bound, active screen and its nearest
        /// enclosing Selectable is usable and is a relationship button, a skill button nested under
        /// one, or part of either panel.
        /// </summary>
        internal static bool IsInsideEmbarkUi(GameObject object_)
        {
            if (Embark == null || object_ == null || !Embark.gameObject.activeInHierarchy ||
                (object_.transform != Embark.transform && !object_.transform.IsChildOf(Embark.transform)))
            {
                return false;
            }

            // Inactive parents are included so a child graphic resolves to its owning control; the
            // usability checks that follow reject inactive ones anyway.
            Selectable selectable = object_.GetComponentInParent<Selectable>(true);
            if (selectable == null || !selectable.enabled || !selectable.gameObject.activeInHierarchy ||
                !selectable.IsInteractable())
            {
                return false;
            }

            if (selectable.GetComponent<EmbarkRelationshipBtnBhv>() != null)
            {
                return true;
            }

            CharacterSheetSkillButtonBhv nativeSkillButton = selectable.GetComponent<CharacterSheetSkillButtonBhv>();
            if (nativeSkillButton != null && nativeSkillButton.GetComponentInParent<EmbarkRelationshipBtnBhv>(true) != null)
            {
                return true;
            }

            // The panel lookups report through Fail when a field is missing or null, so this test
            // can emit failure messages even for objects it rejects.
            GameObject acceptButtonObject = GetPrimaryPanel();
            if (IsSameOrChild(selectable.transform, acceptButtonObject == null ? null : acceptButtonObject.transform))
            {
                return true;
            }

            GameObject cancelButtonObject = GetSecondaryPanel();
            return IsSameOrChild(selectable.transform, cancelButtonObject == null ? null : cancelButtonObject.transform);
        }

        /// <summary>
        /// Destroyed Selectables compare equal to null under Unity's overloaded operator and are
        /// skipped; the map is cleared either way.
        /// </summary>
        internal static void RestoreNavigation()
        {
            foreach (KeyValuePair<Selectable, Navigation> entry in NavigationBackups)
            {
                if (entry.Key != null)
                {
                    entry.Key.navigation = entry.Value;
                }
            }
            NavigationBackups.Clear();
        }

        /// <summary>
        /// Never returns null: every failure path reports through Fail and yields a fresh empty
        /// list, while success returns the list instance held by the screen itself.
        /// </summary>
        internal static List<EmbarkRelationshipBtnBhv> GetRelationshipButtons()
        {
            if (Embark == null || ConnectionsField == null)
            {
                Fail(Loc.Str("aff.nav.fail_connections_ref"));
                return new List<EmbarkRelationshipBtnBhv>();
            }

            try
            {
                List<EmbarkRelationshipBtnBhv> buttons = ConnectionsField.GetValue(Embark) as List<EmbarkRelationshipBtnBhv>;
                if (buttons == null)
                {
                    Fail(Loc.Str("aff.nav.fail_connections_null"));
                    return new List<EmbarkRelationshipBtnBhv>();
                }
                return buttons;
            }
            catch (Exception exception)
            {
                Fail(Loc.Str("aff.nav.fail_connections") + exception.Message);
                return new List<EmbarkRelationshipBtnBhv>();
            }
        }

        /// <summary>
        /// Unlike the list lookup, a null connection is reported and also returned, so callers must
        /// check for null.
        /// </summary>
        internal static AffinityConnection GetAffinityConnection(EmbarkRelationshipBtnBhv button)
        {
            if (button == null || ConnectionField == null)
            {
                Fail(Loc.Str("aff.nav.fail_connection_ref"));
                return null;
            }

            try
            {
                AffinityConnection connection = ConnectionField.GetValue(button) as AffinityConnection;
                if (connection == null)
                {
                    Fail(Loc.Str("aff.nav.fail_connection_null"));
                }
                return connection;
            }
            catch (Exception exception)
            {
                Fail(Loc.Str("aff.nav.fail_connection") + exception.Message);
                return null;
            }
        }

        internal static GameObject GetPrimaryPanel()
        {
            return GameObjectField(SelectedDetailsField, Loc.Str("aff.nav.element_accept"));
        }

        internal static GameObject GetSecondaryPanel()
        {
            return GameObjectField(ContextField, Loc.Str("aff.nav.element_cancel"));
        }

        /// <summary>
        /// Matches by the order-independent pair key from FormatRange, so the guid argument must
        /// use that same joined form; buttons with fewer than two actor ids produce an empty key.
        /// </summary>
        internal static EmbarkRelationshipBtnBhv FindRelationshipButton(string guid)
        {
            List<EmbarkRelationshipBtnBhv> buttons = GetRelationshipButtons();
            for (int i = 0; i < buttons.Count; i++)
            {
                EmbarkRelationshipBtnBhv button = buttons[i];
                AffinityConnection connection = GetAffinityConnection(button);
                if (connection != null && string.Equals(guid, FormatRange(connection.ActorGuids), StringComparison.Ordinal))
                {
                    return button;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the Button of the first relationship button, in list order, that is not yet
        /// applied and is currently usable, or null when none qualifies.
        /// </summary>
        internal static Selectable Diagnostics()
        {
            List<EmbarkRelationshipBtnBhv> buttons = GetRelationshipButtons();
            for (int i = 0; i < buttons.Count; i++)
            {
                EmbarkRelationshipBtnBhv button = buttons[i];
                Button targetButton = button == null ? null : button.GetComponent<Button>();
                if (button != null && !button.IsApplied() && RelationshipGroupUsable(targetButton))
                {
                    return targetButton;
                }
            }

            return null;
        }

        /// <summary>
        /// Searches descendants including inactive ones and returns the first skill button whose
        /// Selectable passes the usability test.
        /// </summary>
        internal static Selectable FindSkillSelectable(EmbarkRelationshipBtnBhv button)
        {
            if (button == null)
            {
                return null;
            }

            CharacterSheetSkillButtonBhv[] buttons =
                button.GetComponentsInChildren<CharacterSheetSkillButtonBhv>(true);
            for (int i = 0; i < buttons.Length; i++)
            {
                Selectable selectable = buttons[i] == null ? null : buttons[i].GetComponent<Selectable>();
                if (RelationshipGroupUsable(selectable))
                {
                    return selectable;
                }
            }

            return null;
        }

        /// <summary>
        /// Takes the Button on the panel read from the _context field, or the first one below it,
        /// and returns it only while it is usable.
        /// </summary>
        internal static Selectable FindSecondaryFocus()
        {
            Selectable cancel = ButtonFor(GetSecondaryPanel());
            return RelationshipGroupUsable(cancel) ? cancel : null;
        }

        internal static Selectable GetCurrentSelectable()
        {
            GameObject current = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
            return current == null ? null : current.GetComponent<Selectable>();
        }

        /// <summary>
        /// Returns true only when focus actually moved: an unusable target or a missing EventSystem
        /// is reported as a failure, while a target that is already selected returns false with no
        /// log.
        /// </summary>
        internal static bool TrySelect(Selectable selectable, string logName)
        {
            if (!RelationshipGroupUsable(selectable))
            {
                Fail(Loc.Str("aff.nav.fail_focus") + logName);
                return false;
            }

            if (EventSystem.current == null)
            {
                Fail(Loc.Str("aff.nav.fail_focus") + logName);
                return false;
            }

            if (EventSystem.current.currentSelectedGameObject == selectable.gameObject)
            {
                return false;
            }

            EventSystem.current.SetSelectedGameObject(selectable.gameObject);
            ModLog.LogNotice(Loc.Str("aff.nav.log_focus") + logName + Loc.Str("aff.nav.log_focus_b") + Path(selectable.transform));
            return true;
        }

        /// <summary>
        /// Builds a key that ignores order by putting the smaller id first: ids [7, 3] and [3, 7]
        /// both yield 3, the joiner, then 7. Ids beyond the first two are ignored.
        /// </summary>
        internal static string FormatRange(IReadOnlyList<uint> guids)
        {
            // Fewer than two ids gives an empty key rather than a partial one.
            if (guids == null || guids.Count < 2)
            {
                return string.Empty;
            }

            uint first = guids[0];
            uint second = guids[1];
            return first <= second
                ? first + Loc.Str("aff.nav.guids_joiner") + second
                : second + Loc.Str("aff.nav.guids_joiner") + first;
        }

        /// <summary>
        /// The order here defines the chain: for each active relationship button, its Button and
        /// then its active skill buttons, with the two panel buttons last.
        /// </summary>
        private static List<Selectable> CollectNavigationTargets()
        {
            List<Selectable> targets = new List<Selectable>();
            List<EmbarkRelationshipBtnBhv> buttons = GetRelationshipButtons();
            for (int i = 0; i < buttons.Count; i++)
            {
                EmbarkRelationshipBtnBhv button = buttons[i];
                if (button == null || !button.gameObject.activeInHierarchy)
                {
                    continue;
                }

                // AddIfUsable drops null, unusable and duplicate entries, so a missing Button
                // component leaves no stop.
                AddIfUsable(targets, button.GetComponent<Button>());

                CharacterSheetSkillButtonBhv[] skillButtons =
                    button.GetComponentsInChildren<CharacterSheetSkillButtonBhv>(true);
                for (int skillIndex = 0; skillIndex < skillButtons.Length; skillIndex++)
                {
                    CharacterSheetSkillButtonBhv skillButton = skillButtons[skillIndex];
                    if (skillButton != null && skillButton.gameObject.activeInHierarchy)
                    {
                        AddIfUsable(targets, skillButton.GetComponent<Selectable>());
                    }
                }
            }

            AddIfUsable(targets, ButtonFor(GetPrimaryPanel()));
            AddIfUsable(targets, ButtonFor(GetSecondaryPanel()));
            return targets;
        }

        /// <summary>
        /// Rewires items into a line where up and left move to the previous item and down and right
        /// move to the next, and the ends have no neighbour in that direction. For [A, B, C], B
        /// goes up to A and down to C, while A has nothing above it.
        /// </summary>
        private static void ApplyNavigation(List<Selectable> items)
        {
            HashSet<Selectable> wanted = new HashSet<Selectable>(items);
            List<Selectable> staleRestores = new List<Selectable>();

            // Selectables that dropped out of the new chain get their originals back, so stale
            // explicit links never point into the old layout.
            foreach (KeyValuePair<Selectable, Navigation> entry in NavigationBackups)
            {
                if (!wanted.Contains(entry.Key))
                {
                    if (entry.Key != null)
                    {
                        entry.Key.navigation = entry.Value;
                    }

                    staleRestores.Add(entry.Key);
                }
            }

            // Removal is deferred because a Dictionary cannot be changed while it is being
            // enumerated.
            for (int i = 0; i < staleRestores.Count; i++)
            {
                NavigationBackups.Remove(staleRestores[i]);
            }

            for (int i = 0; i < items.Count; i++)
            {
                Selectable item = items[i];
                // Only the first sighting is saved, so a Selectable that was already rewired keeps
                // its original backup rather than recording its rewired state.
                if (!NavigationBackups.ContainsKey(item))
                {
                    NavigationBackups.Add(item, item.navigation);
                }

                Selectable previous = i > 0 ? items[i - 1] : null;
                Selectable next = i + 1 < items.Count ? items[i + 1] : null;

                Navigation navigation = item.navigation;
                // Copying the existing struct keeps its other settings, and the struct must be
                // assigned back for the change to take effect.
                navigation.mode = Navigation.Mode.Explicit;
                navigation.selectOnUp = previous;
                navigation.selectOnLeft = previous;
                navigation.selectOnDown = next;
                navigation.selectOnRight = next;
                item.navigation = navigation;
            }
        }

        /// <summary>
        /// Shared reader for the two panel fields: returns null and reports the element name when
        /// the screen is unbound, the field is missing, the value is not a GameObject, or reading
        /// throws.
        /// </summary>
        private static GameObject GameObjectField(FieldInfo field, string name)
        {
            if (Embark == null || field == null)
            {
                Fail(Loc.Str("aff.nav.fail_field_ref") + name);
                return null;
            }

            try
            {
                GameObject gameObject = field.GetValue(Embark) as GameObject;
                if (gameObject == null)
                {
                    Fail(Loc.Str("aff.nav.fail_field_null") + name);
                }
                return gameObject;
            }
            catch (Exception exception)
            {
                Fail(Loc.Str("aff.nav.fail_field") + name + Loc.Str("aff.nav.fail_ellipsis") + exception.Message);
                return null;
            }
        }

        private static Button ButtonFor(GameObject object_)
        {
            if (object_ == null)
            {
                return null;
            }

            // A Button on the object itself wins; otherwise the first one among its children is
            // used, inactive ones included.
            return object_.GetComponent<Button>() ?? object_.GetComponentInChildren<Button>(true);
        }

        private static void AddIfUsable(List<Selectable> items, Selectable selectable)
        {
            if (RelationshipGroupUsable(selectable) && !items.Contains(selectable))
            {
                items.Add(selectable);
            }
        }

        /// <summary>
        /// Usable means present, enabled, active in the hierarchy and interactable; focus targets
        /// and selections all pass through this test.
        /// </summary>
        private static bool RelationshipGroupUsable(Selectable selectable)
        {
            return selectable != null && selectable.enabled && selectable.gameObject.activeInHierarchy &&
                   selectable.IsInteractable();
        }

        /// <summary>
        /// Routes to the bound sink when there is one and otherwise logs a prefixed warning, never
        /// both.
        /// </summary>
        private static void Fail(string reason)
        {
            if (InfoSink != null)
            {
                InfoSink(reason);
                return;
            }

            ModLog.LogWarning2(Loc.Str("aff.nav.fail_prefix") + reason);
        }

        /// <summary>
        /// Both transforms must be non-null, and a transform counts as inside itself.
        /// </summary>
        internal static bool IsSameOrChild(Transform active, Transform ancestor)
        {
            return active != null && ancestor != null && (active == ancestor || active.IsChildOf(ancestor));
        }

        /// <summary>
        /// Builds the full hierarchy path from the root down for log output; a child Btn under Root
        /// gives Root, the joiner, then Btn.
        /// </summary>
        private static string Path(Transform transform)
        {
            if (transform == null)
            {
                return Loc.Str("common.null");
            }

            string path = transform.name;
            Transform parent = transform.parent;
            while (parent != null)
            {
                path = parent.name + Loc.Str("aff.nav.path_joiner") + path;
                parent = parent.parent;
            }
            return path;
        }
    }
}
