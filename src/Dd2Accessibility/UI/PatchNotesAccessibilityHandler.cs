/*
 * Makes the patch notes screen readable line by line. PatchNotesSpeech holds text helpers that cut
 * a page into length-limited chunks and pass a line through. PatchNotesAccessibility tracks one
 * open patch notes screen in static state, set by OnScreenOpened and cleared by OnScreenClosed.
 * Each refresh reads the widget's private page chunks, page index and general text by reflection,
 * builds a CreditsLineNavigator for the current page and speaks the current line. PageUp and
 * PageDown key events and the game's NAVIGATE action step through the lines, F11 asks the widget
 * for the previous page, and reaching either end is announced instead of moving.
 */
using System;
using System.Reflection;
using App.Text;
using Assets.Code.Inputs;
using Assets.Code.UI.Inputs;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Diagnostics;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.UI;
using TMPro;
using UnityEngine;

namespace Dd2Accessibility.UI
{
    public static class PatchNotesSpeech
    {
        /// <summary>
        /// Sanitizes the page, then returns a page-header sequence followed by the text, both cut
        /// into pieces of at most maxCharacters. A blank page yields only the patch-notes-missing
        /// message, and a maxCharacters below 1 is treated as 1.
        /// </summary>
        public static string[] BuildChunks(string pageText, int pageNumber, int pageCount, int maxCharacters)
        {
            var safeText = Text.TextSanitizer.ForLog(pageText);
            if (string.IsNullOrWhiteSpace(safeText))
            {
                return new[] { Loc.Get(Loc.PatchNotesMissing) };
            }

            var safeMaxCharacters = maxCharacters < 1 ? 1 : maxCharacters;
            var chunks = new System.Collections.Generic.List<string>();
            AddChunks(chunks, Loc.Get(Loc.PatchNotesPageFormat, pageNumber, pageCount), safeMaxCharacters);
            AddChunks(chunks, safeText, safeMaxCharacters);
            return chunks.ToArray();
        }

        /// <summary>
        /// Returns the line text unchanged, or an empty string when it is null or whitespace.
        /// </summary>
        public static string BuildLine(string line, int lineNumber, int lineCount, int pageNumber, int pageCount)
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                return string.Empty;
            }

            return line;
        }

        private static void AddChunks(
            System.Collections.Generic.List<string> chunks,
            string text,
            int maxCharacters)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // Cuts fixed-size slices from the front. Example: a 10-character text with
            // maxCharacters 4 gives slices of 4, 4 and 2. maxCharacters must be at least 1, or the
            // loop never shortens the text; BuildChunks clamps it for that reason.
            var remaining = text;
            while (remaining.Length > maxCharacters)
            {
                chunks.Add(remaining.Substring(0, maxCharacters));
                remaining = remaining.Substring(maxCharacters);
            }

            if (remaining.Length > 0)
            {
                chunks.Add(remaining);
            }
        }
    }
}

namespace Accessibility.ScreenNavigation
{
    internal static class PatchNotesAccessibility
    {
        /// <summary>
        /// Private widget fields are looked up once by name. A missing field leaves null, which the
        /// readers below handle with ?. and treat as no data.
        /// </summary>
        private static readonly FieldInfo GeneralTextField =
            typeof(PatchNotesWidgetBhv).GetField("m_generalText", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly FieldInfo PageChunksField =
            typeof(PatchNotesWidgetBhv).GetField("m_pageChunks", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly FieldInfo CurrentPageIndexField =
            typeof(PatchNotesWidgetBhv).GetField("m_currentPageIndex", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// State for the single tracked screen: the widget, its line navigator, and the screen's
        /// instance ID, so that a close for some other screen is ignored.
        /// </summary>
        private static PatchNotesWidgetBhv _activeWidget;
        private static CreditsLineNavigator _linesNavigator;
        private static int _activeScreenInstanceId;
        /// <summary>
        /// Prevents adding the NAVIGATE listener twice when OnScreenOpened runs again before a
        /// close.
        /// </summary>
        private static bool _inputListenerRegistered;

        /// <summary>
        /// A screen without a patch notes widget, or a null screen, is ignored and leaves any
        /// earlier state untouched.
        /// </summary>
        public static void OnScreenOpened(UiScreenBhv screen)
        {
            var widget = FindWidget(screen);
            if (widget == null)
            {
                return;
            }

            _activeScreenInstanceId = screen.GetInstanceID();
            _activeWidget = widget;

            ModLog.LogNotice("PatchNotes screen open start");
            RegisterInputListener();
            RefreshFromCurrentPage(widget, "screen_open");
        }

        public static void OnScreenClosed(UiScreenBhv screen)
        {
            if (screen == null || screen.GetInstanceID() != _activeScreenInstanceId)
            {
                return;
            }

            ModLog.LogNotice("PatchNotes screen close");
            UnregisterInputListener();
            _activeWidget = null;
            _linesNavigator = null;
            _activeScreenInstanceId = 0;
        }

        /// <summary>
        /// Only the tracked widget triggers a refresh, which replaces the line navigator with one
        /// built from the page that is now current.
        /// </summary>
        public static void OnWidgetReleased(PatchNotesWidgetBhv widget)
        {
            if (widget == null || widget != _activeWidget)
            {
                return;
            }

            RefreshFromCurrentPage(widget, "page_changed");
        }

        /// <summary>
        /// Handles KeyDown only while a widget is tracked. A handled key is consumed with Use and
        /// returns true; any other key returns false and passes on.
        /// </summary>
        public static bool TryHandleKeyEvent(Event ev)
        {
            if (ev == null || ev.type != EventType.KeyDown || _activeWidget == null)
            {
                return false;
            }

            LogEvent(ev);

            if (ev.keyCode == KeyCode.PageDown)
            {
                ModLog.LogLabeled(StringTable.PageDownKeyLabel(), "screens:patchNotes");
                MoveToNextLine();
                ev.Use();
                return true;
            }

            if (ev.keyCode == KeyCode.PageUp)
            {
                ModLog.LogLabeled(StringTable.PageUpKeyLabel(), "screens:patchNotes");
                MoveToPreviousLine();
                ev.Use();
                return true;
            }

            if (ev.keyCode == KeyCode.F11)
            {
                ModLog.LogLabeled(StringTable.CachedText352(), "screens:patchNotes");
                // F11 turns back a page when the widget allows it; otherwise the user hears that
                // there is no previous page.
                if (_activeWidget.GetCanGoToPreviousPage())
                {
                    _activeWidget.TryPreviousPage();
                }
                else
                {
                    ScreenReaderService.Say(Loc.Get(Loc.PatchNotesNoPreviousPage));
                }
                ev.Use();
                return true;
            }

            return false;
        }

        private static void RegisterInputListener()
        {
            if (_inputListenerRegistered)
            {
                return;
            }

            // Without an InputSystemBhv instance nothing is registered and the flag stays false,
            // so the next screen open tries again. The user is told that input is unavailable.
            if (!Assets.Code.Utils.SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false))
            {
                ModLog.LogWarning2("PatchNotes input listener not registered: no InputSystemBhv");
                ScreenReaderService.Say(Loc.Get(Loc.PatchNotesInputUnavailable));
                return;
            }

            InputSystemBhv.AddListener(MenuGeneral.NAVIGATE, OnNavigateInput);
            _inputListenerRegistered = true;
            ModLog.LogNotice("PatchNotes input listener registered");
        }

        private static void UnregisterInputListener()
        {
            if (!_inputListenerRegistered)
            {
                return;
            }

            // With the input system gone there is nothing to remove from, so the flag is cleared
            // anyway and a later open registers afresh.
            if (!Assets.Code.Utils.SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false))
            {
                ModLog.LogWarning2("PatchNotes input listener not unregistered: no InputSystemBhv");
                _inputListenerRegistered = false;
                return;
            }

            InputSystemBhv.RemoveListener(MenuGeneral.NAVIGATE, OnNavigateInput);
            _inputListenerRegistered = false;
            ModLog.LogNotice("PatchNotes input listener removed");
        }

        private static void OnNavigateInput(string actionName, InputActionDelegateValues actionValues)
        {
            if (_activeWidget == null)
            {
                return;
            }

            if (!Assets.Code.Utils.SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false))
            {
                ModLog.LogWarning2("PatchNotes navigate input ignored: no InputSystemBhv");
                ScreenReaderService.Say(Loc.Get(Loc.PatchNotesInputUnavailable));
                return;
            }

            // The command comes from the fixed navigate axis rather than from the action's own
            // value. Example: performed with y = -0.8 gives NextLine, while y = 0.2 gives None.
            var vector = InputSystemBhv.Instance.Get2DAxis(MenuGeneral.FIXED_NAVIGATE);
            var command = PatchNotesNavigationInput.Decide(actionValues.m_performed, vector.x, vector.y);
            ModLog.LogLabeled(
                actionName,
                "performed=" + actionValues.m_performed +
                " started=" + actionValues.m_started +
                " canceled=" + actionValues.m_canceled +
                " value=" + actionValues.m_inputValue +
                " device=" + actionValues.m_deviceName +
                " fixed=(" + vector.x + "," + vector.y + ")" +
                " command=" + command);

            if (command == PatchNotesNavigationCommand.NextLine)
            {
                MoveToNextLine();
            }
            else if (command == PatchNotesNavigationCommand.PreviousLine)
            {
                MoveToPreviousLine();
            }
        }

        private static void LogEvent(Event ev)
        {
            var pageDisplay = GetPageDisplayNumber(_activeWidget);
            var pageCount = GetPageCount(_activeWidget);
            // Before the first refresh there is no navigator, so the line position and count are
            // logged as 0.
            var currentLine = _linesNavigator == null ? 0 : _linesNavigator.Position;
            var lineCount = _linesNavigator == null ? 0 : _linesNavigator.Count;

            ModLog.LogLabeled(
                StringTable.PatchNotesEventLabel(),
                LogLineFormatter.FormatLogLine(
                    ev.keyCode.ToString(),
                    ev.type.ToString(),
                    pageDisplay,
                    pageCount,
                    currentLine,
                    lineCount));
        }

        private static PatchNotesWidgetBhv FindWidget(UiScreenBhv screen)
        {
            return screen == null ? null : screen.GetComponentInChildren<PatchNotesWidgetBhv>(true);
        }

        private static void RefreshFromCurrentPage(PatchNotesWidgetBhv widget, string reason)
        {
            var pageText = GetFieldedText(widget);
            var pageDisplay = GetPageDisplayNumber(widget);
            var pageCount = GetPageCount(widget);
            // The navigator is built from the current page only, so line movement never crosses
            // into another page.
            _linesNavigator = CreditsLineNavigator.FromTexts(new[] { pageText });

            ModLog.LogNotice(
                "PatchNotes " + reason +
                " pageDisplay=" + pageDisplay +
                " pageCount=" + pageCount +
                " textLength=" + pageText.Length +
                " lines=" + _linesNavigator.Count);

            Speak();
        }

        private static string GetFieldedText(PatchNotesWidgetBhv widget)
        {
            var nativeText = GetNativeGeneralText(widget);
            // Uses the stored page chunk at the current index. If the chunks are missing or the
            // index is out of range, it falls back to the text shown in the general text
            // component.
            return PatchNotesPageTextSelector.Select(GetPageChunks(widget), GetCurrentPageIndex(widget), nativeText);
        }

        private static string GetNativeGeneralText(PatchNotesWidgetBhv widget)
        {
            try
            {
                var textComponent = GeneralTextField?.GetValue(widget) as TMP_Text;
                if (textComponent == null)
                {
                    ModLog.LogWarning2("PatchNotes native general_text not found");
                    return string.Empty;
                }

                return textComponent.text ?? string.Empty;
            }
            catch (Exception ex)
            {
                ModLog.LogWarning2("PatchNotes native general_text read failed: " +
                    ex.GetType().Name + ": " + ex.Message);
                return string.Empty;
            }
        }

        private static string[] GetPageChunks(PatchNotesWidgetBhv widget)
        {
            try
            {
                return PageChunksField?.GetValue(widget) as string[];
            }
            catch (Exception ex)
            {
                ModLog.LogWarning2("PatchNotes pageChunks read failed: " + ex.GetType().Name + ": " + ex.Message);
                return null;
            }
        }

        private static int GetCurrentPageIndex(PatchNotesWidgetBhv widget)
        {
            try
            {
                var value = CurrentPageIndexField?.GetValue(widget);
                // A missing field, a non-int value or a read failure all count as index 0, which
                // is displayed as page 1.
                return value is int ? (int)value : 0;
            }
            catch (Exception ex)
            {
                ModLog.LogWarning2("PatchNotes currentPageIndex read failed: " + ex.GetType().Name + ": " + ex.Message);
                return 0;
            }
        }

        private static int GetPageDisplayNumber(PatchNotesWidgetBhv widget)
        {
            return GetCurrentPageIndex(widget) + 1;
        }

        private static int GetPageCount(PatchNotesWidgetBhv widget)
        {
            var chunks = GetPageChunks(widget);
            // A missing or empty chunk array counts as one page.
            return chunks == null || chunks.Length == 0 ? 1 : chunks.Length;
        }

        private static void MoveToNextLine()
        {
            if (_linesNavigator == null || _linesNavigator.Count == 0)
            {
                ScreenReaderService.Say(Loc.Get(Loc.PatchNotesMissing));
                return;
            }

            // Position is compared as a 1-based index: at Count the last line is current, so the
            // bottom is announced and nothing moves.
            if (_linesNavigator.Position >= _linesNavigator.Count)
            {
                ScreenReaderService.Say(Loc.Get(Loc.PatchNotesBottom));
                return;
            }

            _linesNavigator.MoveNext();
            Speak();
        }

        private static void MoveToPreviousLine()
        {
            if (_linesNavigator == null || _linesNavigator.Count == 0)
            {
                ScreenReaderService.Say(Loc.Get(Loc.PatchNotesMissing));
                return;
            }

            // At position 1 or below the first line is current, so the top is announced instead of
            // moving.
            if (_linesNavigator.Position <= 1)
            {
                ScreenReaderService.Say(Loc.Get(Loc.PatchNotesTop));
                return;
            }

            _linesNavigator.MovePrevious();
            Speak();
        }

        private static void Speak()
        {
            // The page numbers feed only the log entry; what is spoken is the current line as
            // BuildLine returns it.
            var pageDisplay = GetPageDisplayNumber(_activeWidget);
            var pageCount = GetPageCount(_activeWidget);
            if (_linesNavigator == null || _linesNavigator.Count == 0)
            {
                ScreenReaderService.Say(Loc.Get(Loc.PatchNotesMissing));
                return;
            }

            var spoken = PatchNotesSpeech.BuildLine(
                _linesNavigator.CurrentLine,
                _linesNavigator.Position,
                _linesNavigator.Count,
                pageDisplay,
                pageCount);

            ModLog.LogNotice(
                "PatchNotes speak pageDisplay=" + pageDisplay +
                " pageCount=" + pageCount +
                " lineIndex1=" + _linesNavigator.Position +
                " lineCount=" + _linesNavigator.Count +
                " text=\"" + _linesNavigator.CurrentLine + "\"");
            ScreenReaderService.Say(spoken);
        }
    }
}
