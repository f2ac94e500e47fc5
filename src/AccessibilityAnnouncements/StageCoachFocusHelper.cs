/*
 * Moves gamepad focus among the Stage Coach upgrade controls and runs tab switches through
 * reflected members of StageCoachConfigUiBhv. FocusConfigScreen records the screen in
 * _activePurchaseSurface. ChangeTab later reads that screen through GetActiveInstance, and
 * ReleaseConfigScreen clears it, so an open must come before any tab change. Each focus path
 * gathers interactable Selectables under a component, links them with SetCircularNavigation and
 * selects a preferred one. FocusUpgradeSlot narrows the targets to slots that accept the item
 * stored in _selectedUpgradeItem. OnInputPerformed first speaks the purchase status read from the
 * screen's data context, then prefers purchase buttons over upgrade items.
 */
using App.Text;
using Assets.Code.Data;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.UI;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Diagnostics;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using HarmonyLib;
using KingdomAccessibility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AccessibilityAnnouncements
{
    //
    // Focuses the Stage Coach upgrade controls when the configuration screen opens, when an upgrade slot is selected
    // and after a purchase action, and switches between the screen's tabs.
    //
    internal static class StageCoachFocusHelper
    {
        /// <summary>
        /// Reflection handles are resolved once, when the class initializes. Any of them may be
        /// null if the member is not found; ChangeTab checks for that up front, and GetField
        /// reports it with a warning on each read.
        /// </summary>
        private static readonly FieldInfo _dataContextObjectField = AccessTools.Field(
            typeof(StageCoachConfigUiBhv), StringTable.CachedText134());
        private static readonly FieldInfo _dataValuesField = AccessTools.Field(typeof(DataContextBhv), StringTable.CachedText246());
        private static readonly FieldInfo _tabGroupField = AccessTools.Field(typeof(StageCoachConfigUiBhv), StringTable.TabGroupFieldName());
        private static readonly MethodInfo _changeTabMethod = AccessTools.Method(typeof(StageCoachConfigUiBhv), StringTable.TabChangedMethodName());
        private static readonly MethodInfo _triggerTabAnimationMethod = AccessTools.Method(typeof(StageCoachConfigUiBhv), StringTable.TabAnimationMethodName());
        /// <summary>
        /// Shared by FocusConfigScreen, ReleaseConfigScreen and ChangeTab. GetActiveInstance drops
        /// it once its object is destroyed or inactive.
        /// </summary>
        private static StageCoachConfigUiBhv _activePurchaseSurface;
        /// <summary>
        /// Holds the item from the latest upgrade slot select event. It stays set even when
        /// FocusUpgradeSlot returns early, and it is read only through GetSelectedItemDefinition.
        /// </summary>
        private static PlayerInventoryItemBhv _selectedUpgradeItem;

        public static void FocusConfigScreen(StageCoachConfigUiBhv bhv)
        {
            // Recorded before the availability check, so the screen is tracked even when the
            // gamepad is not the active device at open, and ChangeTab can still find it after a
            // later device switch.
            _activePurchaseSurface = bhv;

            if (!IsAvailable(bhv))
            {
                return;
            }

            // A null definition turns off the compatibility filter, so every interactable upgrade
            // item under the screen becomes a target.
            List<Selectable> targets = GetUpgradeTargets(bhv, null);

            if (targets.Count == 0)
            {
                ModLog.LogNotice(StringTable.NoUpgradeTargetsText());

                return;
            }

            SelectableNavigation.SetCircularNavigation(targets, StringTable.UpgradesHeaderText(), false);

            EventSystem eventSystem = EventSystem.current;

            if (eventSystem == null)
            {
                ModLog.LogWarning2(StringTable.NoEventSystemText());

                return;
            }

            // Keep Unity's current selection if the player already moved before the open event was handled.
            if (Contains(eventSystem.currentSelectedGameObject, targets))
            {
                return;
            }

            // Targets is known to be non-empty here, which GetUnequippedTarget needs because it
            // falls back to targets[0].
            Selectable fallbackTarget = GetUnequippedTarget(targets);
            eventSystem.SetSelectedGameObject(fallbackTarget.gameObject);
            ModLog.LogNotice(StringTable.FocusFirstUpgradeText() + GetHierarchyPath(fallbackTarget.transform));
        }

        public static void ReleaseConfigScreen(StageCoachConfigUiBhv bhv)
        {
            // Compared by instance, so a release for an older screen does not clear a newer one
            // recorded by FocusConfigScreen.
            if (_activePurchaseSurface == bhv)
            {
                _activePurchaseSurface = null;
            }
        }

        public static bool ChangeTab(TabDirection direction)
        {
            // Uses the screen recorded by FocusConfigScreen. This is null after a release or once
            // the screen object is inactive, and IsAvailable then returns false.
            StageCoachConfigUiBhv bhv = GetActiveInstance();

            if (!IsAvailable(bhv))
            {
                return false;
            }

            // All three reflected members are needed. Checking them here avoids a
            // NullReferenceException on GetValue or Invoke, and reports the direction that could
            // not be applied.
            if (_tabGroupField == null || _changeTabMethod == null || _triggerTabAnimationMethod == null)
            {
                ModLog.LogError2(string.Format(StringTable.TabReflectionMissingFormat(), direction));

                return false;
            }

            try
            {
                TabGroupBhv tabGroup = _tabGroupField.GetValue(bhv) as TabGroupBhv;

                if (tabGroup == null)
                {
                    ModLog.LogWarning2(StringTable.TabGroupMissingText());

                    return false;
                }

                // Any direction other than Previous moves to the next tab.
                if (direction == TabDirection.Previous)
                {
                    tabGroup.SetPrevTabActive();
                }
                else
                {
                    tabGroup.SetNextTabActive();
                }

                // Runs after the tab group has switched, so the screen's own tab handler and
                // animation act on the newly active tab.
                _changeTabMethod.Invoke(bhv, null);
                _triggerTabAnimationMethod.Invoke(bhv, null);

                // Send the player back to the ordered menu.
                InputActionDelegateValues controlAction = new InputActionDelegateValues(true, false, false, 1f, StringTable.CachedText350());
                // OnInputPerformed returns at once unless the values report performed, so this
                // refocus and status announcement rely on the constructed values carrying that
                // flag. It needs only IsOpenMenu, which IsAvailable has already passed.
                OnInputPerformed(bhv, controlAction);
                ModLog.LogLabeled(direction == TabDirection.Previous ? StringTable.PreviousTabLabel() : StringTable.NextTabLabel(), string.Format(StringTable.TabChangedFormat(), direction));

                return true;
            }
            catch (Exception ex)
            {
                // Exceptions thrown inside the invoked handlers arrive wrapped in
                // TargetInvocationException. All of them are logged, and the switch is reported as
                // failed.
                ModLog.LogError2(string.Format(StringTable.TabChangeFailedFormat(), direction, ex));

                return false;
            }
        }

        public static void FocusUpgradeSlot(InventoryItemContainerStageCoachUpgradeBhv container, EventBeginInventoryItemSlotSelect slotSelectEvent)
        {
            // Only events for stage coach upgrade items that carry an inventory item are handled;
            // other item types pass through untouched.
            if (container == null || slotSelectEvent == null || slotSelectEvent.m_itemType != ItemType.STAGE_COACH_UPGRADE
                || slotSelectEvent.m_inventoryItem == null)
            {
                return;
            }

            // Stored before the slot-type check, so GetSelectedItemDefinition reads this event's
            // item.
            _selectedUpgradeItem = slotSelectEvent.m_inventoryItem;
            ItemDefinition selectedDefinition = GetSelectedItemDefinition();

            // An item with no valid definition, or one meant for a different slot type, leaves
            // focus alone for this container.
            if (selectedDefinition == null || selectedDefinition.m_slot != container.SlotType)
            {
                return;
            }

            // The screen is looked up among the container's parents, including inactive ones.
            // IsAvailable still requires it to be active, editable and driven by a gamepad.
            if (!IsAvailable(container.GetComponentInParent<StageCoachConfigUiBhv>(true)))
            {
                return;
            }

            // Targets come only from this container and are filtered by AcceptsItem, so focus
            // cannot land on a slot that would reject the selected item.
            List<Selectable> targets = GetUpgradeTargets(container, selectedDefinition);

            if (targets.Count == 0)
            {
                ModLog.LogNotice(StringTable.NoCompatibleSlotTargetsText() + container.SlotType.GetName());

                return;
            }

            SelectableNavigation.SetCircularNavigation(targets, StringTable.SlotTargetsHeaderText(), false);

            if (EventSystem.current == null)
            {
                ModLog.LogWarning2(StringTable.SlotNoEventSystemText());

                return;
            }

            // Unlike the open and purchase paths, this path does not keep an existing selection.
            // Focus always moves to the first empty compatible slot, or to the first compatible
            // slot if all of them are filled.
            Selectable fallbackTarget = GetUnequippedTarget(targets);
            EventSystem.current.SetSelectedGameObject(fallbackTarget.gameObject);
            ModLog.LogNotice(StringTable.SlotFocusedText() + container.SlotType.GetName() + StringTable.CachedText261() + GetHierarchyPath(fallbackTarget.transform));
        }

        public static void OnInputPerformed(StageCoachConfigUiBhv bhv, InputActionDelegateValues values)
        {
            // Uses IsOpenMenu rather than IsAvailable, so the status announcement and refocus
            // happen whatever input device is active. Phases of the action that are not performed
            // are ignored.
            if (!values.m_performed || !IsOpenMenu(bhv))
            {
                return;
            }

            string status = GetPurchaseStatus(bhv);

            // ReadText returns an empty string when the data context, its values or the status key
            // is missing. That case ends up here as a warning, and nothing is spoken.
            if (string.IsNullOrWhiteSpace(status))
            {
                ModLog.LogWarning2(StringTable.EmptyPurchaseStatusText());
            }
            else
            {
                ModLog.LogNotice(StringTable.PurchaseResultText() + TextSanitizer.ForLog(status) + StringTable.CachedText252());
                ScreenReaderService.Say(status);
            }

            // Purchase buttons take priority. Focus falls back to the upgrade items only when no
            // button is active and interactable.
            List<Selectable> targets = GetEmptyUpgradeTargets(bhv);
            string targetHeader = StringTable.PurchaseButtonsHeaderText();
            bool emptySlotFocus = targets.Count > 0;

            if (!emptySlotFocus)
            {
                targets = GetUpgradeTargets(bhv, null);
                targetHeader = StringTable.UpgradeItemsHeaderText();
            }

            if (targets.Count == 0)
            {
                ModLog.LogNotice(StringTable.NoFocusTargetsText());

                return;
            }

            SelectableNavigation.SetCircularNavigation(targets, targetHeader, false);

            EventSystem eventSystem = EventSystem.current;

            if (eventSystem == null)
            {
                ModLog.LogWarning2(StringTable.PurchaseNoEventSystemText());

                return;
            }

            // A selection that is a target, or lies inside one, is kept, so the player is not
            // moved after every press.
            if (Contains(eventSystem.currentSelectedGameObject, targets))
            {
                return;
            }

            // Example: with two active purchase buttons, the first one in hierarchy order is
            // selected. With no buttons and upgrade items [filled, empty, empty], the second item
            // is chosen.
            Selectable fallbackTarget = emptySlotFocus ? targets[0] : GetUnequippedTarget(targets);
            EventSystem.current.SetSelectedGameObject(fallbackTarget.gameObject);
            ModLog.LogNotice(StringTable.PurchaseFocusText() + targetHeader + StringTable.CachedText261() + GetHierarchyPath(fallbackTarget.transform));
        }

        private static bool IsAvailable(StageCoachConfigUiBhv bhv)
        {
            // Focus changes apply only when the gamepad is the active input device. HasInstance is
            // checked first, so Instance is not touched while no InputSystemBhv exists.
            return IsOpenMenu(bhv) && SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false)
                && SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.Gamepad;
        }

        private static bool IsOpenMenu(StageCoachConfigUiBhv bhv)
        {
            // Requires the screen object itself to be active and editable. The shared CommonUiBhv
            // must also report the stage coach as active and editable.
            return bhv != null && bhv.gameObject.activeInHierarchy && bhv.IsEditable
                && SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false)
                && SingletonMonoBehaviour<CommonUiBhv>.Instance.IsStageCoachActiveAndEditable();
        }

        private static StageCoachConfigUiBhv GetActiveInstance()
        {
            // These == null tests use Unity's overloaded equality, which also treats destroyed
            // objects as null. A destroyed screen is therefore cleared here rather than returned.
            if (_activePurchaseSurface != null && _activePurchaseSurface.gameObject != null
                && _activePurchaseSurface.gameObject.activeInHierarchy)
            {
                return _activePurchaseSurface;
            }

            _activePurchaseSurface = null;

            return null;
        }

        private static List<Selectable> GetEmptyUpgradeTargets(StageCoachConfigUiBhv bhv)
        {
            List<Selectable> targets = new List<Selectable>();

            if (bhv == null)
            {
                return targets;
            }

            // includeInactive is true so every button is found; inactive ones are then skipped by
            // the activeInHierarchy test, and the list keeps hierarchy order.
            RunValueTransactionButtonBhv[] buttons = bhv.GetComponentsInChildren<RunValueTransactionButtonBhv>(true);

            for (int i = 0; i < buttons.Length; i++)
            {
                RunValueTransactionButtonBhv button = buttons[i];

                if (button == null || !button.gameObject.activeInHierarchy)
                {
                    continue;
                }

                // The Selectable is taken from the button's own GameObject. A button without one
                // yields null, fails IsFocusTarget and is skipped.
                Selectable target = button.GetComponent<Selectable>();

                if (!IsFocusTarget(target))
                {
                    continue;
                }

                AddUnique(targets, target);
            }

            return targets;
        }

        /// <summary>
        /// Takes any Component, so callers can pass either a whole screen or a single slot
        /// container. A non-null compatibleDefinition keeps only items whose AcceptsItem returns
        /// true for it.
        /// </summary>
        private static List<Selectable> GetUpgradeTargets(Component surface, ItemDefinition compatibleDefinition)
        {
            List<Selectable> targets = new List<Selectable>();

            if (surface == null)
            {
                return targets;
            }

            InventoryItemStageCoachUpgradeBhv[] items = surface.GetComponentsInChildren<InventoryItemStageCoachUpgradeBhv>(true);

            for (int i = 0; i < items.Length; i++)
            {
                InventoryItemStageCoachUpgradeBhv item = items[i];

                if (item == null || !item.gameObject.activeInHierarchy)
                {
                    continue;
                }

                Selectable target = item.GetComponent<Selectable>();

                if (!IsFocusTarget(target))
                {
                    continue;
                }

                if (compatibleDefinition != null && !item.AcceptsItem(compatibleDefinition))
                {
                    continue;
                }

                // AddUnique keeps one entry per Selectable in case several upgrade items resolve
                // to the same one.
                AddUnique(targets, target);
            }

            return targets;
        }

        private static ItemDefinition GetSelectedItemDefinition()
        {
            // Both the stored inventory item and its Item must be valid before the definition is
            // read. Otherwise null is returned, and FocusUpgradeSlot stops.
            return ItemUtils.IsValid(_selectedUpgradeItem == null ? null : _selectedUpgradeItem.Item) ? _selectedUpgradeItem.Item.GetItemDefinition() : null;
        }

        private static bool IsFocusTarget(Selectable target)
        {
            // A target must exist, be active in the hierarchy, be enabled as a component and
            // report itself interactable. Failing any one of these drops it from the candidates.
            return target != null && target.gameObject.activeInHierarchy && target.enabled && target.IsInteractable();
        }

        private static bool Contains(GameObject candidate, List<Selectable> targets)
        {
            if (candidate == null)
            {
                return false;
            }

            for (int i = 0; i < targets.Count; i++)
            {
                Transform targetTransform = targets[i].transform;

                // A selection on a descendant of a target also counts as inside it, so nested
                // parts of a control do not trigger a refocus.
                if (candidate.transform == targetTransform || candidate.transform.IsChildOf(targetTransform))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first target whose upgrade item holds no valid item, or targets[0]
        /// otherwise. Targets without an InventoryItemStageCoachUpgradeBhv are passed over by the
        /// loop. The list must not be empty, because targets[0] is the fallback. Example: [A
        /// filled, B empty, C empty] returns B.
        /// </summary>
        private static Selectable GetUnequippedTarget(List<Selectable> targets)
        {
            for (int i = 0; i < targets.Count; i++)
            {
                InventoryItemStageCoachUpgradeBhv item = targets[i].GetComponent<InventoryItemStageCoachUpgradeBhv>();

                if (item != null && !ItemUtils.IsValid(item.Item))
                {
                    return targets[i];
                }
            }

            return targets[0];
        }

        private static string GetPurchaseStatus(StageCoachConfigUiBhv bhv)
        {
            // Reads the status by key from the screen's data context. Any missing piece along the
            // way yields an empty string.
            return ReadText(GetDataContext(bhv), StringTable.PurchaseStatusKey());
        }

        private static DataContextBhv GetDataContext(StageCoachConfigUiBhv bhv)
        {
            return GetField(_dataContextObjectField, bhv, StringTable.DataContextFieldLabel()) as DataContextBhv;
        }

        private static string ReadText(DataContextBhv dataContext, string key)
        {
            IReadDataContextValue value = GetValue(dataContext, key);

            if (value == null)
            {
                return string.Empty;
            }

            // INT values are formatted with the current culture and FLOAT values with a format
            // string from StringTable. All other types fall back to the string value, passed
            // through the log sanitizer.
            if (value.CurrentDataType == DataContextValue.DataType.INT)
            {
                return value.IntValue.ToString(CultureInfo.CurrentCulture);
            }

            if (value.CurrentDataType == DataContextValue.DataType.FLOAT)
            {
                return value.FloatValue.ToString(StringTable.Text466(), CultureInfo.CurrentCulture);
            }
            
            return TextSanitizer.ForLog(value.StringValue);
        }

        private static IReadDataContextValue GetValue(DataContextBhv dataContext, string key)
        {
            if (dataContext == null)
            {
                return null;
            }

            // The values collection is read reflectively as a plain IEnumerable. Entries that are
            // not IReadDataContextValue are ignored.
            IEnumerable values = GetField(_dataValuesField, dataContext, StringTable.CachedText224()) as IEnumerable;

            if (values == null)
            {
                ModLog.LogWarning2(StringTable.DataValuesMissingText() + key + StringTable.CachedText128());

                return null;
            }

            // A linear search: when several entries share the key the first one wins, and no match
            // returns null.
            foreach (object rawValue in values)
            {
                IReadDataContextValue value = rawValue as IReadDataContextValue;

                if (value != null && value.Key == key)
                {
                    return value;
                }
            }

            return null;
        }

        private static object GetField(FieldInfo field, object instance, string fieldName)
        {
            // A missing FieldInfo logs a warning on every call, and a null instance returns null
            // silently. Read exceptions are logged and also return null, so callers only have to
            // handle null.
            if (field == null)
            {
                ModLog.LogWarning2(StringTable.FieldMissingText() + fieldName);

                return null;
            }

            if (instance == null)
            {
                return null;
            }

            try
            {
                return field.GetValue(instance);
            }
            catch (Exception ex)
            {
                ModLog.LogError2(string.Format(StringTable.FieldReadFailedFormat(), fieldName, ex));

                return null;
            }
        }

        /// <summary>
        /// Linear scan using Unity's equality. First insertion order is kept, so the caller's
        /// hierarchy order decides which target comes first.
        /// </summary>
        private static void AddUnique(List<Selectable> targets, Selectable target)
        {
            for (int i = 0; i < targets.Count; i++)
            {
                if (targets[i] == target)
                {
                    return;
                }
            }

            targets.Add(target);
        }

        private static string GetHierarchyPath(Transform value)
        {
            // The path is used only in log messages, to show which control received focus.
            return AltarAccessibility.TransformPaths.GetPath(value);
        }
    }
}
