/*
 * Tracks which options menus are open and speaks the focused control on their settings pages
 * through the screen reader. Opening and closing calls add and remove a menu's instance ID in a
 * shared set, and the other entry points refuse to act for a menu that is not in that set or is
 * inactive. AnnounceTabFocus moves the event-system selection onto the first readable control of a
 * tab's page once that tab's button holds focus, using SelectionStateResolver to rank the reasons
 * it can stop. AnnounceOptionItem and AnnounceCurrentSelection speak the selected object's text
 * only when it lies inside an active settings-group tab page, and the tab list is read by
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using App.Text;
using Assets.Code.UI.Options;
using Assets.Code.UI.Screens;
using Dd2Accessibility.Services;
using Diagnostics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Accessibility.ScreenNavigation
{
    internal static class GraphicsOptionsAnnouncer
    {
        /// <summary>
        /// Instance IDs of menus passed to AnnounceMenuOpened and not yet to TrackMenuClosed; only
        /// those two methods change the set.
        /// </summary>
        private static readonly HashSet<int> openMenuIds = new HashSet<int>();
        /// <summary>
        /// Reflection handle to a field of OptionsMenuUiBhv that is read as the tab list; GetTabs
        /// checks it for null before using it.
        /// </summary>
        private static readonly FieldInfo tabsField = HarmonyLib.AccessTools.Field(typeof(OptionsMenuUiBhv), StringTable.QQ());

        public static void AnnounceMenuOpened(OptionsMenuUiBhv menu)
        {
            if (menu == null)
            {
                ModLog.LogNotice(StringTable.aEq());
                return;
            }

            // HashSet.Add ignores a repeat, so opening the same menu twice still needs only one
            // close to unregister it.
            openMenuIds.Add(menu.GetInstanceID());
            ModLog.LogNotice(StringTable.aER() + GetPath(menu.transform));
        }

        public static void TrackMenuClosed(OptionsMenuUiBhv menu)
        {
            if (menu == null)
            {
                return;
            }

            // Removing an ID that was never added does nothing.
            openMenuIds.Remove(menu.GetInstanceID());
        }

        public static void AnnounceTabFocus(OptionsMenuUiBhv menu, int tabIndex)
        {
            if (menu == null)
            {
                ModLog.LogNotice(StringTable.aEr());
                return;
            }

            // Each later flag depends on the earlier ones: the tab lookup only runs for a
            // registered menu, and an out-of-range index leaves tab null, which makes pageActive
            // false.
            bool isOpen = openMenuIds.Contains(menu.GetInstanceID());
            EventSystem eventSystem = EventSystem.current;
            OptionsMenuUiBhv.OptionsTab tab = isOpen ? GetTabByIndex(menu, tabIndex) : null;
            bool tabSelected = isOpen && IsTabSelected(tab, eventSystem);
            bool pageActive = tab != null
                      && tab.m_group == OptionsValue.OptionGroup.Setting
                      && tab.m_page != null
                      && tab.m_page.activeInHierarchy;
            // Only a page that is shown and belongs to the Setting group is searched for a focus
            // target.
            Selectable target = pageActive ? GetFirstFocusableSelectable(tab.m_page) : null;
            // Example: a registered menu with its tab button selected and its page active, but
            // with no readable interactable control, gives NoTarget, which speaks a localized
            // message instead of moving focus.
            OptionsMenuTabKind state = SelectionStateResolver.ResolveSelectionState(isOpen, tabSelected, pageActive, target != null);
            if (state == OptionsMenuTabKind.MenuNotRegistered)
            {
                ModLog.LogNotice(StringTable.aES());
                return;
            }

            if (state == OptionsMenuTabKind.TabNotSelected)
            {
                // Logs the requested index together with the path of whatever holds the selection,
                // or GetPath's null placeholder when nothing does.
                ModLog.LogNotice(string.Format(StringTable.aEs(), tabIndex, GetPath(eventSystem?.currentSelectedGameObject?.transform)));
                return;
            }

            if (state == OptionsMenuTabKind.PageNotShown)
            {
                ModLog.LogNotice(StringTable.aET());
                return;
            }

            if (state == OptionsMenuTabKind.NoTarget)
            {
                ModLog.LogNotice(StringTable.aEt());
                ScreenReaderService.Say(Dd2Accessibility.Localization.Loc.Get(StringTable.aEU()));
                return;
            }

            if (eventSystem == null)
            {
                ModLog.LogNotice(StringTable.aEu());
                ScreenReaderService.Say(Dd2Accessibility.Localization.Loc.Get(StringTable.aEU()));
                return;
            }

            // If the target already holds the selection, nothing is reselected and only a log
            // entry is written.
            if (eventSystem.currentSelectedGameObject == target.gameObject)
            {
                ModLog.LogNotice(StringTable.aEV() + GetPath(target.transform));
                return;
            }

            ModLog.LogNotice(StringTable.aEv() + GetPath(target.transform));
            // Selection moves only after every earlier guard has passed, so the event system and
            // the target are both non-null here.
            eventSystem.SetSelectedGameObject(target.gameObject);
        }

        public static void AnnounceCurrentSelection(string reason)
        {
            // The null-conditional handles a missing EventSystem as well as an empty selection.
            GameObject selected = EventSystem.current?.currentSelectedGameObject;
            if (selected == null)
            {
                ModLog.LogNotice(StringTable.aEW() + reason + StringTable.ady());
                return;
            }

            // Rejects selections outside a registered, active menu or outside a shown Setting
            // page; the helper methods log the reason.
            if (!IsRoutedOptionsKeyBindingSelection(selected, reason))
            {
                return;
            }

            // Blank speech means the object has nothing readable, so the case is logged and
            // nothing is spoken.
            string speech = GraphicsElementSpeech.GetGraphicsSpeech(selected);
            if (string.IsNullOrWhiteSpace(speech))
            {
                ModLog.LogNotice(StringTable.aEw() + reason + StringTable.CachedText268() + GetPath(selected.transform));
                return;
            }

            ModLog.LogNotice(StringTable.aEX() + reason + StringTable.CachedText268() + GetPath(selected.transform) + StringTable.CachedText251() + speech + StringTable.CachedText252());
            ScreenReaderService.Say(speech);
        }

        public static void AnnounceOptionItem(OptionsItemBhv item)
        {
            // Only items in the Setting group are announced; a missing OptionValue also stops
            // here.
            if (item == null || item.OptionValue == null || item.OptionValue.m_optionGroup != OptionsValue.OptionGroup.Setting)
            {
                return;
            }

            // Passing true lets the search reach the menu through inactive objects; the scope
            // check then rejects a menu that is itself inactive.
            OptionsMenuUiBhv menu = item.GetComponentInParent<OptionsMenuUiBhv>(true);
            if (!IsRoutedOptionsKeyBindingScope(menu, StringTable.adP()))
            {
                return;
            }

            if (!IsWithinCurrentOptionsPage(menu, item.gameObject, StringTable.adP()))
            {
                return;
            }

            // An item event for an object that is neither the selection nor an ancestor of it is
            // logged and skipped.
            if (!IsMenuItemFocused(item.gameObject))
            {
                ModLog.LogNotice(StringTable.aEx() + GetPath(item.transform));
                return;
            }

            // AnnounceCurrentSelection runs the scope and page checks again against the selected
            // object, which may be a child of the item.
            AnnounceCurrentSelection(StringTable.adP());
        }

        private static OptionsMenuUiBhv.OptionsTab GetTabByIndex(OptionsMenuUiBhv menu, int tabIndex)
        {
            // A negative index returns null at once; an index past the end returns null after the
            // list has been read.
            if (menu == null || tabIndex < 0)
            {
                return null;
            }

            List<OptionsMenuUiBhv.OptionsTab> tabs = GetTabs(menu);
            if (tabs == null || tabIndex >= tabs.Count)
            {
                return null;
            }

            return tabs[tabIndex];
        }

        private static List<OptionsMenuUiBhv.OptionsTab> GetTabs(OptionsMenuUiBhv menu)
        {
            if (tabsField == null || menu == null)
            {
                return null;
            }

            try
            {
                // The as cast gives null when the field holds some other type, and callers treat
                // that the same as a missing tab list.
                return tabsField.GetValue(menu) as List<OptionsMenuUiBhv.OptionsTab>;
            }
            catch (Exception ex)
            {
                // A reflection failure is logged as a warning and reported as no tabs, so callers
                // take their rejection paths.
                ModLog.LogWarning2(StringTable.aEY() + ex.GetType().Name + StringTable.CachedText229() + ex.Message);
                return null;
            }
        }

        private static bool IsRoutedOptionsKeyBindingSelection(GameObject selected, string reason)
        {
            // The nearest OptionsMenuUiBhv above the selection decides which menu's scope applies.
            OptionsMenuUiBhv menu = selected.GetComponentInParent<OptionsMenuUiBhv>(true);
            return IsRoutedOptionsKeyBindingScope(menu, reason) && IsWithinCurrentOptionsPage(menu, selected, reason);
        }

        private static bool IsRoutedOptionsKeyBindingScope(OptionsMenuUiBhv menu, string reason)
        {
            if (menu == null)
            {
                ModLog.LogNotice(StringTable.aEW() + reason + StringTable.aEC());
                return false;
            }

            // Registration is checked before activity, so a closed menu logs the not-registered
            // reason even while it is still active.
            if (!openMenuIds.Contains(menu.GetInstanceID()))
            {
                ModLog.LogNotice(StringTable.aEW() + reason + StringTable.aEc() + GetPath(menu.transform));
                return false;
            }

            if (!menu.gameObject.activeInHierarchy)
            {
                ModLog.LogNotice(StringTable.aEW() + reason + StringTable.aED() + GetPath(menu.transform));
                return false;
            }

            return true;
        }

        private static bool IsWithinCurrentOptionsPage(OptionsMenuUiBhv menu, GameObject target, string reason)
        {
            if (menu == null || target == null)
            {
                return false;
            }

            List<OptionsMenuUiBhv.OptionsTab> tabs = GetTabs(menu);
            if (tabs == null)
            {
                ModLog.LogNotice(StringTable.aEW() + reason + StringTable.aEd() + GetPath(menu.transform));
                return false;
            }

            Transform child = target.transform;
            // Every tab is checked, not only the one whose button is selected, and the target
            // passes if it sits inside any shown Setting page.
            for (int i = 0; i < tabs.Count; i++)
            {
                OptionsMenuUiBhv.OptionsTab tab = tabs[i];
                if (tab != null
                    && tab.m_group == OptionsValue.OptionGroup.Setting
                    && tab.m_page != null
                    && tab.m_page.activeInHierarchy)
                {
                    Transform page = tab.m_page.transform;
                    // IsChildOf matches at any depth of nesting, and the equality test covers the
                    // page object itself.
                    if (child == page || child.IsChildOf(page))
                    {
                        return true;
                    }
                }
            }

            ModLog.LogNotice(StringTable.aEW() + reason + StringTable.aEy() + GetPath(target.transform));
            return false;
        }

        private static bool IsTabSelected(OptionsMenuUiBhv.OptionsTab tab, EventSystem eventSystem)
        {
            if (tab == null || tab.m_button == null || eventSystem == null || eventSystem.currentSelectedGameObject == null)
            {
                return false;
            }

            Transform selected = eventSystem.currentSelectedGameObject.transform;
            // A selection on the button, or on any object nested under it, counts as the tab being
            // selected.
            return selected == tab.m_button.transform || selected.IsChildOf(tab.m_button.transform);
        }

        private static Selectable GetFirstFocusableSelectable(GameObject scope)
        {
            if (scope == null)
            {
                return null;
            }

            // Passing true includes inactive objects, so the loop filters by activeInHierarchy;
            // the array is in hierarchy order, so the first match is the topmost readable control.
            Selectable[] selectables = scope.GetComponentsInChildren<Selectable>(true);
            for (int i = 0; i < selectables.Length; i++)
            {
                Selectable candidate = selectables[i];
                // A control qualifies only if it is active, interactable and has non-blank speech,
                // so focus is not moved onto a control with nothing to read.
                if (candidate != null && candidate.gameObject.activeInHierarchy && candidate.IsInteractable()
                    && !string.IsNullOrWhiteSpace(GraphicsElementSpeech.GetGraphicsSpeech(candidate.gameObject)))
                {
                    return candidate;
                }
            }

            return null;
        }

        private static bool IsMenuItemFocused(GameObject item)
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null || eventSystem.currentSelectedGameObject == null || item == null)
            {
                return false;
            }

            Transform selected = eventSystem.currentSelectedGameObject.transform;
            // Matches when the selection is the item itself or is nested inside it.
            return selected == item.transform || selected.IsChildOf(item.transform);
        }

        private static string GetPath(Transform transform)
        {
            if (transform == null)
            {
                return StringTable.CachedText289();
            }

            // Builds the path upward, prepending each parent's name with a table separator; for
            // example, Button under Panel under Canvas yields Canvas, Panel and Button joined by
            // that separator.
            string path = transform.name;
            Transform parent = transform.parent;
            while (parent != null)
            {
                path = parent.name + StringTable.CachedText75() + path;
                parent = parent.parent;
            }

            return path;
        }
    }
}
