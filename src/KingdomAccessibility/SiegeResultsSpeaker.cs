/*
 * Speaks the siege results screen for a screen reader and moves keyboard focus onto it. Announce
 * is the entry point: it stores the widget in _presentedWidget and reads private widget fields
 * through Harmony reflection. It gathers result texts, shown loot items and usable button labels
 * into one deduplicated announcement, then picks a focus target. ForgetWidget clears the stored
 * widget, and AnnounceCurrentResults speaks only while that widget is active and topmost and the
 * keyboard is the active device.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Accessibility;
using App.Text;
using Assets.Code.Data;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Locale;
using Assets.Code.UI.Dragging;
using Assets.Code.UI.Items;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Diagnostics;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Dd2Accessibility.UI;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace KingdomAccessibility
{
    internal static class SiegeResultsSpeaker
    {
        /// <summary>
        /// AccessTools.Field yields null when the name is not found. GetField checks for that and
        /// logs the name it is given instead of throwing, which is why every getter also passes the
        /// name string.
        /// </summary>
        private static readonly FieldInfo UiScreenField =
            AccessTools.Field(typeof(SiegeResultsWidgetBhv), "m_uiScreen");

        private static readonly FieldInfo DataContextField =
            AccessTools.Field(typeof(SiegeResultsWidgetBhv), "m_dataContext");

        private static readonly FieldInfo LootContainerField =
            AccessTools.Field(typeof(SiegeResultsWidgetBhv), "m_lootItemContainer");

        private static readonly FieldInfo ContinueButtonField =
            AccessTools.Field(typeof(SiegeResultsWidgetBhv), "m_continue");

        private static readonly FieldInfo TakeAllButtonField =
            AccessTools.Field(typeof(SiegeResultsWidgetBhv), "m_takeAll");

        /// <summary>
        /// Data context keys read in this order, which is the order they are spoken. A text equal
        /// to an earlier one is dropped by Append.
        /// </summary>
        private static readonly string[] ResultKeys =
        {
            "CitySiegeTitle",
            "CitySiegeSubtitle",
            "CitySiegeFlavorText",
            "CitySiegeResult",
            "CitySiegeInfo",
            "CitySiegeSubInfo"
        };

        /// <summary>
        /// Set by Announce and cleared by ForgetWidget only when given the same instance, so
        /// tearing down an older widget does not clear a newer one.
        /// </summary>
        private static SiegeResultsWidgetBhv _presentedWidget;

        public static void Announce(SiegeResultsWidgetBhv widget)
        {
            if (widget == null)
            {
                AnnounceUnavailable("widget is null");
                return;
            }

            // Stored before the text is built, so AnnounceCurrentResults can find the widget even
            // if the announcement turns out empty.
            _presentedWidget = widget;
            string announcement = BuildAnnouncement(widget);
            if (string.IsNullOrWhiteSpace(announcement))
            {
                AnnounceUnavailable("announcement is empty");
            }
            else
            {
                ModLog.LogNotice("Presenting siege results: " + TextSanitizer.ForLog(announcement) + ".");
                ScreenReaderService.Say(announcement);
            }

            // Focus runs in both branches, so a failed announcement still tries to place keyboard
            // users on a control.
            FocusFirstAction(widget);
        }

        public static void ForgetWidget(SiegeResultsWidgetBhv widget)
        {
            if (_presentedWidget == widget)
            {
                _presentedWidget = null;
                ModLog.LogNotice("Siege results screen reader state cleared.");
            }
        }

        public static bool AnnounceCurrentResults()
        {
            SiegeResultsWidgetBhv widget;
            // Requires the keyboard as the active device, the widget active in hierarchy, and its
            // screen Active and topmost on the stack. Otherwise false tells the caller nothing was
            // spoken.
            if (!TryGetActiveWidget(requireKeyboard: true, out widget))
            {
                return false;
            }

            // Speaks only the localized "CitySiegeResult" string, not the full text that
            // BuildAnnouncement produces.
            string announcement = Loc.Get("CitySiegeResult");
            ModLog.LogLabeled(StringTable.CachedText154(),
                "Siege results F2 application-stack scan: " + TextSanitizer.ForLog(announcement) + ".");
            ScreenReaderService.Say(announcement);
            return true;
        }

        private static string BuildAnnouncement(SiegeResultsWidgetBhv widget)
        {
            List<string> parts = new List<string>();
            // One ordinal set is shared by every Append call, so a result line and a loot line
            // with identical sanitized text are spoken once, at the first one's position.
            HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);

            DataContextBhv dataContext = GetField<DataContextBhv>(DataContextField, widget, "m_dataContext");
            if (dataContext != null)
            {
                for (int i = 0; i < ResultKeys.Length; i++)
                {
                    string key = ResultKeys[i];
                    string value = dataContext.GetStringValue(key);
                    if (key == "CitySiegeResult")
                    {
                        // Only the result key goes through ForLogPreferVisibleText with
                        // "CitySiegeSubInfo" as its second argument. The other values are
                        // sanitized and looked up directly.
                        value = TextSanitizer.ForLogPreferVisibleText(value, "CitySiegeSubInfo");
                    }

                    Append(parts, seen, LocalizeVisibleResultText(value));
                }
            }

            LootInventoryItemContainerBhv lootContainer = GetLootContainer(widget);
            if (lootContainer != null)
            {
                int count = lootContainer.GetElementCount();
                for (int i = 0; i < count; i++)
                {
                    LootInventoryItemBhv loot = lootContainer.GetElementAsDerived<LootInventoryItemBhv>(i);
                    // Disabled slots, or slots whose object is hidden in the hierarchy, are
                    // skipped, so only slots currently shown are read.
                    if (loot == null || !loot.enabled || !loot.gameObject.activeInHierarchy)
                    {
                        continue;
                    }

                    // Details are off here, so each item is read as name and quantity only.
                    // GetItemTextFromObject is the variant that includes notes.
                    Append(parts, seen, LootItemSpeech.DescribeItem(loot.Item, false));
                }
            }

            // Take-all is added before continue, and each only if the button is usable and its
            // label can be read.
            Append(parts, seen, GetButton(TakeAllButtonField, widget, "m_takeAll"));
            Append(parts, seen, GetButton(ContinueButtonField, widget, "m_continue"));

            // The parts are joined with the default separator; DefaultAnnouncement is the fallback
            // text used when parts end up empty.
            string announcement = KingdomMapCellSpeechContent.Build(parts, null);
            return string.IsNullOrWhiteSpace(announcement) ? DefaultAnnouncement() : announcement;
        }

        private static void FocusFirstAction(SiegeResultsWidgetBhv widget)
        {
            // Unless the keyboard is the active input device, no selection is forced.
            if (!CanAutomaticallyFocus())
            {
                return;
            }

            UiScreenBhv uiScreen = GetUiScreen(widget);
            EventSystem eventSystem = EventSystem.current;
            if (uiScreen == null || eventSystem == null)
            {
                AnnounceFocusUnavailable("Siege results focus skipped: UI screen or EventSystem unavailable.");
                return;
            }

            GameObject current = eventSystem.currentSelectedGameObject;
            // An existing interactable selection inside this screen is kept, so focus does not
            // move away from where the user already is.
            if (IsUsableSelection(current, uiScreen))
            {
                ModLog.LogNotice("Siege results focus preserved existing selection.");
                return;
            }

            // Priority is the first shown loot slot, then take-all, then continue. Each later step
            // runs only while target is still null.
            GameObject target = GetFirstLootObject(widget);
            if (target == null)
            {
                Button takeAll = GetButton(TakeAllButtonField, widget, "m_takeAll");
                if (IsUsable(takeAll))
                {
                    target = takeAll.gameObject;
                }
            }

            if (target == null)
            {
                Button continueButton = GetButton(ContinueButtonField, widget, "m_continue");
                if (IsUsable(continueButton))
                {
                    target = continueButton.gameObject;
                }
            }

            if (target == null)
            {
                AnnounceFocusUnavailable("Siege results focus skipped: no usable action target.");
                return;
            }

            EventSystem.current.SetSelectedGameObject(target);
            ModLog.LogNotice("Siege results focused first control: " + target.name);
        }

        private static bool TryGetActiveWidget(bool requireKeyboard, out SiegeResultsWidgetBhv widget)
        {
            // Only the widget stored by Announce counts. Unity's overloaded equality treats a
            // destroyed widget as null here.
            widget = _presentedWidget;
            if (widget == null || widget.gameObject == null || !widget.gameObject.activeInHierarchy)
            {
                return false;
            }

            if (requireKeyboard && !CanAutomaticallyFocus())
            {
                return false;
            }

            UiScreenBhv uiScreen = GetUiScreen(widget);
            if (uiScreen == null || uiScreen.ScreenState != UiScreenState.Active ||
                !ScreenStackBhv.HasInstance(false))
            {
                return false;
            }

            ScreenStackBhv.ScreenOrderItem top = ScreenStackBhv.Instance.GetTopMostScreenInstance();
            // Compares GameObjects, so any screen pushed above the results screen makes this
            // false.
            return top != null && top.m_screenObj == uiScreen.gameObject;
        }

        private static bool CanAutomaticallyFocus()
        {
            return InputSystemBhv.HasInstance(false) &&
                   InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.Keyboard;
        }

        private static GameObject GetFirstLootObject(SiegeResultsWidgetBhv widget)
        {
            LootInventoryItemContainerBhv lootContainer = GetLootContainer(widget);
            if (lootContainer == null)
            {
                return null;
            }

            int count = lootContainer.GetElementCount();
            for (int i = 0; i < count; i++)
            {
                LootInventoryItemBhv loot = lootContainer.GetElementAsDerived<LootInventoryItemBhv>(i);
                if (loot != null && loot.enabled && loot.gameObject.activeInHierarchy)
                {
                    return loot.gameObject;
                }
            }

            return null;
        }

        private static LootInventoryItemContainerBhv GetLootContainer(SiegeResultsWidgetBhv widget)
        {
            return GetField<LootInventoryItemContainerBhv>(LootContainerField, widget, "m_lootItemContainer");
        }

        private static UiScreenBhv GetUiScreen(SiegeResultsWidgetBhv widget)
        {
            return GetField<UiScreenBhv>(UiScreenField, widget, "m_uiScreen");
        }

        private static Button GetButton(FieldInfo field, SiegeResultsWidgetBhv widget, string fieldName)
        {
            return GetField<Button>(field, widget, fieldName);
        }

        /// <summary>
        /// Returns null for a missing field, a null value, a value of another type, or a read
        /// exception. Only a null value passes silently; for example, a non-Button in m_takeAll
        /// becomes null through "as" and the mismatch is logged.
        /// </summary>
        private static T GetField<T>(FieldInfo field, object instance, string fieldName) where T : class
        {
            if (field == null)
            {
                ModLog.LogError2("Siege results screen reader snapshot field missing: " + fieldName);
                return null;
            }

            try
            {
                object value = field.GetValue(instance);
                T typed = value as T;
                if (value != null && typed == null)
                {
                    ModLog.LogError2("Siege results screen reader snapshot field has unexpected type: " + fieldName);
                }

                return typed;
            }
            catch (Exception exception)
            {
                ModLog.LogError2("Siege results screen reader snapshot field read failed for " + fieldName + ": " +
                                 exception.Message);
                return null;
            }
        }

        private static bool IsUsableSelection(GameObject selected, UiScreenBhv uiScreen)
        {
            // The selection must be active and a descendant of this screen, so a leftover
            // selection from a screen behind it fails IsChildOf.
            if (selected == null || uiScreen == null || !selected.activeInHierarchy ||
                !selected.transform.IsChildOf(uiScreen.transform))
            {
                return false;
            }

            // A Selectable anywhere up the parent chain decides on its own. Only when none exists
            // does an ISelectHandler count, and a handler that is not a Behaviour is accepted
            // while its object is active.
            Selectable selectable = selected.GetComponentInParent<Selectable>(true);
            if (selectable != null)
            {
                return selectable.enabled && selectable.IsInteractable();
            }

            Component handler = selected.GetComponentInParent<ISelectHandler>(true) as Component;
            if (handler == null || !handler.gameObject.activeInHierarchy)
            {
                return false;
            }

            Behaviour behaviourHandler = handler as Behaviour;
            return behaviourHandler == null || behaviourHandler.isActiveAndEnabled;
        }

        private static bool IsUsable(Button button)
        {
            return button != null && button.enabled && button.gameObject.activeInHierarchy &&
                   button.IsInteractable();
        }

        private static void Append(List<string> values, HashSet<string> seen, Button button)
        {
            if (!IsUsable(button))
            {
                return;
            }

            string label;
            // The label comes from SelectableTextReader, and a button whose text cannot be read
            // adds nothing.
            if (SelectableTextReader.TryReadSelectableText(button.gameObject, out label))
            {
                Append(values, seen, label);
            }
        }

        private static void Append(List<string> values, HashSet<string> seen, string value)
        {
            // Sanitizing happens before the duplicate check, so two values that differ only before
            // sanitizing count as one.
            string clean = TextSanitizer.ForLog(value);
            if (string.IsNullOrWhiteSpace(clean) || !seen.Add(clean))
            {
                return;
            }

            values.Add(clean);
        }

        private static string LocalizeVisibleResultText(string value)
        {
            string clean = TextSanitizer.ForLog(value);
            Localization localization;
            if (string.IsNullOrWhiteSpace(clean) ||
                !Singleton<Localization>.TryGetInstance(out localization))
            {
                return clean;
            }

            // Treats the value as a possible localization key. If the lookup returns a different
            // non-blank string, that string is spoken; otherwise the text itself is kept, so text
            // that is not a key passes through unchanged.
            string localized = localization.TryGetString(clean, false);
            if (!string.IsNullOrWhiteSpace(localized) && localized != clean)
            {
                return localized;
            }

            return clean;
        }

        private static string DefaultAnnouncement()
        {
            Localization localization;
            if (Singleton<Localization>.TryGetInstance(out localization))
            {
                // Reached only when no part survived. The hard-coded English text is the last
                // fallback if the localization singleton or the key is missing.
                string localized = localization.TryGetString("CitySiegeResult", false);
                if (!string.IsNullOrWhiteSpace(localized))
                {
                    return localized;
                }
            }

            return "Siege results";
        }

        private static void AnnounceFocusUnavailable(string reason)
        {
            ModLog.LogError2("Siege results screen reader unavailable: " + reason);
            // The reason goes only to the log, and the user hears just the localized source label.
            ScreenReaderService.Say(Loc.Get("UIAccessibility.SiegeResults.Source"));
        }

        /// <summary>
        /// Used by Announce for a null widget or empty text. It gives the same log prefix and
        /// speech as AnnounceFocusUnavailable, which FocusFirstAction uses.
        /// </summary>
        private static void AnnounceUnavailable(string reason)
        {
            ModLog.LogError2("Siege results screen reader unavailable: " + reason);
            ScreenReaderService.Say(Loc.Get("UIAccessibility.SiegeResults.Source"));
        }
    }
}
