/*
 * Builds a keyboard navigation map for the skill loadout widget on the topmost screen and
 * announces what it contains. Each public entry point first checks through ShouldAutoFocus that
 * the active device is the keyboard, unless the caller bypasses that check. BuildCollection then
 * gathers live Selectables in a fixed order: the Main-tab skill buttons of the character sheet,
 * one row per active LoadoutSelectBhv, and the save and close buttons. It then rewrites every
 * gathered control's Unity navigation to explicit up/down/left/right targets. Because of that,
 * even the count announcement rewires navigation each time it runs.
 */
using System.Collections.Generic;
using Assets.Code.Inputs;
using Assets.Code.UI;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Diagnostics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Dd2Accessibility.Localization;

namespace AccessibilityAnnouncements
{
    internal static class LoadoutNavigator
    {
        /// <summary>
        /// Game-object names matched exactly against Selectable.name to pick out the save, close,
        /// rename and delete controls.
        /// </summary>
        private const string SaveLoadoutButtonName = "SaveLoadout";
        private const string CloseButtonName = "CloseBtn";
        private const string EditNameButtonName = "EditNameButton";
        private const string DeleteButtonName = "DeleteButton";

        /// <summary>
        /// Returns false only when no active loadout widget is found, so the caller can fall back.
        /// Otherwise it announces either the name-input notice or the control count followed by the
        /// formatted message, and returns true.
        /// </summary>
        public static bool ReportSelectedLoadout(LoadoutReportKey messageKey, bool bypassDeviceCheck = false)
        {
            SkillLoadoutWidgetBhv widget;
            if (!TryGetCurrentWidget(bypassDeviceCheck, out widget))
            {
                return false;
            }

            // While the loadout name is being typed, only the input notice is spoken and
            // navigation is left untouched.
            if (widget.IsInputtingText)
            {
                ModLog.LogNotice(LocalizationKeys.LoadoutNameInputMessage);
                return true;
            }

            // The bypass flag is passed on so the count is spoken under the same device rule that
            // found the widget.
            ReportLoadoutSkillCount(widget, bypassDeviceCheck);
            ModLog.LogNotice(string.Format(LocalizationKeys.LoadoutMessageFormat, messageKey));
            return true;
        }

        /// <summary>
        /// Gives keyboard focus to a loadout control, but only when nothing in the collection
        /// already holds it. The device check is never bypassed here.
        /// </summary>
        public static void FocusFirstLoadoutControl(SkillLoadoutWidgetBhv widget)
        {
            if (!ShouldAutoFocus(false) || widget == null || !widget.gameObject.activeInHierarchy)
            {
                return;
            }

            // Building the collection also rewires navigation, so the links exist before focus is
            // moved.
            var collection = BuildCollection(widget);
            if (collection.AllControls.Count == 0)
            {
                ModLog.LogNotice(LocalizationKeys.LoadoutNavigationNoSelectable);
                return;
            }

            if (EventSystem.current == null)
            {
                ModLog.LogWarning2(LocalizationKeys.LoadoutNavigationEventSystemMissing);
                return;
            }

            // A current selection that is a registered control, or a child of one, counts as
            // already inside the loadout, and focus is left where it is.
            var currentIndex = GetSelectableIndex(collection, EventSystem.current.currentSelectedGameObject);
            if (currentIndex >= 0)
            {
                return;
            }

            // The close button is preferred, then save, then the first registered control.
            // AllControls and RegisteredControls are always filled together, so index 0 exists
            // once AllControls is non-empty.
            var selectable = collection.SecondaryActionControl ?? collection.PrimaryActionControl ?? collection.RegisteredControls[0].Selectable;
            EventSystem.current.SetSelectedGameObject(selectable.gameObject);
            ModLog.LogNotice(LocalizationKeys.LoadoutNavigationFocusedPrefix + GetText(selectable.transform));
        }

        /// <summary>
        /// Counts every control gathered by BuildCollection, including the character-sheet skill
        /// buttons, not only loadout rows.
        /// </summary>
        public static void ReportLoadoutSkillCount(SkillLoadoutWidgetBhv widget, bool bypassDeviceCheck = false)
        {
            if (!ShouldAutoFocus(bypassDeviceCheck) || widget == null || !widget.gameObject.activeInHierarchy)
            {
                return;
            }

            var collection = BuildCollection(widget);
            ModLog.LogNotice(string.Format(LocalizationKeys.LoadoutNavigationItemCountFormat, collection.AllControls.Count));
        }

        /// <summary>
        /// Finds the loadout widget under the topmost screen of the ScreenStackBhv singleton.
        /// Inactive children are searched too, but the result is rejected unless it is active in
        /// the hierarchy.
        /// </summary>
        private static bool TryGetCurrentWidget(bool bypassDeviceCheck, out SkillLoadoutWidgetBhv widget)
        {
            widget = null;
            if (!ShouldAutoFocus(bypassDeviceCheck))
            {
                return false;
            }

            if (!SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false))
            {
                return false;
            }

            var instance = SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostScreenInstance();
            if (instance == null || instance.m_screenObj == null)
            {
                return false;
            }

            widget = instance.m_screenObj.GetComponentInChildren<SkillLoadoutWidgetBhv>(true);
            return widget != null && widget.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// True when the input system singleton exists and either the caller bypasses the device
        /// check or the active device is the keyboard.
        /// </summary>
        private static bool ShouldAutoFocus(bool bypassDeviceCheck)
        {
            return SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false)
                && (bypassDeviceCheck || SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.Keyboard);
        }

        /// <summary>
        /// The order matters: skill buttons and rows must be collected, and the save and close
        /// buttons found, before ConfigureCollectionNavigation runs. Its fallbacks read FirstSkill,
        /// LastRowControl and the action controls from the finished state. A null widget yields an
        /// empty state, and no navigation is changed.
        /// </summary>
        private static NavigationState BuildCollection(SkillLoadoutWidgetBhv widget)
        {
            var collection = new NavigationState();
            if (widget == null)
            {
                return collection;
            }

            AddSkillButtons(collection);

            foreach (var selectView in widget.GetComponentsInChildren<LoadoutSelectBhv>(true))
            {
                if (selectView == null || !selectView.gameObject.activeInHierarchy)
                {
                    continue;
                }

                // The row's first column is the LoadoutSelectBhv's own Selectable. The other two
                // columns are children matched by name. If two children share a name, the last one
                // found wins.
                var row = new SkillRowControls();
                row.FirstColumn = GetOwnSelectable(selectView.gameObject);
                foreach (var selectable in selectView.GetComponentsInChildren<Selectable>(true))
                {
                    if (!IsRelevantSelectable(selectable))
                    {
                        continue;
                    }

                    if (selectable.name == EditNameButtonName)
                    {
                        row.MiddleColumn = selectable;
                        continue;
                    }

                    if (selectable.name == DeleteButtonName)
                    {
                        row.LastColumn = selectable;
                    }
                }

                // Rows with no usable control in any column are dropped, so every RowEntries item
                // has at least one non-null column.
                if (!row.HasAny)
                {
                    continue;
                }

                collection.RowEntries.Add(row);
                AddSelectable(collection, row.FirstColumn, NavigationKind.RowMiddleColumn);
                AddSelectable(collection, row.MiddleColumn, NavigationKind.RowLastColumn);
                AddSelectable(collection, row.LastColumn, NavigationKind.RowExtraColumn);
            }

            collection.PrimaryActionControl = FindSelectable(widget, SaveLoadoutButtonName);
            collection.SecondaryActionControl = FindSelectable(widget, CloseButtonName);
            AddSelectable(collection, collection.PrimaryActionControl, NavigationKind.PrimaryAction);
            AddSelectable(collection, collection.SecondaryActionControl, NavigationKind.SecondaryAction);

            ConfigureCollectionNavigation(collection);
            return collection;
        }

        /// <summary>
        /// Skill buttons already filtered by GetMainSkillButtons are checked again, and AddUnique
        /// keeps each one only once in SkillButtons.
        /// </summary>
        private static void AddSkillButtons(NavigationState collection)
        {
            foreach (var skillButton in GetMainSkillButtons())
            {
                var selectable = skillButton == null
                    ? null
                    : skillButton.GetComponent<Selectable>();

                if (!IsUsableSelectable(selectable))
                {
                    continue;
                }

                AddSelectable(collection, selectable, NavigationKind.RowFirstColumn);
                AddUnique(collection.SkillButtons, selectable);
            }
        }

        /// <summary>
        /// Returns an empty array unless the character sheet is open on its Main tab. Buttons must
        /// be active, report GetIsValid, and carry a usable Selectable.
        /// </summary>
        private static CharacterSheetSkillButtonBhv[] GetMainSkillButtons()
        {
            if (!TryGetCharacterSheetWidget(out var widget) || widget.ActiveTab != CharacterSheetUiBhv.Tab.Main)
            {
                return new CharacterSheetSkillButtonBhv[0];
            }

            var panel = widget.GetTabPanel(CharacterSheetUiBhv.Tab.Main);
            if (panel == null)
            {
                return new CharacterSheetSkillButtonBhv[0];
            }

            var buttons = new List<CharacterSheetSkillButtonBhv>();
            foreach (var skillButton in panel.GetComponentsInChildren<CharacterSheetSkillButtonBhv>(true))
            {
                if (skillButton == null || !skillButton.gameObject.activeInHierarchy)
                {
                    continue;
                }

                if (!skillButton.GetIsValid())
                {
                    continue;
                }

                var selectable = skillButton.GetComponent<Selectable>();
                if (IsUsableSelectable(selectable))
                {
                    buttons.Add(skillButton);
                }
            }

            return buttons.ToArray();
        }

        /// <summary>
        /// Succeeds only when the CommonUiBhv singleton exists and both the character-sheet screen
        /// and its CharacterSheetUiBhv widget are active in the hierarchy.
        /// </summary>
        private static bool TryGetCharacterSheetWidget(out CharacterSheetUiBhv widget)
        {
            widget = null;
            if (!SingletonMonoBehaviour<CommonUiBhv>.HasInstance(false))
            {
                return false;
            }

            var screen = SingletonMonoBehaviour<CommonUiBhv>.Instance.GetCharacterSheetInstance();
            if (screen == null || !screen.gameObject.activeInHierarchy)
            {
                return false;
            }

            widget = screen.GetWidget<CharacterSheetUiBhv>();
            return widget != null && widget.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Skill buttons are linked first, then the loadout rows, then the save and close pair.
        /// Each step writes only the navigation of its own controls.
        /// </summary>
        private static void ConfigureCollectionNavigation(NavigationState collection)
        {
            ConfigureSkillButtons(collection);
            ConfigureButtons(collection);
            ConfigureSaveAndCloseButtons(collection);
        }

        /// <summary>
        /// Skill buttons form a ring through the rest of the collection. Up and left go to the
        /// previous button, and down and right go to the next. The first button's previous is
        /// close, else save, else the first row, else itself. The last button's next is the first
        /// row, else save, else close, else itself. For example, with three skills, skill 0 moves
        /// up to close and skill 2 moves down to the first row.
        /// </summary>
        private static void ConfigureSkillButtons(NavigationState collection)
        {
            for (var skillIndex = 0; skillIndex < collection.SkillButtons.Count; skillIndex++)
            {
                var current = collection.SkillButtons[skillIndex];
                var previous = skillIndex <= 0 ? collection.SecondaryActionControl ?? collection.PrimaryActionControl ?? collection.FirstRowControl ?? current : collection.SkillButtons[skillIndex - 1];
                var next = skillIndex + 1 >= collection.SkillButtons.Count ? collection.FirstRowControl ?? collection.PrimaryActionControl ?? collection.SecondaryActionControl ?? current : collection.SkillButtons[skillIndex + 1];
                ConfigureSelectable(current, previous, next, previous, next);
            }
        }

        private static void ConfigureButtons(NavigationState collection)
        {
            for (var rowIndex = 0; rowIndex < collection.RowEntries.Count; rowIndex++)
            {
                var row = collection.RowEntries[rowIndex];
                ConfigureRowButton(collection, rowIndex, 0, row.FirstColumn);
                ConfigureRowButton(collection, rowIndex, 1, row.MiddleColumn);
                ConfigureRowButton(collection, rowIndex, 2, row.LastColumn);
            }
        }

        /// <summary>
        /// Column positions are 0 (own selectable), 1 (rename) and 2 (delete). A null column is
        /// skipped.
        /// </summary>
        private static void ConfigureRowButton(NavigationState collection, int rowIndex, int buttonIndex, Selectable selectable)
        {
            if (selectable == null)
            {
                return;
            }

            // Up searches earlier rows in the same column and skips rows where that column is
            // empty. If none is found, it goes to the last skill, else close, else stays put. For
            // example, from row 2 column 1, when row 1 has no rename button, it lands on row 0's
            // rename button.
            var up = FindRowButton(collection, rowIndex - 1, -1, buttonIndex) ?? collection.LastSkill ?? collection.SecondaryActionControl ?? selectable;
            var down = FindRowButton(collection, rowIndex + 1, 1, buttonIndex) ?? collection.PrimaryActionControl ?? collection.SecondaryActionControl ?? selectable;
            // Column 0 has no left neighbour and column 2 has no right neighbour, so those stay on
            // themselves. Otherwise the move goes to the adjacent column, falling back to column 0
            // (leftward) or column 2 (rightward), and finally to the control itself.
            var left = buttonIndex <= 0 ? selectable : FindButton(collection.RowEntries[rowIndex], buttonIndex - 1) ?? FindButton(collection.RowEntries[rowIndex], 0) ?? selectable;
            var right = buttonIndex >= 2 ? selectable : FindButton(collection.RowEntries[rowIndex], buttonIndex + 1) ?? FindButton(collection.RowEntries[rowIndex], 2) ?? selectable;

            ConfigureSelectable(selectable, up, down, left, right);
        }

        /// <summary>
        /// Walks rows from startIndex in steps of direction while the index stays in range. A start
        /// of -1 or Count returns null at once.
        /// </summary>
        private static Selectable FindRowButton(NavigationState collection, int startIndex, int direction, int buttonIndex)
        {
            for (var index = startIndex; index >= 0 && index < collection.RowEntries.Count; index += direction)
            {
                var selectable = FindButton(collection.RowEntries[index], buttonIndex);
                if (selectable != null)
                {
                    return selectable;
                }
            }

            return null;
        }

        /// <summary>
        /// Save moves up and left to the bottom control (the last row's first available control,
        /// else the last skill, else close) and down and right to close. Close moves up and left to
        /// save and down and right to the top control (the first skill, else the first row, else
        /// save). This closes the loop back to the skill ring. A missing button is skipped by
        /// ConfigureSelectable.
        /// </summary>
        private static void ConfigureSaveAndCloseButtons(NavigationState collection)
        {
            var top = collection.FirstSkill ?? collection.FirstRowControl ?? collection.PrimaryActionControl ?? collection.SecondaryActionControl;
            var bottom = collection.LastRowControl ?? collection.LastSkill ?? collection.SecondaryActionControl ?? collection.PrimaryActionControl;

            ConfigureSelectable(
                collection.PrimaryActionControl,
                bottom ?? collection.PrimaryActionControl,
                collection.SecondaryActionControl ?? collection.PrimaryActionControl,
                bottom ?? collection.PrimaryActionControl,
                collection.SecondaryActionControl ?? collection.PrimaryActionControl);
            ConfigureSelectable(
                collection.SecondaryActionControl,
                collection.PrimaryActionControl ?? collection.SecondaryActionControl,
                top ?? collection.SecondaryActionControl,
                collection.PrimaryActionControl ?? collection.SecondaryActionControl,
                top ?? collection.SecondaryActionControl);
        }

        /// <summary>
        /// Returns the index in RegisteredControls of the entry that is the selected object or one
        /// of its ancestors, or -1 when none matches or nothing is selected.
        /// </summary>
        private static int GetSelectableIndex(NavigationState collection, GameObject selectedObject)
        {
            if (selectedObject == null)
            {
                return -1;
            }

            for (var index = 0; index < collection.RegisteredControls.Count; index++)
            {
                var selectable = collection.RegisteredControls[index].Selectable;
                if (selectable == null)
                {
                    continue;
                }

                if (selectedObject.transform == selectable.transform || selectedObject.transform.IsChildOf(selectable.transform))
                {
                    return index;
                }
            }

            return -1;
        }

        /// <summary>
        /// Maps column positions 0, 1 and 2 to the row's fields. Any other index, or a null row,
        /// gives null.
        /// </summary>
        private static Selectable FindButton(SkillRowControls row, int buttonIndex)
        {
            if (row == null)
            {
                return null;
            }

            if (buttonIndex == 0)
            {
                return row.FirstColumn;
            }

            if (buttonIndex == 1)
            {
                return row.MiddleColumn;
            }

            return buttonIndex == 2 ? row.LastColumn : null;
        }

        /// <summary>
        /// Returns the target's own Selectable only when it passes IsRelevantSelectable, so an
        /// inactive, disabled, non-interactable or text-field component leaves the first column
        /// empty.
        /// </summary>
        private static Selectable GetOwnSelectable(GameObject target)
        {
            var selectable = target == null ? null : target.GetComponent<Selectable>();
            if (!IsRelevantSelectable(selectable))
            {
                return null;
            }

            return selectable;
        }

        /// <summary>
        /// Returns the first relevant Selectable under the widget, itself included, whose name
        /// matches exactly. Inactive children are searched, but IsRelevantSelectable then rejects
        /// them.
        /// </summary>
        private static Selectable FindSelectable(SkillLoadoutWidgetBhv widget, string name)
        {
            foreach (var selectable in widget.GetComponentsInChildren<Selectable>(true))
            {
                if (selectable == null || selectable.name != name)
                {
                    continue;
                }

                if (IsRelevantSelectable(selectable))
                {
                    return selectable;
                }
            }

            return null;
        }

        /// <summary>
        /// Selectable.navigation is a struct, so it is copied, edited and assigned back. Without
        /// the assignment nothing would change. Explicit mode makes Unity follow these targets
        /// instead of its automatic spatial navigation.
        /// </summary>
        private static void ConfigureSelectable(Selectable selectable, Selectable up, Selectable down, Selectable left, Selectable right)
        {
            if (selectable == null)
            {
                return;
            }

            var navigation = selectable.navigation;
            navigation.mode = Navigation.Mode.Explicit;
            navigation.selectOnUp = up;
            navigation.selectOnDown = down;
            navigation.selectOnLeft = left;
            navigation.selectOnRight = right;
            selectable.navigation = navigation;
        }

        /// <summary>
        /// Text input fields are excluded so the loadout name editor is never part of the
        /// navigation map.
        /// </summary>
        private static bool IsRelevantSelectable(Selectable selectable)
        {
            return IsUsableSelectable(selectable) && !(selectable is TMPro.TMP_InputField);
        }

        /// <summary>
        /// Unity's overloaded null check also treats destroyed components as null here.
        /// </summary>
        private static bool IsUsableSelectable(Selectable selectable)
        {
            return selectable != null
                && selectable.gameObject.activeInHierarchy
                && selectable.enabled
                && selectable.IsInteractable();
        }

        /// <summary>
        /// Linear search by reference. It is fine for the small lists used here and keeps the first
        /// insertion order.
        /// </summary>
        private static void AddUnique(List<Selectable> selectables, Selectable selectable)
        {
            if (selectable == null)
            {
                return;
            }

            for (var index = 0; index < selectables.Count; index++)
            {
                if (selectables[index] == selectable)
                {
                    return;
                }
            }

            selectables.Add(selectable);
        }

        /// <summary>
        /// Registers a control once. A repeat registration leaves the first kind in place, except
        /// that an entry of kind SkillButton is replaced by the new non-SkillButton kind.
        /// AllControls receives the control in either case.
        /// </summary>
        private static void AddSelectable(NavigationState collection, Selectable selectable, NavigationKind kind)
        {
            if (selectable == null)
            {
                return;
            }

            for (var index = 0; index < collection.RegisteredControls.Count; index++)
            {
                var entry = collection.RegisteredControls[index];
                if (entry.Selectable != selectable)
                {
                    continue;
                }

                if (entry.Kind == NavigationKind.SkillButton && kind != NavigationKind.SkillButton)
                {
                    collection.RegisteredControls[index] = new NavigationEntry(selectable, kind);
                }

                AddUnique(collection.AllControls, selectable);
                return;
            }

            collection.RegisteredControls.Add(new NavigationEntry(selectable, kind));
            AddUnique(collection.AllControls, selectable);
        }

        private static string GetText(Transform transform)
        {
            return AltarAccessibility.TextExtractor.GetText(transform);
        }

        /// <summary>
        /// Per-build scratch state. A new instance is created on every BuildCollection call, and
        /// nothing is cached between calls.
        /// </summary>
        private sealed class NavigationState
        {
            public readonly List<Selectable> AllControls = new List<Selectable>();
            public readonly List<NavigationEntry> RegisteredControls = new List<NavigationEntry>();
            public readonly List<Selectable> SkillButtons = new List<Selectable>();
            public readonly List<SkillRowControls> RowEntries = new List<SkillRowControls>();
            public Selectable PrimaryActionControl;
            public Selectable SecondaryActionControl;
            /// <summary>
            /// Uses the first row's first non-null column. Because empty rows are never added, this
            /// is null only when there are no rows.
            /// </summary>
            public Selectable FirstRowControl
            {
                get { return RowEntries.Count > 0 ? RowEntries[0].FirstAvailable : null; }
            }

            public Selectable LastRowControl
            {
                get { return RowEntries.Count > 0 ? RowEntries[RowEntries.Count - 1].FirstAvailable : null; }
            }

            public Selectable FirstSkill
            {
                get { return SkillButtons.Count > 0 ? SkillButtons[0] : null; }
            }

            public Selectable LastSkill
            {
                get { return SkillButtons.Count > 0 ? SkillButtons[SkillButtons.Count - 1] : null; }
            }
        }

        /// <summary>
        /// Immutable pairing of a control with the kind it was registered under. AddSelectable
        /// changes a kind by replacing the whole entry.
        /// </summary>
        private sealed class NavigationEntry
        {
            private readonly Selectable _selectable;
            private readonly NavigationKind _kind;

            public NavigationEntry(Selectable selectable, NavigationKind kind)
            {
                _selectable = selectable;
                _kind = kind;
            }

            public Selectable Selectable
            {
                get { return _selectable; }
            }

            public NavigationKind Kind
            {
                get { return _kind; }
            }
        }

        private sealed class SkillRowControls
        {
            public Selectable FirstColumn;
            public Selectable MiddleColumn;
            public Selectable LastColumn;

            public bool HasAny
            {
                get { return FirstColumn != null || MiddleColumn != null || LastColumn != null; }
            }

            /// <summary>
            /// First non-null of the own selectable, rename and delete, in that order.
            /// </summary>
            public Selectable FirstAvailable
            {
                get { return FirstColumn ?? MiddleColumn ?? LastColumn; }
            }
        }

        private enum NavigationKind
        {
            RowFirstColumn,
            RowMiddleColumn,
            RowLastColumn,
            RowExtraColumn,
            PrimaryAction,
            SecondaryAction,
            SkillButton
        }
    }
}
