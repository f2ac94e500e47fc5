/*
 * Speaks screen-reader announcements for the input (controls) tab of options menus: tab selection,
 * input option items, entering and leaving the key-binding widget, and single rebind rows.
 * AnnounceMenuOpened adds a menu's instance ID to ActiveOptionsMenus and AnnounceMenuClosed
 * removes it. Every spoken line is gated on that set, so nothing is said for a menu before its
 * open call or after its close call. The controls tab is found by reading the menu's private tab
 * list through a reflected field and taking tabs whose group is INPUT and whose page is active in
 * the hierarchy. Focus is read from EventSystem.current, and a selection on a child of a target
 * counts as a match. Rebind rows are deduplicated through lastRebindActionId and lastRebindSpeech,
 * which are reset on menu close and on binding focus or exit.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using App.Text;
using Assets.Code.UI.Options;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Diagnostics;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Accessibility.ScreenNavigation;

internal static class ControlsOptionsAnnouncer
{
    /// <summary>
    /// Instance IDs of menus passed to AnnounceMenuOpened and not yet to AnnounceMenuClosed. Being
    /// a set, a repeated open call for the same menu adds nothing.
    /// </summary>
    private static readonly HashSet<int> ActiveOptionsMenus = new HashSet<int>();
    /// <summary>
    /// Resolved once, when the type initializes. If AccessTools.Field finds no such field it yields
    /// null, and GetOptionsTabs then returns null, so every tab-based check fails and logs instead
    /// of throwing.
    /// </summary>
    private static readonly FieldInfo OptionsTabsField = AccessTools.Field(typeof(OptionsMenuUiBhv), StringTable.QQ());

    /// <summary>
    /// Instance ID and text of the last rebind row spoken. 0 and empty are the reset state, so the
    /// next row is always spoken after a reset.
    /// </summary>
    private static int lastRebindActionId;
    private static string lastRebindSpeech = string.Empty;

    public static void AnnounceMenuOpened(OptionsMenuUiBhv __instance)
    {
        if (__instance == null)
        {
            ModLog.LogNotice(StringTable.adj());
            return;
        }

        // Registration is what later lets IsControlsGroupTracked and SelectTab accept this menu.
        ActiveOptionsMenus.Add(__instance.GetInstanceID());
        ModLog.LogNotice(StringTable.adK() + GetTransformPath(__instance.transform));
    }

    public static void AnnounceMenuClosed(OptionsMenuUiBhv __instance)
    {
        // Deactivation runs before the null check, so the navigation linker is reset even when no
        // instance is given.
        RebindNavigationLinker.Deactivate();
        if (__instance == null)
        {
            return;
        }

        ActiveOptionsMenus.Remove(__instance.GetInstanceID());
        // Clearing the dedupe state means that, after a reopen, the same row with the same text is
        // spoken again.
        ClearLastRebindAnnouncement();
    }

    /// <summary>
    /// Responds to a tab change by moving focus into the controls page, but only when the menu is
    /// tracked, the focused object is that tab's button, and the tab is the INPUT tab. The target
    /// is the first option that yields speech. If no such option exists, a fixed localized phrase
    /// is spoken instead.
    /// </summary>
    public static void SelectTab(OptionsMenuUiBhv __instance, int tabIndex)
    {
        if (__instance == null)
        {
            ModLog.LogNotice(StringTable.adk());
            return;
        }

        bool controlsTracked = ActiveOptionsMenus.Contains(__instance.GetInstanceID());
        EventSystem eventSystem = EventSystem.current;
        // An untracked menu gets a null tab here. IsOptionsControlsTab(null) is false, so the
        // resolver still sees consistent flags.
        OptionsMenuUiBhv.OptionsTab selectedTab = controlsTracked
            ? GetTab(__instance, tabIndex)
            : null;
        bool controlsTabButtonSelected = controlsTracked
            && IsOptionsControlsTabSelected(selectedTab, eventSystem);
        bool controlsTabSelected = IsOptionsControlsTab(selectedTab);
        Selectable firstOption = controlsTabSelected ? FindFirstInteractiveOption(selectedTab.m_page) : null;

        // The resolver tests the flags in order and stops at the first false one. For example,
        // tracked with focus elsewhere gives LeaveTrackedTab even when the tab is the controls
        // tab.
        OptionGroupStep step = FocusStateResolver.ResolveFocusState(
            controlsTracked,
            controlsTabButtonSelected,
            controlsTabSelected,
            firstOption != null);

        if (step == OptionGroupStep.UntrackedByOpenedEvent)
        {
            ModLog.LogNotice(StringTable.adL());
            return;
        }

        if (step == OptionGroupStep.LeaveTrackedTab)
        {
            ModLog.LogNotice(string.Format(
                StringTable.adl(),
                tabIndex,
                GetTransformPath(eventSystem?.currentSelectedGameObject?.transform)));
            return;
        }

        if (step == OptionGroupStep.NoAccessibleControls)
        {
            ModLog.LogNotice(StringTable.adM());
            return;
        }

        if (step == OptionGroupStep.ButtonFocused)
        {
            ModLog.LogNotice(StringTable.adm());
            ScreenReaderService.Say(Loc.Get(StringTable.adN()));
            return;
        }

        if (eventSystem == null)
        {
            ModLog.LogNotice(StringTable.adn());
            ScreenReaderService.Say(Loc.Get(StringTable.adN()));
            return;
        }

        // If focus is already on the first option, nothing is moved and nothing is spoken here.
        if (eventSystem.currentSelectedGameObject == firstOption.gameObject)
        {
            ModLog.LogNotice(StringTable.adO() + GetTransformPath(firstOption.transform));

            return;
        }

        ModLog.LogNotice(StringTable.ado() + GetTransformPath(firstOption.transform));
        // No speech is made on this path; only the selection changes.
        eventSystem.SetSelectedGameObject(firstOption.gameObject);
    }

    /// <summary>
    /// Speaks an INPUT-group option item. The gates run in order: cheap null and group checks
    /// first, then menu tracking, then whether the item lies under an active controls page, then
    /// whether focus is on the item or a child of it.
    /// </summary>
    public static void AnnounceOptionItem(OptionsItemBhv __instance)
    {
        if (__instance == null || __instance.OptionValue == null || __instance.OptionValue.m_optionGroup != OptionsValue.OptionGroup.INPUT)
        {
            return;
        }

        OptionsMenuUiBhv menu = __instance.GetComponentInParent<OptionsMenuUiBhv>(true);
        if (!IsControlsGroupTracked(menu, StringTable.adP()))
        {
            return;
        }

        if (!IsWithinControlsGroup(menu, __instance.gameObject, StringTable.adP()))
        {
            return;
        }

        if (!IsCurrentButton(__instance.gameObject))
        {
            ModLog.LogNotice(StringTable.adp() + GetTransformPath(__instance.transform));
            return;
        }

        // An empty result means no speech could be formatted, for example because of a blank label
        // or an option type that TryFormat does not handle.
        string speech = OptionsItemSpeech.GetOptionSpeech(__instance.gameObject);
        if (string.IsNullOrWhiteSpace(speech))
        {
            ModLog.LogNotice(StringTable.adQ() + GetTransformPath(__instance.transform));
            return;
        }

        ModLog.LogNotice(StringTable.adq() + GetTransformPath(__instance.transform) + StringTable.CachedText251() + speech + StringTable.CachedText252());
        ScreenReaderService.Say(speech);
    }

    /// <summary>
    /// Runs when the key-binding widget gains focus. It clears the dedupe first, so the first row
    /// reached is spoken even if it matches the last one. It then activates the linker and speaks
    /// an entry phrase. After that it announces the row that already holds focus or, when there is
    /// none, moves focus to the first usable route in any controls tab.
    /// </summary>
    public static void AnnounceBindingFocus(InputBindingsWidgetBhv __instance)
    {
        ClearLastRebindAnnouncement();
        if (__instance == null)
        {
            ModLog.LogNotice(StringTable.adR());
            return;
        }

        OptionsMenuUiBhv menu = __instance.GetComponentInParent<OptionsMenuUiBhv>(true);
        if (!IsControlsGroupTracked(menu, StringTable.adr()))
        {
            return;
        }

        // GetOptionsControlsPage can return null when no INPUT tab page is active; the linker
        // receives that null as is.
        RebindNavigationLinker.Activate(__instance, GetOptionsControlsPage(menu));

        ModLog.LogNotice(StringTable.adS() + GetTransformPath(__instance.transform));
        ScreenReaderService.Say(Loc.Get(StringTable.ads()));

        RebindInputActionBhv bodyRoute = FindCurrentRebindInputAction(StringTable.adr());
        // The page-wide scan runs only when focus is not already inside a rebind row.
        Selectable fallbackControl = bodyRoute == null
            ? FindAnyInteractiveInputRoute(__instance)
            : null;
        OptionRouteAction action = BoolChoiceResolver.ResolveChoice(
            bodyRoute != null,
            fallbackControl != null);

        // Only the AnnounceCurrentRoute and NoRoute results are tested; any other result from
        // BoolChoiceResolver falls through to the fallback path below.
        if (action == OptionRouteAction.AnnounceCurrentRoute)
        {
            AnnounceCurrentRebindInputAction(bodyRoute, StringTable.adr());
            return;
        }

        if (action == OptionRouteAction.NoRoute)
        {
            ModLog.LogNotice(StringTable.adT() + GetTransformPath(__instance.transform));
            return;
        }

        EventSystem eventSystem = EventSystem.current;
        if (eventSystem == null)
        {
            ModLog.LogNotice(StringTable.adt());
            return;
        }

        ModLog.LogNotice(StringTable.adU() + GetTransformPath(fallbackControl.transform));
        // The fallback may be a child of a rebind row, so the owning row is looked up from it and
        // announced under its own source tag.
        eventSystem.SetSelectedGameObject(fallbackControl.gameObject);

        RebindInputActionBhv fallbackAction = fallbackControl.GetComponentInParent<RebindInputActionBhv>(true);
        if (fallbackAction != null)
        {
            AnnounceCurrentRebindInputAction(fallbackAction, StringTable.adu());
        }
    }

    /// <summary>
    /// Clearing and deactivation happen before the null check, so leaving the widget always resets
    /// the dedupe and the linker. The exit phrase is spoken only for a tracked menu.
    /// </summary>
    public static void AnnounceBindingExit(InputBindingsWidgetBhv __instance)
    {
        ClearLastRebindAnnouncement();
        RebindNavigationLinker.Deactivate();
        if (__instance == null)
        {
            ModLog.LogNotice(StringTable.adV());
            return;
        }

        if (!IsControlsGroupTracked(__instance.GetComponentInParent<OptionsMenuUiBhv>(true), StringTable.adv()))
        {
            return;
        }

        ModLog.LogNotice(StringTable.adW() + GetTransformPath(__instance.transform));
        ScreenReaderService.Say(Loc.Get(StringTable.adw()));
    }

    /// <summary>
    /// source is a caller tag that appears only in log lines. The row is spoken only when the
    /// current selection is the row or lies inside it.
    /// </summary>
    public static void AnnounceRebindAction(RebindInputActionBhv action, string source)
    {
        if (action == null)
        {
            return;
        }

        if (!IsCurrentButton(action.gameObject))
        {
            ModLog.LogNotice(StringTable.adX() + source + StringTable.adx() + GetTransformPath(action.transform));
            return;
        }

        AnnounceCurrentRebindInputAction(action, source);
    }

    /// <summary>
    /// Walks up from the selected object, including inactive parents, to the nearest rebind row. It
    /// returns null when nothing is selected or the selection is outside every row.
    /// </summary>
    private static RebindInputActionBhv FindCurrentRebindInputAction(string source)
    {
        GameObject currentSelected = EventSystem.current?.currentSelectedGameObject;
        if (currentSelected == null)
        {
            ModLog.LogNotice(StringTable.adY() + source + StringTable.ady());
            return null;
        }

        RebindInputActionBhv action = currentSelected.GetComponentInParent<RebindInputActionBhv>(true);
        if (action == null)
        {
            ModLog.LogNotice(StringTable.adY() + source + StringTable.adZ() + GetTransformPath(currentSelected.transform));
        }

        return action;
    }

    /// <summary>
    /// Speaks a row only if it passes three checks in order: it sits under a tracked, active
    /// controls page; it has a non-blank label; and it is not a repeat of the last row spoken.
    /// </summary>
    private static void AnnounceCurrentRebindInputAction(RebindInputActionBhv action, string source)
    {
        if (!IsRebindInputActionInControlsGroup(action, source))
        {
            return;
        }

        string label = KeyBindingRowReader.ReadKeyBindingRow(action);
        if (string.IsNullOrWhiteSpace(label))
        {
            ModLog.LogNotice(StringTable.adY() + source + StringTable.adz() + GetTransformPath(action.transform));
            return;
        }

        if (!ShouldAnnounceRebindInputAction(action, label))
        {
            ModLog.LogNotice(StringTable.adY() + source + StringTable.aEA() + GetTransformPath(action.transform) + StringTable.CachedText251() + label + StringTable.CachedText252());
            return;
        }

        ModLog.LogNotice(StringTable.aEa() + source + StringTable.Oi() + GetTransformPath(action.transform) + StringTable.CachedText251() + label + StringTable.CachedText252());
        ScreenReaderService.Say(label);
    }

    /// <summary>
    /// Suppresses a row only when both the instance ID and the text match the stored pair exactly
    /// (ordinal). For example, row 1234 saying "Jump, Space" twice is spoken once, but if its text
    /// changes to "Jump, W" it is spoken and stored again. State is updated only when speech will
    /// follow.
    /// </summary>
    private static bool ShouldAnnounceRebindInputAction(RebindInputActionBhv action, string speech)
    {
        int actionId = action.GetInstanceID();
        if (lastRebindActionId == actionId && string.Equals(lastRebindSpeech, speech, StringComparison.Ordinal))
        {
            return false;
        }

        lastRebindActionId = actionId;
        lastRebindSpeech = speech;
        return true;
    }

    private static void ClearLastRebindAnnouncement()
    {
        lastRebindActionId = 0;
        lastRebindSpeech = string.Empty;
    }

    private static bool IsRebindInputActionInControlsGroup(RebindInputActionBhv action, string source)
    {
        if (action == null)
        {
            return false;
        }

        OptionsMenuUiBhv menu = action.GetComponentInParent<OptionsMenuUiBhv>(true);
        return IsControlsGroupTracked(menu, source) && IsWithinControlsGroup(menu, action.gameObject, source);
    }

    /// <summary>
    /// A menu counts as tracked when it exists, was registered by AnnounceMenuOpened, and is
    /// currently active in the hierarchy. A registered but hidden menu is rejected.
    /// </summary>
    private static bool IsControlsGroupTracked(OptionsMenuUiBhv menu, string source)
    {
        if (menu == null)
        {
            ModLog.LogNotice(StringTable.aEb() + source + StringTable.aEC());
            return false;
        }

        if (!ActiveOptionsMenus.Contains(menu.GetInstanceID()))
        {
            ModLog.LogNotice(StringTable.aEb() + source + StringTable.aEc() + GetTransformPath(menu.transform));
            return false;
        }

        if (!menu.gameObject.activeInHierarchy)
        {
            ModLog.LogNotice(StringTable.aEb() + source + StringTable.aED() + GetTransformPath(menu.transform));
            return false;
        }

        return true;
    }

    /// <summary>
    /// The target must be the page of an INPUT tab, or lie under it. Because IsOptionsControlsTab
    /// requires an active page, objects under a hidden controls page never match.
    /// </summary>
    private static bool IsWithinControlsGroup(OptionsMenuUiBhv menu, GameObject target, string source)
    {
        if (menu == null || target == null)
        {
            return false;
        }

        List<OptionsMenuUiBhv.OptionsTab> tabs = GetOptionsTabs(menu);
        if (tabs == null)
        {
            ModLog.LogNotice(StringTable.aEb() + source + StringTable.aEd() + GetTransformPath(menu.transform));
            return false;
        }

        Transform targetTransform = target.transform;
        for (int i = 0; i < tabs.Count; i++)
        {
            OptionsMenuUiBhv.OptionsTab tab = tabs[i];
            if (!IsOptionsControlsTab(tab))
            {
                continue;
            }

            Transform controlsTransform = tab.m_page.transform;
            if (targetTransform == controlsTransform || targetTransform.IsChildOf(controlsTransform))
            {
                return true;
            }
        }

        ModLog.LogNotice(StringTable.aEb() + source + StringTable.aEE() + GetTransformPath(target.transform));
        return false;
    }

    /// <summary>
    /// Returns null when the index is negative, at or past the tab count, or when the tab list
    /// cannot be read.
    /// </summary>
    private static OptionsMenuUiBhv.OptionsTab GetTab(OptionsMenuUiBhv menu, int tabIndex)
    {
        if (menu == null || tabIndex < 0)
        {
            return null;
        }

        List<OptionsMenuUiBhv.OptionsTab> tabs = GetOptionsTabs(menu);
        if (tabs == null || tabIndex >= tabs.Count)
        {
            return null;
        }

        return tabs[tabIndex];
    }

    /// <summary>
    /// Reflection failures are logged as warnings and turned into null. The "as" cast also yields
    /// null if the field holds a different type, so callers treat both cases as "no tabs".
    /// </summary>
    private static List<OptionsMenuUiBhv.OptionsTab> GetOptionsTabs(OptionsMenuUiBhv menu)
    {
        if (OptionsTabsField == null || menu == null)
        {
            return null;
        }

        try
        {
            return OptionsTabsField.GetValue(menu) as List<OptionsMenuUiBhv.OptionsTab>;
        }
        catch (Exception ex)
        {
            ModLog.LogWarning2(StringTable.aEB() + ex.GetType().Name + StringTable.CachedText229() + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Defines the controls tab as an INPUT-group tab whose page exists and is active in the
    /// hierarchy.
    /// </summary>
    private static bool IsOptionsControlsTab(OptionsMenuUiBhv.OptionsTab tab)
    {
        return tab != null
            && tab.m_group == OptionsValue.OptionGroup.INPUT
            && tab.m_page != null
            && tab.m_page.activeInHierarchy;
    }

    /// <summary>
    /// True when the selection is the tab's button or any object under it. It is false whenever the
    /// event system or the selection is missing.
    /// </summary>
    private static bool IsOptionsControlsTabSelected(OptionsMenuUiBhv.OptionsTab tab, EventSystem eventSystem)
    {
        if (tab == null || tab.m_button == null || eventSystem == null || eventSystem.currentSelectedGameObject == null)
        {
            return false;
        }

        Transform selectedTransform = eventSystem.currentSelectedGameObject.transform;
        return selectedTransform == tab.m_button.transform || selectedTransform.IsChildOf(tab.m_button.transform);
    }

    /// <summary>
    /// Scans the page in GetComponentsInChildren order, which includes inactive objects, so
    /// activity and interactability are filtered here. It returns the first selectable for which
    /// either the option-item speech or the key-binding-row speech is non-blank.
    /// </summary>
    private static Selectable FindFirstInteractiveOption(GameObject page)
    {
        if (page == null)
        {
            return null;
        }

        Selectable[] selectables = page.GetComponentsInChildren<Selectable>(true);
        for (int i = 0; i < selectables.Length; i++)
        {
            Selectable selectable = selectables[i];
            if (selectable == null || !selectable.gameObject.activeInHierarchy || !selectable.IsInteractable())
            {
                continue;
            }

            string label = OptionsItemSpeech.GetOptionSpeech(selectable.gameObject);
            string routeLabel = KeyBindingRowReader.ReadRowSpeechFromObject(selectable.gameObject);
            if (!string.IsNullOrWhiteSpace(label) || !string.IsNullOrWhiteSpace(routeLabel))
            {
                return selectable;
            }
        }

        return null;
    }

    /// <summary>
    /// Visits each active controls tab in list order and each rebind row in hierarchy order, and
    /// returns the first route found.
    /// </summary>
    private static Selectable FindAnyInteractiveInputRoute(InputBindingsWidgetBhv widget)
    {
        if (widget == null)
        {
            return null;
        }

        OptionsMenuUiBhv menu = widget.GetComponentInParent<OptionsMenuUiBhv>(true);
        if (menu == null)
        {
            return null;
        }

        List<OptionsMenuUiBhv.OptionsTab> tabs = GetOptionsTabs(menu);
        if (tabs == null)
        {
            return null;
        }

        for (int i = 0; i < tabs.Count; i++)
        {
            OptionsMenuUiBhv.OptionsTab tab = tabs[i];
            if (!IsOptionsControlsTab(tab))
            {
                continue;
            }

            RebindInputActionBhv[] actions = tab.m_page.GetComponentsInChildren<RebindInputActionBhv>(true);
            for (int j = 0; j < actions.Length; j++)
            {
                Selectable selectable = FindFirstInteractiveInputRoute(actions[j]);
                if (selectable != null)
                {
                    return selectable;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the page of the first active INPUT tab, or null when none is active or the tabs are
    /// unreadable.
    /// </summary>
    private static GameObject GetOptionsControlsPage(OptionsMenuUiBhv menu)
    {
        List<OptionsMenuUiBhv.OptionsTab> tabs = GetOptionsTabs(menu);
        if (tabs == null)
        {
            return null;
        }

        for (int i = 0; i < tabs.Count; i++)
        {
            if (IsOptionsControlsTab(tabs[i]))
            {
                return tabs[i].m_page;
            }
        }

        return null;
    }

    /// <summary>
    /// Skips rows that are inactive or have a blank label. Among active, interactable children it
    /// prefers the first whose name MatchesSpecialValue2 accepts. Otherwise it returns the first
    /// one seen, or null when there is none.
    /// </summary>
    private static Selectable FindFirstInteractiveInputRoute(RebindInputActionBhv action)
    {
        if (action == null || !action.gameObject.activeInHierarchy)
        {
            return null;
        }

        if (string.IsNullOrWhiteSpace(KeyBindingRowReader.ReadKeyBindingRow(action)))
        {
            return null;
        }

        Selectable[] selectables = action.GetComponentsInChildren<Selectable>(true);
        Selectable fallback = null;
        for (int i = 0; i < selectables.Length; i++)
        {
            Selectable selectable = selectables[i];
            if (selectable == null || !selectable.gameObject.activeInHierarchy || !selectable.IsInteractable())
            {
                continue;
            }

            if (MatchesSpecialValue.MatchesSpecialValue2(selectable.gameObject.name))
            {
                return selectable;
            }

            if (fallback == null)
            {
                fallback = selectable;
            }
        }

        return fallback;
    }

    /// <summary>
    /// Matches when the selected object is the target itself or a descendant of it.
    /// </summary>
    private static bool IsCurrentButton(GameObject target)
    {
        EventSystem eventSystem = EventSystem.current;
        if (eventSystem == null || eventSystem.currentSelectedGameObject == null || target == null)
        {
            return false;
        }

        Transform currentTransform = eventSystem.currentSelectedGameObject.transform;
        return currentTransform == target.transform || currentTransform.IsChildOf(target.transform);
    }

    /// <summary>
    /// Builds a root-first path for log text by prepending each parent's name with a string-table
    /// separator. For example, Canvas, Menu, Item gives "Canvas", separator, "Menu", separator,
    /// "Item". A null target gives a string-table placeholder.
    /// </summary>
    private static string GetTransformPath(Transform target)
    {
        if (target == null)
        {
            return StringTable.CachedText289();
        }

        string path = target.name;
        Transform parent = target.parent;
        while (parent != null)
        {
            path = parent.name + StringTable.CachedText75() + path;
            parent = parent.parent;
        }

        return path;
    }
}
