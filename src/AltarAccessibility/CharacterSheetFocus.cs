/*
 * Moves UI focus around the character sheet screen while the active input device is MOUSE and the
 * sheet is the topmost screen. For the active tab it gathers the usable Selectables, rewires them
 * with explicit navigation through SelectableNavigation and selects one through
 * EventSystem.current. The original navigation is kept in SavedNavigation and put back by
 * RestoreSheetNavigation when the sheet closes or the device changes. A second path runs during
 * item slot selection: OnBeginItemSlotSelect records the pending item and its type, and
 * FocusItemInSheet then steps left or right through the trinket or combat slots that accept that
 * item. activeSheet, ManagedSelectables and the pending fields are static state shared by all of
 * these calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AccessibilityAnnouncements;
using App.Text;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.UI.Events;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Diagnostics;
using KingdomAccessibility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AltarAccessibility
{
    internal static class CharacterSheetFocus
    {
        /// <summary>
        /// Passed to SelectableNavigation.ApplyExplicitNavigation when navigation is overridden and
        /// to RestoreNavigation when it is undone. It lives across calls so that a later restore
        /// can put back whatever the apply step recorded.
        /// </summary>
        private static readonly Dictionary<Selectable, Navigation> SavedNavigation =
            new Dictionary<Selectable, Navigation>();

        /// <summary>
        /// The ordered list from the last successful ApplySheetNavigation. Order matters because
        /// MatchesManaged compares it index by index. It is cleared only in RestoreSheetNavigation.
        /// </summary>
        private static readonly List<Selectable> ManagedSelectables = new List<Selectable>();

        /// <summary>
        /// Item being placed during slot selection. Its definition filters which slots count as
        /// targets in CollectTrinketSlots and CollectCombatSlots.
        /// </summary>
        private static PlayerInventoryItemBhv pendingItem;

        /// <summary>
        /// Only TRINKET or COMBAT is ever stored here. OnBeginItemSlotSelect returns before
        /// assigning for any other type.
        /// </summary>
        private static ItemType pendingItemType;

        /// <summary>
        /// Once set, this flag stays true. The step methods therefore also require
        /// CommonUiBhv.IsSelectingItemSlot before they act.
        /// </summary>
        private static bool slotSelectPending;

        /// <summary>
        /// The sheet whose navigation is currently overridden, or null after a restore.
        /// OnSheetClosed and OnInputDeviceChanged use it to restore only for the sheet that owns
        /// the override.
        /// </summary>
        private static CharacterSheetUiBhv activeSheet;

        /// <summary>
        /// Slot stepping is tried before tab focus, combat first and then trinket. Either step
        /// method returns true whenever slot selection of its type is active, even if nothing
        /// moved, so the generic tab path never runs during slot selection. force is passed to
        /// IsInputReady, where it skips the device check, and it is also passed on to the
        /// navigation helpers.
        /// </summary>
        public static bool FocusItemInSheet(NavigationDirection direction, bool force = false)
        {
            if (TryStepCombatSlot(direction, force)) return true;
            if (TryStepTrinketSlot(direction, force)) return true;
            CharacterSheetUiBhv value;
            if (!TryGetKeyboardSheet(out value)) return false;
            // In tooltip view the sheet's own items are not focused. The call returns false so the
            // caller can handle the input.
            if (value.InTooltipView)
            {
                ModLog.LogNotice(StringTable.Text505());
                return false;
            }

            var tabPanel = value.GetTabPanel(value.ActiveTab);
            if (tabPanel == null)
            {
                ModLog.LogWarning2(string.Format(StringTable.Text506(), value.ActiveTab));
                return false;
            }

            var list = CollectTabItems(value, tabPanel);
            if (list.Count == 0)
            {
                ModLog.LogNotice(string.Format(StringTable.Text507(), value.ActiveTab));
                return false;
            }

            // The label sent to the navigation helpers is the text plus the direction name. If
            // explicit navigation cannot be applied to every item, the method reports failure.
            if (!ApplySheetNavigation(value, list, StringTable.Text508() + direction, force)) return false;
            ModLog.LogNotice(string.Format(StringTable.Text509(), direction, value.ActiveTab, list.Count));
            return true;
        }

        /// <summary>
        /// Sets focus to the active tab of a sheet only when all of these hold: input is on MOUSE,
        /// the sheet is the topmost screen, its UiScreenBhv has finished animating in, and it is
        /// not in tooltip view. Failures that go through ReportFailure also speak a message through
        /// the screen reader. Notices and the silent not-on-top case do not. Returns true when
        /// focus is already inside the tab or has just been placed there.
        /// </summary>
        public static bool FocusSheet(CharacterSheetUiBhv sheet, string reason, bool reselect = false)
        {
            if (sheet == null)
            {
                ReportFailure(StringTable.Text510() + reason);
                return false;
            }

            // Returns false without any log when this sheet is not the topmost one, so a sheet
            // hidden under another screen is left alone.
            if (!IsInputReady(false) || !TryGetTopSheet(out var value) || value != sheet) return false;
            var component = sheet.GetComponent<UiScreenBhv>();
            if (component == null)
            {
                ReportFailure(StringTable.Text511() + reason);
                return false;
            }

            // Selecting while the screen is still animating is skipped. A later call, for example
            // from a device change, can retry.
            if (component.ScreenState != UiScreenState.ANIMATED_IN)
            {
                ModLog.LogNotice(string.Format(StringTable.Text512(), reason, component.ScreenState));
                return false;
            }

            if (sheet.InTooltipView)
            {
                ModLog.LogNotice(StringTable.Text513() + reason);
                return false;
            }

            var tabPanel = sheet.GetTabPanel(sheet.ActiveTab);
            if (tabPanel == null)
            {
                ReportFailure(string.Format(StringTable.Text514(), reason, sheet.ActiveTab));
                return false;
            }

            var list = CollectTabItems(sheet, tabPanel);
            if (list.Count == 0)
            {
                ReportFailure(string.Format(StringTable.Text515(), reason, sheet.ActiveTab));
                return false;
            }

            if (!ApplySheetNavigation(sheet, list, StringTable.Text516() + reason, false))
            {
                ReportFailure(string.Format(StringTable.Text517(), reason, sheet.ActiveTab));
                return false;
            }

            var currentEventSystem = EventSystem.current;
            if (currentEventSystem == null)
            {
                ReportFailure(string.Format(StringTable.Text518(), reason, sheet.ActiveTab));
                return false;
            }

            // A selection on an item, or on any child of one, counts as already focused, so the
            // user's place is kept unless reselect is set.
            if (!reselect && IndexOfContaining(list, currentEventSystem.currentSelectedGameObject) >= 0)
            {
                ModLog.LogNotice(string.Format(StringTable.Text519(), reason, sheet.ActiveTab));
                return true;
            }

            // CollectTabItems puts the tab's typed components first. On the COMBAT tab, for
            // example, this is the first usable skill button.
            var gameObject = list[0];
            // EventSystem.SetSelectedGameObject does nothing when the object is already selected.
            // Clearing first makes the selection events fire again for the same object.
            if (reselect && currentEventSystem.currentSelectedGameObject == gameObject)
                currentEventSystem.SetSelectedGameObject(null);
            currentEventSystem.SetSelectedGameObject(gameObject);
            ModLog.LogNotice(string.Format(StringTable.Text520(), reason, sheet.ActiveTab, Describe(gameObject.transform)));
            return true;
        }

        /// <summary>
        /// Restores navigation only when the closing sheet is the one whose navigation was
        /// overridden. Closing any other sheet leaves the current override in place.
        /// </summary>
        public static void OnSheetClosed(CharacterSheetUiBhv sheet)
        {
            if (sheet != null && activeSheet == sheet) RestoreSheetNavigation(StringTable.Text521());
        }

        /// <summary>
        /// Any device other than MOUSE gives the original navigation back to the sheet. Switching
        /// to MOUSE focuses the sheet but keeps an existing selection inside the tab.
        /// </summary>
        public static void OnInputDeviceChanged(CharacterSheetUiBhv sheet, EventActiveInputDeviceChanged deviceEvent)
        {
            if (sheet == null || deviceEvent == null) return;
            if (deviceEvent.m_inputDevice != InputSystemBhv.InputDevice.MOUSE)
            {
                if (activeSheet == sheet)
                    RestoreSheetNavigation(StringTable.Text522());
                return;
            }

            FocusSheet(sheet, StringTable.Text523(), false);
        }

        /// <summary>
        /// Records the pending item and type before the null check on the container, so stepping
        /// can still work when no container is given. Focus moves straight to a slot only when the
        /// container holds a slot component of the matching kind. Inactive children are included in
        /// that search.
        /// </summary>
        public static void OnBeginItemSlotSelect(InventoryItemContainerBhv container, EventBeginInventoryItemSlotSelect selectEvent)
        {
            if (selectEvent == null || selectEvent.m_itemType != ItemType.TRINKET && selectEvent.m_itemType != ItemType.COMBAT) return;
            pendingItem = selectEvent.m_inventoryItem;
            pendingItemType = selectEvent.m_itemType;
            slotSelectPending = true;
            if (container == null) return;
            if (selectEvent.m_itemType == ItemType.COMBAT &&
                container.GetComponentInChildren<CombatInventoryItemBhv>(true) != null)
            {
                FocusEditableCombatSlot(StringTable.Text524(), false);
                return;
            }

            if (selectEvent.m_itemType == ItemType.TRINKET &&
                container.GetComponentInChildren<TrinketInventoryItemBhv>(true) != null)
                FocusEditableTrinketSlot(StringTable.Text524(), false);
        }

        /// <summary>
        /// Tries only the trinket slot path, and only while CommonUiBhv reports that an item slot
        /// selection is in progress.
        /// </summary>
        public static void FocusActiveSheet(string reason)
        {
            FocusEditableTrinketSlot(reason, true);
        }

        /// <summary>
        /// True only when the character sheet is on top or LoadoutAnnouncer.IsActive is set, and
        /// the InputSystemBhv singleton exists with MOUSE as the active device.
        /// </summary>
        public static bool IsKeyboardInputActive()
        {
            if (IsCharacterSheetOnTop() || LoadoutAnnouncer.IsActive)
                if (SingletonMonoBehaviour<InputSystemBhv>.HasInstance())
                    return SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice ==
                           InputSystemBhv.InputDevice.MOUSE;
            return false;
        }

        public static bool IsCharacterSheetOnTop()
        {
            return TryGetTopSheet(out _);
        }

        /// <summary>
        /// Same device rule as IsInputReady(false). It also returns the topmost active character
        /// sheet.
        /// </summary>
        private static bool TryGetKeyboardSheet(out CharacterSheetUiBhv sheet)
        {
            sheet = null;
            if (!SingletonMonoBehaviour<InputSystemBhv>.HasInstance() ||
                SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice !=
                InputSystemBhv.InputDevice.MOUSE) return false;
            return TryGetTopSheet(out sheet);
        }

        /// <summary>
        /// Returns false only when trinket slot selection is not in progress. Once it is, every
        /// path returns true, so the direction is consumed even when no move happens. Navigation
        /// among the slots is rewired horizontally on every call. Up and Down are ignored.
        /// </summary>
        private static bool TryStepTrinketSlot(NavigationDirection direction, bool force)
        {
            if (slotSelectPending && pendingItemType == ItemType.TRINKET && IsInputReady(force) && SingletonMonoBehaviour<CommonUiBhv>.HasInstance() &&
                SingletonMonoBehaviour<CommonUiBhv>.Instance.IsSelectingItemSlot)
            {
                if (!TryGetTopSheet(out var value))
                {
                    ModLog.LogNotice(StringTable.Text525());
                    return true;
                }

                var list = CollectTrinketSlots(value);
                if (list.Count == 0)
                {
                    ModLog.LogNotice(StringTable.Text526());
                    return true;
                }

                SelectableNavigation.SetHorizontalExplicitNavigation(list, StringTable.Text527(), force);
                if (IsVertical(direction))
                {
                    ModLog.LogLabeled(StringTable.Text528(), string.Format(StringTable.Text529(), direction));
                    return true;
                }

                if (EventSystem.current == null)
                {
                    ModLog.LogWarning2(StringTable.Text530());
                    return true;
                }

                // The index is -1 when nothing inside the slot list is selected. TryGetStep then
                // jumps to an end of the list instead of stepping.
                int num = IndexOfContaining(list, EventSystem.current.currentSelectedGameObject);
                if (!TryGetTrinketStep(list.Count, num, direction, out var index))
                {
                    ModLog.LogLabeled(StringTable.Text528(), string.Format(StringTable.Text531(), direction, num, list.Count));
                    return true;
                }

                var selectable = list[index];
                EventSystem.current.SetSelectedGameObject(selectable.gameObject);
                ModLog.LogNotice(string.Format(StringTable.Text532(), direction, Describe(selectable.transform)));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Works like TryStepTrinketSlot but over combat slots, with one extra case for a single
        /// slot.
        /// </summary>
        private static bool TryStepCombatSlot(NavigationDirection direction, bool force)
        {
            if (slotSelectPending && pendingItemType == ItemType.COMBAT && IsInputReady(force) && SingletonMonoBehaviour<CommonUiBhv>.HasInstance() &&
                SingletonMonoBehaviour<CommonUiBhv>.Instance.IsSelectingItemSlot)
            {
                if (!TryGetTopSheet(out var value))
                {
                    ModLog.LogNotice(StringTable.Text533());
                    return true;
                }

                var list = CollectCombatSlots(value);
                if (list.Count == 0)
                {
                    ModLog.LogNotice(StringTable.Text534());
                    return true;
                }

                SelectableNavigation.SetHorizontalExplicitNavigation(list, StringTable.Text535(), force);
                if (IsVertical(direction))
                {
                    ModLog.LogLabeled(StringTable.Text528(), string.Format(StringTable.Text536(), direction));
                    return true;
                }

                if (EventSystem.current == null)
                {
                    ModLog.LogWarning2(StringTable.Text537());
                    return true;
                }

                int num = IndexOfContaining(list, EventSystem.current.currentSelectedGameObject);
                // With exactly one slot and that slot already selected there is nowhere to move,
                // so the narrator announces the slot again instead of staying silent.
                if (list.Count == 1 && num == 0)
                {
                    CharacterSheetNarrator.AnnounceCombatItemSelected(list[0].GetComponent<CombatInventoryItemBhv>());
                    ModLog.LogLabeled(StringTable.Text528(), string.Format(StringTable.Text538(), direction, num, list.Count));
                    return true;
                }

                if (!TryGetCombatStep(list.Count, num, direction, out var index))
                {
                    ModLog.LogLabeled(StringTable.Text528(), string.Format(StringTable.Text539(), direction, num, list.Count));
                    return true;
                }

                var selectable = list[index];
                EventSystem.current.SetSelectedGameObject(selectable.gameObject);
                ModLog.LogNotice(string.Format(StringTable.Text540(), direction, Describe(selectable.transform)));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Requires MOUSE input and CommonUiBhv reporting the sheet active with an editable
        /// inventory. With requireSlotSelect set, a slot selection must also be in progress.
        /// Horizontal navigation is applied to the accepting slots, and then the first empty slot
        /// is selected, or the first slot if none is empty.
        /// </summary>
        private static bool FocusEditableTrinketSlot(string reason, bool requireSlotSelect)
        {
            if (!IsInputReady(false) || !SingletonMonoBehaviour<CommonUiBhv>.HasInstance() ||
                !SingletonMonoBehaviour<CommonUiBhv>.Instance.IsCharacterSheetActiveAndInventoryEditable)
                return false;
            if (requireSlotSelect && !SingletonMonoBehaviour<CommonUiBhv>.Instance.IsSelectingItemSlot) return false;
            if (!TryGetTopSheet(out var value))
            {
                ModLog.LogNotice(StringTable.Text541() + reason);
                return false;
            }

            var list = CollectTrinketSlots(value);
            if (list.Count == 0)
            {
                ModLog.LogNotice(StringTable.Text542() + reason);
                return false;
            }

            SelectableNavigation.SetHorizontalExplicitNavigation(list, StringTable.Text543() + reason, false);
            if (EventSystem.current == null)
            {
                ModLog.LogWarning2(StringTable.Text544() + reason);
                return false;
            }

            var selectable = PickTrinketSlot(list);
            EventSystem.current.SetSelectedGameObject(selectable.gameObject);
            ModLog.LogNotice(StringTable.Text545() + reason + StringTable.CachedText261() + Describe(selectable.transform));
            return true;
        }

        /// <summary>
        /// Combat-slot twin of FocusEditableTrinketSlot. It uses the same rules over
        /// CollectCombatSlots and PickCombatSlot.
        /// </summary>
        private static bool FocusEditableCombatSlot(string reason, bool requireSlotSelect)
        {
            if (!IsInputReady(false) || !SingletonMonoBehaviour<CommonUiBhv>.HasInstance() ||
                !SingletonMonoBehaviour<CommonUiBhv>.Instance.IsCharacterSheetActiveAndInventoryEditable)
                return false;
            if (requireSlotSelect && !SingletonMonoBehaviour<CommonUiBhv>.Instance.IsSelectingItemSlot) return false;
            if (!TryGetTopSheet(out var value))
            {
                ModLog.LogNotice(StringTable.Text546() + reason);
                return false;
            }

            var list = CollectCombatSlots(value);
            if (list.Count == 0)
            {
                ModLog.LogNotice(StringTable.Text547() + reason);
                return false;
            }

            SelectableNavigation.SetHorizontalExplicitNavigation(list, StringTable.Text548() + reason, false);
            if (EventSystem.current == null)
            {
                ModLog.LogWarning2(StringTable.Text549() + reason);
                return false;
            }

            var selectable = PickCombatSlot(list);
            EventSystem.current.SetSelectedGameObject(selectable.gameObject);
            ModLog.LogNotice(StringTable.Text550() + reason + StringTable.CachedText261() + Describe(selectable.transform));
            return true;
        }

        /// <summary>
        /// The topmost ScreenStackBhv screen must carry CharacterSheetUiBhv and be active in the
        /// hierarchy. sheet can stay non-null when the method returns false because that object is
        /// inactive. Callers only rely on it after a true result.
        /// </summary>
        private static bool TryGetTopSheet(out CharacterSheetUiBhv sheet)
        {
            sheet = null;
            if (!SingletonMonoBehaviour<ScreenStackBhv>.HasInstance()) return false;
            var topMostScreenInstance = SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostScreenInstance();
            if (topMostScreenInstance == null || topMostScreenInstance.m_screenObj == null) return false;
            sheet = topMostScreenInstance.m_screenObj.GetComponent<CharacterSheetUiBhv>();
            return sheet != null && sheet.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Walks every trinket container, including inactive ones, and then keeps only active,
        /// usable slots. When a valid pending item exists, a slot must also accept its definition.
        /// With no valid pending item, every usable slot is kept. The order follows the
        /// GetComponentsInChildren hierarchy order, and that order defines left and right when
        /// stepping.
        /// </summary>
        private static List<Selectable> CollectTrinketSlots(CharacterSheetUiBhv sheet)
        {
            var list = new List<Selectable>();
            if (sheet == null) return list;
            ItemDefinition itemDefinition = GetPendingItemDefinition();
            foreach (var component in sheet.GetComponentsInChildren<TrinketInventoryItemContainerBhv>(true))
            {
                if (component == null || !component.gameObject.activeInHierarchy) continue;
                foreach (var component2 in component.GetComponentsInChildren<TrinketInventoryItemBhv>(true))
                {
                    if (component2 == null || !component2.gameObject.activeInHierarchy) continue;
                    var component3 = component2.GetComponent<Selectable>();
                    if (!IsUsable(component3)) continue;
                    if (itemDefinition != null && !component2.AcceptsItem(itemDefinition)) continue;
                    AddUnique(list, component3);
                }
            }

            return list;
        }

        /// <summary>
        /// Same filtering as CollectTrinketSlots, but over CombatInventoryItemBhv components found
        /// directly under the sheet.
        /// </summary>
        private static List<Selectable> CollectCombatSlots(CharacterSheetUiBhv sheet)
        {
            var list = new List<Selectable>();
            if (sheet == null) return list;
            ItemDefinition itemDefinition = GetPendingItemDefinition();
            foreach (var component in sheet.GetComponentsInChildren<CombatInventoryItemBhv>(true))
            {
                if (component == null || !component.gameObject.activeInHierarchy) continue;
                var component2 = component.GetComponent<Selectable>();
                if (!IsUsable(component2)) continue;
                if (itemDefinition != null && !component.AcceptsItem(itemDefinition)) continue;
                AddUnique(list, component2);
            }

            return list;
        }

        /// <summary>
        /// Returns null when no item is pending or its Item fails ItemUtils.IsValid. The collectors
        /// then skip the AcceptsItem filter.
        /// </summary>
        private static ItemDefinition GetPendingItemDefinition()
        {
            if (!ItemUtils.IsValid(pendingItem != null ? ((InventoryItemBhv)pendingItem).Item : null)) return null;
            return ((InventoryItemBhv)pendingItem).Item.GetItemDefinition();
        }

        /// <summary>
        /// Does nothing when the same sheet is managed with the same ordered list and its
        /// navigation is still intact, so repeated calls do not rewire. Otherwise the previous
        /// override is restored first, so SavedNavigation never holds entries from two lists. If
        /// ApplyExplicitNavigation reports fewer selectables than the list holds, the partial
        /// change is rolled back and false is returned, leaving activeSheet null and
        /// ManagedSelectables empty.
        /// </summary>
        private static bool ApplySheetNavigation(CharacterSheetUiBhv sheet, IList<GameObject> items, string label, bool force)
        {
            var list = ToSelectables(items);
            if (list.Count == 0) return false;
            if (activeSheet == sheet && MatchesManaged(list) && IsManagedNavigationIntact()) return true;
            RestoreSheetNavigation(StringTable.Text551() + label);
            if (SelectableNavigation.ApplyExplicitNavigation(list, SavedNavigation, StringTable.Text552() + label, force) != list.Count)
            {
                SelectableNavigation.RestoreNavigation(SavedNavigation, StringTable.Text553() + label);
                return false;
            }

            activeSheet = sheet;
            ManagedSelectables.AddRange(list);
            return true;
        }

        /// <summary>
        /// Keeps the input order but drops null objects, objects without a usable Selectable, and
        /// duplicates.
        /// </summary>
        private static List<Selectable> ToSelectables(IList<GameObject> items)
        {
            var list = new List<Selectable>();
            for (int i = 0; i < items.Count; i++)
            {
                var gameObject = items[i];
                Selectable component = gameObject != null ? gameObject.GetComponent<Selectable>() : null;
                if (!IsUsable(component)) continue;
                if (list.Contains(component)) continue;
                list.Add(component);
            }

            return list;
        }

        /// <summary>
        /// The comparison is order-sensitive. The same members in a different order count as a
        /// mismatch and cause a rewire.
        /// </summary>
        private static bool MatchesManaged(IList<Selectable> selectables)
        {
            if (selectables.Count != ManagedSelectables.Count) return false;
            for (int i = 0; i < selectables.Count; i++)
                if (selectables[i] != ManagedSelectables[i])
                    return false;
            return true;
        }

        /// <summary>
        /// The override counts as intact only if every managed selectable is still usable, still in
        /// Explicit mode, and each of its four neighbours is null or another managed selectable. A
        /// neighbour outside the set means something else changed the navigation, so the caller
        /// reapplies it.
        /// </summary>
        private static bool IsManagedNavigationIntact()
        {
            HashSet<Selectable> hashSet = new HashSet<Selectable>(ManagedSelectables);
            for (int i = 0; i < ManagedSelectables.Count; i++)
            {
                Selectable selectable = ManagedSelectables[i];
                if (!IsUsable(selectable)) return false;
                Navigation navigation = selectable.navigation;
                if (navigation.mode != Navigation.Mode.Explicit) return false;
                if (!IsInSetOrNull(hashSet, navigation.selectOnLeft) ||
                    !IsInSetOrNull(hashSet, navigation.selectOnUp) ||
                    !IsInSetOrNull(hashSet, navigation.selectOnRight) ||
                    !IsInSetOrNull(hashSet, navigation.selectOnDown)) return false;
            }

            return true;
        }

        private static bool IsInSetOrNull(ISet<Selectable> set, Selectable target)
        {
            return target == null || set.Contains(target);
        }

        /// <summary>
        /// Always clears the managed list and activeSheet, even when nothing was saved.
        /// </summary>
        private static void RestoreSheetNavigation(string reason)
        {
            SelectableNavigation.RestoreNavigation(SavedNavigation, StringTable.Text552() + reason);
            ManagedSelectables.Clear();
            activeSheet = null;
        }

        /// <summary>
        /// The tab's typed components are added first, in a fixed order per tab. On COMBAT that
        /// order is skill buttons, then combat slots, then trinket slots. Every other usable
        /// Selectable under the panel follows, and AddUnique keeps each object once. For example, a
        /// skill button that is also a plain Selectable appears once, in the first pass. Tabs not
        /// named here get only the generic pass.
        /// </summary>
        private static List<GameObject> CollectTabItems(CharacterSheetUiBhv sheet, GameObject tabPanel)
        {
            var list = new List<GameObject>();
            if (sheet.ActiveTab == CharacterSheetUiBhv.Tab.COMBAT)
            {
                AddMatching(tabPanel, list, (Assets.Code.UI.CharacterSheetSkillButtonBhv q) => IsUsable(q));
                AddMatching(tabPanel, list, (CombatInventoryItemBhv q) => IsUsable(q));
                AddMatching(tabPanel, list, (TrinketInventoryItemBhv q) => IsUsable(q));
            }
            else if (sheet.ActiveTab == CharacterSheetUiBhv.Tab.RELATIONSHIPS)
                AddMatching(tabPanel, list, (Assets.Code.UI.CharacterSheetRelationshipActorUiBhv q) => IsUsable(q));
            else if (sheet.ActiveTab == CharacterSheetUiBhv.Tab.COSMETICS)
                AddMatching(tabPanel, list, (Assets.Code.UI.CharacterSheetCosmeticButtonBhv q) => IsUsable(q));

            foreach (var component in tabPanel.GetComponentsInChildren<UnityEngine.UI.Selectable>(true))
                if (IsUsable(component))
                    AddUnique(list, component.gameObject);
            return list;
        }

        /// <summary>
        /// Adds the GameObject of each non-null T under root, including inactive ones, that passes
        /// the predicate. Duplicates are skipped.
        /// </summary>
        private static void AddMatching<T>(GameObject root, List<GameObject> items, Func<T, bool> predicate) where T : Component
        {
            foreach (T component in root.GetComponentsInChildren<T>(true))
            {
                if (component == null) continue;
                if (predicate(component)) AddUnique(items, component.gameObject);
            }
        }

        /// <summary>
        /// Skill buttons must also report GetIsValid(), in addition to the checks applied to any
        /// component.
        /// </summary>
        private static bool IsUsable(Assets.Code.UI.CharacterSheetSkillButtonBhv button)
        {
            return button != null && button.gameObject.activeInHierarchy && button.GetIsValid() &&
                   IsUsable(button.GetComponent<UnityEngine.UI.Selectable>());
        }

        /// <summary>
        /// Requires the component's object to be active and to carry a usable Selectable on the
        /// same GameObject.
        /// </summary>
        private static bool IsUsable(Component component)
        {
            return component != null && component.gameObject.activeInHierarchy && IsUsable(component.GetComponent<UnityEngine.UI.Selectable>());
        }

        /// <summary>
        /// Usable means active in the hierarchy, enabled, and interactable.
        /// </summary>
        private static bool IsUsable(UnityEngine.UI.Selectable selectable)
        {
            return selectable != null && selectable.gameObject.activeInHierarchy && selectable.enabled && selectable.IsInteractable();
        }

        /// <summary>
        /// ignoreDevice skips only the MOUSE check. The InputSystemBhv singleton must still exist.
        /// </summary>
        private static bool IsInputReady(bool ignoreDevice = false)
        {
            return SingletonMonoBehaviour<InputSystemBhv>.HasInstance() &&
                   (ignoreDevice || SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice ==
                       InputSystemBhv.InputDevice.MOUSE);
        }

        private static bool IsVertical(NavigationDirection direction)
        {
            return direction == NavigationDirection.Up || direction == NavigationDirection.Down;
        }

        /// <summary>
        /// Null is ignored, and an object already in the list is not added again. The linear scan
        /// keeps insertion order.
        /// </summary>
        private static void AddUnique(List<GameObject> items, GameObject item)
        {
            if (item == null) return;
            for (int i = 0; i < items.Count; i++)
                if (items[i] == item)
                    return;
            items.Add(item);
        }

        private static void AddUnique(List<Selectable> items, Selectable item)
        {
            if (item == null) return;
            for (int i = 0; i < items.Count; i++)
                if (items[i] == item)
                    return;
            items.Add(item);
        }

        /// <summary>
        /// A match occurs when target is the item itself or any descendant of it, so a selected
        /// child inside an item counts as that item. Returns the first matching index, or -1 for a
        /// null target or no match.
        /// </summary>
        private static int IndexOfContaining(List<GameObject> items, GameObject target)
        {
            if (target == null) return -1;
            for (int i = 0; i < items.Count; i++)
            {
                Transform transform = items[i].transform;
                if (target.transform == transform || target.transform.IsChildOf(transform)) return i;
            }

            return -1;
        }

        /// <summary>
        /// Selectable-list twin of the overload above, with the same containment rule and the same
        /// -1 result.
        /// </summary>
        private static int IndexOfContaining(List<Selectable> items, GameObject target)
        {
            if (target == null) return -1;
            for (int i = 0; i < items.Count; i++)
            {
                Transform transform = items[i].transform;
                if (target.transform == transform || target.transform.IsChildOf(transform)) return i;
            }

            return -1;
        }

        /// <summary>
        /// Prefers the first slot whose Item fails ItemUtils.IsValid, that is, an empty slot.
        /// Otherwise it falls back to the first slot. Callers pass only non-empty lists.
        /// </summary>
        private static Selectable PickTrinketSlot(List<Selectable> slots)
        {
            for (int i = 0; i < slots.Count; i++)
            {
                TrinketInventoryItemBhv component = slots[i].GetComponent<TrinketInventoryItemBhv>();
                if (component != null && !ItemUtils.IsValid(component.Item)) return slots[i];
            }

            return slots[0];
        }

        /// <summary>
        /// Combat version of PickTrinketSlot, with the same rule of first empty slot, otherwise the
        /// first slot.
        /// </summary>
        private static Selectable PickCombatSlot(List<Selectable> slots)
        {
            for (int i = 0; i < slots.Count; i++)
            {
                CombatInventoryItemBhv component = slots[i].GetComponent<CombatInventoryItemBhv>();
                if (component != null && !ItemUtils.IsValid(component.Item)) return slots[i];
            }

            return slots[0];
        }

        private static bool TryGetTrinketStep(int count, int current, NavigationDirection direction, out int index)
        {
            return TryGetStep(count, current, direction, out index);
        }

        private static bool TryGetCombatStep(int count, int current, NavigationDirection direction, out int index)
        {
            return TryGetStep(count, current, direction, out index);
        }

        /// <summary>
        /// There is no wrap-around. With 3 slots, current 1 and Right the result is 2. Right from 2
        /// gives 3, which is out of range, so the method returns false. With nothing selected
        /// (current -1), Left picks 2 and Right picks 0. A count of 0 always fails.
        /// </summary>
        private static bool TryGetStep(int count, int current, NavigationDirection direction, out int index)
        {
            index = -1;
            if (count <= 0) return false;
            if (current < 0)
            {
                index = IsBackward(direction) ? count - 1 : 0;
                return true;
            }

            int num = IsBackward(direction) ? -1 : 1;
            int num2 = current + num;
            if (num2 < 0 || num2 >= count) return false;
            index = num2;
            return true;
        }

        /// <summary>
        /// Left and Up step backward. The slot callers drop Up and Down first, so in practice only
        /// Left moves back.
        /// </summary>
        private static bool IsBackward(NavigationDirection direction)
        {
            return direction == NavigationDirection.Left || direction == NavigationDirection.Up;
        }

        /// <summary>
        /// Logs a warning and also speaks a localized message through the screen reader, so the
        /// user hears that focusing failed.
        /// </summary>
        private static void ReportFailure(string message)
        {
            ModLog.LogWarning2(StringTable.Text554() + message);
            Dd2Accessibility.Services.ScreenReaderService.Say(Dd2Accessibility.Localization.Loc.Get(StringTable.Text476()));
        }

        /// <summary>
        /// Returns the hierarchy path of the transform, which is used only in log messages.
        /// </summary>
        private static string Describe(Transform transform)
        {
            return TransformPaths.GetPath(transform);
        }
    }
}
