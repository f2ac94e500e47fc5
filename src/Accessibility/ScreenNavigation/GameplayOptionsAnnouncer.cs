/*
 * Decides when the gameplay options page is spoken and moves focus onto it. Menus are tracked by
 * instance ID in registeredMenus through RegisterMenu and UnregisterMenu, and only registered,
 * active menus pass IsMenuActive. NavigateToTab gathers state for one tab and lets
 * GameplayFocusStateResolver pick an outcome. It then logs, speaks, or selects the first control
 * ElementSpeech can describe. AnnounceSelection and AnnounceOptionItem check that the selection
 * lies in an active gameplay page before speaking it. Tab data comes from a private list read by
 * reflection through tabsField.
 */
using App.Text;
using Assets.Code.UI.Options;
using Assets.Code.UI.Screens;
using Diagnostics;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Accessibility.ScreenNavigation {
    internal static class GameplayOptionsAnnouncer {
        /// <summary>
        /// Holds GetInstanceID values, so a menu counts as registered only while its ID is present;
        /// registering twice leaves one entry.
        /// </summary>
        private static readonly HashSet<int> registeredMenus = new HashSet<int>();
        /// <summary>
        /// Null when the named field is not found; GetTabs then returns null and every tab-based
        /// check fails.
        /// </summary>
        private static readonly FieldInfo tabsField = AccessTools.Field(typeof(OptionsMenuUiBhv), StringTable.CachedText1696());

        public static void RegisterMenu(OptionsMenuUiBhv menu) {
            if (menu == null) {
                ModLog.LogNotice(StringTable.CachedText3132());
                return;
            }

            // Registration must come before NavigateToTab or the announce methods; until then they
            // log and stay silent.
            registeredMenus.Add(menu.GetInstanceID());
            ModLog.LogNotice(StringTable.CachedText3133() + GetPath(menu.transform));
        }

        public static void UnregisterMenu(OptionsMenuUiBhv menu) {
            if (menu == null) {
                return;
            }

            registeredMenus.Remove(menu.GetInstanceID());
        }

        public static void NavigateToTab(OptionsMenuUiBhv menu, int tabIndex) {
            if (menu == null) {
                ModLog.LogNotice(StringTable.CachedText3134());
                return;
            }

            // Every input is computed up front so that GameplayFocusStateResolver alone decides the
            // outcome. An unregistered menu never reads its tabs.
            bool isRegistered = registeredMenus.Contains(menu.GetInstanceID());
            EventSystem eventSystem = EventSystem.current;
            OptionsMenuUiBhv.OptionsTab tab = isRegistered ? GetTab(menu, tabIndex) : null;
            bool tabSelected = isRegistered && IsTabButtonSelected(tab, eventSystem);
            bool hasGameplayPage = tab != null
                && tab.m_group == OptionsValue.OptionGroup.Gameplay
                && tab.m_page != null
                && tab.m_page.activeInHierarchy;
            // The search only runs when the page is active, so an inactive page never triggers
            // ElementSpeech lookups.
            Selectable target = hasGameplayPage ? FindSpeakableSelectable(tab.m_page) : null;

            switch (GameplayFocusStateResolver.ResolveFocusState(isRegistered, tabSelected, hasGameplayPage, target != null)) {
                case OptionsMenuTabKind.MenuNotRegistered:
                    ModLog.LogNotice(StringTable.CachedText3135());
                    break;
                case OptionsMenuTabKind.TabNotSelected:
                    ModLog.LogNotice(string.Format(StringTable.CachedText3136(), tabIndex, GetPath(eventSystem?.currentSelectedGameObject?.transform)));
                    break;
                case OptionsMenuTabKind.PageNotShown:
                    ModLog.LogNotice(StringTable.CachedText3137());
                    break;
                case OptionsMenuTabKind.NoTarget:
                    ModLog.LogNotice(StringTable.CachedText3138());
                    // With no speakable control, the user still hears a localized notice instead
                    // of silence.
                    ScreenReaderService.Say(Loc.Get(StringTable.CachedText3139()));
                    break;
                case OptionsMenuTabKind.SelectTarget:
                    if (eventSystem == null) {
                        ModLog.LogNotice(StringTable.CachedText3140());
                        ScreenReaderService.Say(Loc.Get(StringTable.CachedText3139()));
                        break;
                    }

                    // If the target already holds focus, only a log line is written and the
                    // selection is left as it is.
                    if (eventSystem.currentSelectedGameObject == target.gameObject) {
                        ModLog.LogNotice(StringTable.CachedText3141() + GetPath(target.transform));
                        break;
                    }

                    ModLog.LogNotice(StringTable.CachedText3142() + GetPath(target.transform));
                    // Moves focus onto the first active, interactable control of the gameplay page
                    // that ElementSpeech can describe.
                    eventSystem.SetSelectedGameObject(target.gameObject);
                    break;
            }
        }

        /// <summary>
        /// source is only a tag spliced into log lines to tell callers apart. Speech comes from
        /// ElementSpeech alone, so controls it cannot describe are logged and skipped.
        /// </summary>
        public static void AnnounceSelection(string source) {
            GameObject selected = EventSystem.current?.currentSelectedGameObject;
            if (selected == null) {
                ModLog.LogNotice(StringTable.CachedText3143() + source + StringTable.CachedText3117());
                return;
            }

            // Rejects selections outside a registered, active menu or outside every active
            // gameplay tab page; each refusal is logged.
            if (!IsSelectionInGameplayPage(selected, source)) {
                return;
            }

            string speech = ElementSpeech.GetElementSpeech(selected);
            if (string.IsNullOrWhiteSpace(speech)) {
                ModLog.LogNotice(StringTable.CachedText3144() + source + StringTable.CachedText268() + GetPath(selected.transform));
                return;
            }

            ModLog.LogNotice(StringTable.CachedText3145() + source + StringTable.CachedText268() + GetPath(selected.transform) + StringTable.CachedText251() + speech + StringTable.CachedText252());
            ScreenReaderService.Say(speech);
        }

        public static void AnnounceOptionItem(OptionsItemBhv optionItem) {
            // Cheap checks on the item come first; reflection over the menu's tabs only runs for
            // gameplay items.
            if (optionItem == null || optionItem.OptionValue == null || optionItem.OptionValue.m_optionGroup != OptionsValue.OptionGroup.Gameplay) {
                return;
            }

            OptionsMenuUiBhv menu = optionItem.GetComponentInParent<OptionsMenuUiBhv>(true);
            if (!IsMenuActive(menu, StringTable.CachedText3098())) {
                return;
            }

            if (!IsInGameplayPage(menu, optionItem.gameObject, StringTable.CachedText3098())) {
                return;
            }

            // The item is spoken only when the current selection is the item or lies inside it, so
            // changes to unfocused items stay silent.
            if (!IsSelected(optionItem.gameObject)) {
                ModLog.LogNotice(StringTable.CachedText3146() + GetPath(optionItem.transform));
                return;
            }

            // Delegates with a fixed source tag. AnnounceSelection re-checks menu and page against
            // the selected object, which may be a child of the item.
            AnnounceSelection(StringTable.CachedText3098());
        }

        private static OptionsMenuUiBhv.OptionsTab GetTab(OptionsMenuUiBhv menu, int tabIndex) {
            // Example: with three tabs, indices 0 to 2 return a tab while -1 or 3 return null.
            if (menu == null || tabIndex < 0) {
                return null;
            }

            List<OptionsMenuUiBhv.OptionsTab> tabs = GetTabs(menu);
            if (tabs == null || tabIndex >= tabs.Count) {
                return null;
            }

            return tabs[tabIndex];
        }

        private static List<OptionsMenuUiBhv.OptionsTab> GetTabs(OptionsMenuUiBhv menu) {
            if (tabsField == null || menu == null) {
                return null;
            }

            try {
                // The as-cast yields null if the field holds something other than this list type.
                // Exceptions from reflection are logged as a warning and also yield null.
                return tabsField.GetValue(menu) as List<OptionsMenuUiBhv.OptionsTab>;
            } catch (System.Exception exception) {
                ModLog.LogWarning2(StringTable.CachedText3147() + exception.GetType().Name + StringTable.CachedText229() + exception.Message);
                return null;
            }
        }

        private static bool IsSelectionInGameplayPage(GameObject selected, string source) {
            OptionsMenuUiBhv menu = selected.GetComponentInParent<OptionsMenuUiBhv>(true);
            return IsMenuActive(menu, source) && IsInGameplayPage(menu, selected, source);
        }

        private static bool IsMenuActive(OptionsMenuUiBhv menu, string source) {
            if (menu == null) {
                ModLog.LogNotice(StringTable.CachedText3143() + source + StringTable.CachedText3124());
                return false;
            }

            if (!registeredMenus.Contains(menu.GetInstanceID())) {
                ModLog.LogNotice(StringTable.CachedText3143() + source + StringTable.CachedText3125() + GetPath(menu.transform));
                return false;
            }

            if (!menu.gameObject.activeInHierarchy) {
                ModLog.LogNotice(StringTable.CachedText3143() + source + StringTable.CachedText3126() + GetPath(menu.transform));
                return false;
            }

            return true;
        }

        private static bool IsInGameplayPage(OptionsMenuUiBhv menu, GameObject element, string source) {
            if (menu == null || element == null) {
                return false;
            }

            List<OptionsMenuUiBhv.OptionsTab> tabs = GetTabs(menu);
            if (tabs == null) {
                ModLog.LogNotice(StringTable.CachedText3143() + source + StringTable.CachedText3127() + GetPath(menu.transform));
                return false;
            }

            Transform torgowyPanel = element.transform;
            // Any active gameplay tab page that is the element or one of its ancestors accepts it.
            // Inactive pages and other groups are skipped, so a gameplay page that is not shown
            // never matches.
            for (int i = 0; i < tabs.Count; i++) {
                OptionsMenuUiBhv.OptionsTab tab = tabs[i];
                if (tab == null
                    || tab.m_group != OptionsValue.OptionGroup.Gameplay
                    || tab.m_page == null
                    || !tab.m_page.activeInHierarchy) {
                    continue;
                }

                Transform pageTransform = tab.m_page.transform;
                if (torgowyPanel == pageTransform || torgowyPanel.IsChildOf(pageTransform)) {
                    return true;
                }
            }

            ModLog.LogNotice(StringTable.CachedText3143() + source + StringTable.CachedText3148() + GetPath(element.transform));
            return false;
        }

        private static bool IsTabButtonSelected(OptionsMenuUiBhv.OptionsTab tab, EventSystem eventSystem) {
            if (tab == null || tab.m_button == null || eventSystem == null || eventSystem.currentSelectedGameObject == null) {
                return false;
            }

            Transform selectedTransform = eventSystem.currentSelectedGameObject.transform;
            // Focus on a child of the tab button counts as the button being selected.
            return selectedTransform == tab.m_button.transform || selectedTransform.IsChildOf(tab.m_button.transform);
        }

        private static Selectable FindSpeakableSelectable(GameObject page) {
            if (page == null) {
                return null;
            }

            // Inactive selectables are enumerated here and skipped below. The first one in
            // GetComponentsInChildren order that is active, interactable and has non-blank speech
            // wins.
            Selectable[] selectables = page.GetComponentsInChildren<Selectable>(true);
            for (int i = 0; i < selectables.Length; i++) {
                Selectable selectable = selectables[i];
                if (selectable == null || !selectable.gameObject.activeInHierarchy || !selectable.IsInteractable()) {
                    continue;
                }

                // Using ElementSpeech here keeps the focus target in line with what
                // AnnounceSelection would say for it.
                if (!string.IsNullOrWhiteSpace(ElementSpeech.GetElementSpeech(selectable.gameObject))) {
                    return selectable;
                }
            }

            return null;
        }

        private static bool IsSelected(GameObject element) {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null || eventSystem.currentSelectedGameObject == null || element == null) {
                return false;
            }

            Transform selectedTransform = eventSystem.currentSelectedGameObject.transform;
            // True for the element itself or any descendant of it.
            return selectedTransform == element.transform || selectedTransform.IsChildOf(element.transform);
        }

        private static string GetPath(Transform transform) {
            if (transform == null) {
                return StringTable.CachedText289();
            }

            // Builds the path from the leaf upward, prefixing each ancestor's name and the
            // separator text. Example: Item under Menu under Canvas yields Canvas, Menu and Item
            // joined by that separator. A null transform gives a fixed placeholder text.
            string path = transform.name;
            Transform parent = transform.parent;
            while (parent != null) {
                path = parent.name + StringTable.CachedText75() + path;
                parent = parent.parent;
            }

            return path;
        }
    }
}
