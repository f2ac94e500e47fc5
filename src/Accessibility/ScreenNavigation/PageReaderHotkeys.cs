/*
 * Builds a spoken, line-by-line reading of the top-most screen's visible text and lets the user
 * step through it with keys. F2 (or the ReadPage command) walks the screen hierarchy and collects
 * readable TextMeshPro and uGUI Text strings that are not inside an interactable control.
 * PageTextLineBuilder turns those strings into lines, which are wrapped in a CreditsLineNavigator.
 * The navigator is kept in static state, so Page Up/Down step through the snapshot taken at the
 * last F2 rather than the live screen. Every announcement goes both to the mod log and to the
 * screen reader.
 */
using App.Text;
using Assets.Code.Inputs;
using Assets.Code.UI;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Diagnostics;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.UI;
using System;
using System.Collections.Generic;

namespace Accessibility.ScreenNavigation
{
    internal static class PageReaderHotkeys
    {
        /// <summary>
        /// Snapshot from the last F2; null means no page has been read yet or the last read found
        /// no screen, and in either case Page Up/Down are not claimed.
        /// </summary>
        private static CreditsLineNavigator lineNavigator;
        /// <summary>
        /// Zero while there is no snapshot; it is used only in the per-line log entry, to tell
        /// apart reads of different instances of the same screen.
        /// </summary>
        private static int screenInstanceId;
        private static string screenName;

        /// <summary>
        /// Chords with Shift belong to other hotkeys (Shift+F2 is the previous speech history
        /// entry, Ctrl+Shift+Page Up/Down switch sub-screens), so the reader takes its keys only
        /// without Shift.
        /// </summary>
        public static bool HandleKeyDown(UnityEngine.Event keyEvent)
        {
            // Non-KeyDown events return false so one press runs a command once, not again on
            // key-up or layout events.
            if (keyEvent == null || keyEvent.type != UnityEngine.EventType.KeyDown || keyEvent.shift)
            {
                return false;
            }

            // F2 is claimed even without a snapshot, because reading the page is what creates one.
            if (keyEvent.keyCode == UnityEngine.KeyCode.F2)
            {
                ExecuteCommand(PageReaderCommand.ReadPage);
                keyEvent.Use();
                return true;
            }

            // Without a snapshot the Page keys return false and are left to any other handler.
            if (keyEvent.keyCode == UnityEngine.KeyCode.PageDown && lineNavigator != null)
            {
                ExecuteCommand(PageReaderCommand.NextLine);
                keyEvent.Use();
                return true;
            }

            if (keyEvent.keyCode == UnityEngine.KeyCode.PageUp && lineNavigator != null)
            {
                ExecuteCommand(PageReaderCommand.PreviousLine);
                keyEvent.Use();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns whether a command ran: line commands are refused when there is no snapshot, and
        /// unlisted commands always return false, so callers can fall through.
        /// </summary>
        internal static bool ExecuteCommand(PageReaderCommand command)
        {
            if (command == PageReaderCommand.ReadPage)
            {
                ModLog.LogLabeled(StringTable.CachedText3185(), StringTable.CachedText3186());
                ReadPage();
                return true;
            }

            if (command == PageReaderCommand.NextLine && lineNavigator != null)
            {
                ModLog.LogLabeled(StringTable.CachedText3187(), StringTable.CachedText3188());
                ReadNextLine();
                return true;
            }

            if (command == PageReaderCommand.PreviousLine && lineNavigator != null)
            {
                ModLog.LogLabeled(StringTable.CachedText3189(), StringTable.CachedText3190());
                ReadPreviousLine();
                return true;
            }

            return false;
        }

        private static void ReadPage()
        {
            // With no screen, all three state fields are cleared so Page Up/Down cannot keep
            // walking the lines of a screen that is gone.
            UiScreenBhv screenInstance = GetTopScreen();
            if (screenInstance == null)
            {
                lineNavigator = null;
                screenInstanceId = 0;
                screenName = null;
                ModLog.LogNotice(StringTable.CachedText3191());
                ScreenReaderService.Say(Loc.Get(StringTable.CachedText3192()));
                return;
            }

            // The snapshot is rebuilt from scratch on each F2, so text that appeared since the
            // last read shows up only after pressing F2 again.
            lineNavigator = CreditsLineNavigator.FromTexts(PageTextLineBuilder.BuildLines(CollectVisibleTexts(screenInstance.gameObject)));
            screenInstanceId = screenInstance.GetInstanceID();
            screenName = screenInstance.gameObject.name;
            ModLog.LogNotice(string.Format(StringTable.CachedText3193(), screenName, lineNavigator.Count));
            AnnounceCurrentLine();
        }

        private static UiScreenBhv GetTopScreen()
        {
            if (!SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false))
            {
                return null;
            }

            ScreenStackBhv.ScreenOrderItem item = SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostScreenInstance();
            if (item == null || item.m_screenObj == null)
            {
                return null;
            }

            return item.m_screenObj.GetComponent<UiScreenBhv>();
        }

        private static IEnumerable<string> CollectVisibleTexts(UnityEngine.GameObject root)
        {
            List<string> texts = new List<string>();
            if (root == null)
            {
                return texts;
            }

            UnityEngine.Transform rootTransform = root.transform;
            // Passing true also returns components on inactive objects; IsReadable then drops
            // them, so the result matches what is actually drawn.
            TMPro.TMP_Text[] tmpTexts = root.GetComponentsInChildren<TMPro.TMP_Text>(true);
            for (int index = 0; index < tmpTexts.Length; index++)
            {
                TMPro.TMP_Text tmpText = tmpTexts[index];
                if (IsReadable(tmpText) && !IsInsideInteractable(tmpText.transform, rootTransform))
                {
                    texts.Add(tmpText.text);
                }
            }

            // uGUI texts are appended after all TextMeshPro texts, so lines follow component type
            // first and hierarchy order second, not on-screen position.
            UnityEngine.UI.Text[] uiTexts = root.GetComponentsInChildren<UnityEngine.UI.Text>(true);
            for (int index = 0; index < uiTexts.Length; index++)
            {
                UnityEngine.UI.Text uiText = uiTexts[index];
                if (IsReadable(uiText) && !IsInsideInteractable(uiText.transform, rootTransform))
                {
                    texts.Add(uiText.text);
                }
            }

            return texts;
        }

        private static bool IsReadable(TMPro.TMP_Text text)
        {
            // A text counts only if it is enabled, active, not culled, has both colour alpha and
            // renderer alpha above 0.001 (e.g. a label faded to alpha 0 is skipped), and holds
            // non-whitespace text.
            return text != null
                && text.enabled
                && text.gameObject.activeInHierarchy
                && text.color.a > 0.001f
                && text.canvasRenderer != null
                && !text.canvasRenderer.cull
                && text.canvasRenderer.GetAlpha() > 0.001f
                && !string.IsNullOrWhiteSpace(text.text);
        }

        private static bool IsInsideInteractable(UnityEngine.Transform start, UnityEngine.Transform root)
        {
            // Walks from the text upward through its parents; any enabled, active, interactable
            // Selectable on the way makes the text part of a control, and such text is left out of
            // the page.
            for (UnityEngine.Transform current = start; current != null; current = current.parent)
            {
                UnityEngine.UI.Selectable selectable = current.GetComponent<UnityEngine.UI.Selectable>();
                if (selectable != null && selectable.enabled && selectable.gameObject.activeInHierarchy && selectable.IsInteractable())
                {
                    ModLog.LogNotice(StringTable.CachedText3194() + AltarAccessibility.TransformPaths.GetPath(start) + StringTable.CachedText3195() + AltarAccessibility.TransformPaths.GetPath(current));
                    return true;
                }

                // The root itself is checked, then the walk stops, so Selectables above the screen
                // do not hide its texts.
                if (current == root)
                {
                    break;
                }
            }

            return false;
        }

        private static bool IsReadable(UnityEngine.UI.Text text)
        {
            return text != null
                && text.enabled
                && text.gameObject.activeInHierarchy
                && text.color.a > 0.001f
                && text.canvasRenderer != null
                && !text.canvasRenderer.cull
                && text.canvasRenderer.GetAlpha() > 0.001f
                && !string.IsNullOrWhiteSpace(text.text);
        }

        private static void ReadNextLine()
        {
            if (lineNavigator == null || lineNavigator.Count == 0)
            {
                ScreenReaderService.Say(Loc.Get(StringTable.CachedText3196()));
                return;
            }

            if (lineNavigator.Position >= lineNavigator.Count)
            {
                ScreenReaderService.Say(Loc.Get(StringTable.CachedText3197()));
                return;
            }

            lineNavigator.MoveNext();
            AnnounceCurrentLine();
        }

        private static void ReadPreviousLine()
        {
            if (lineNavigator == null || lineNavigator.Count == 0)
            {
                ScreenReaderService.Say(Loc.Get(StringTable.CachedText3196()));
                return;
            }

            if (lineNavigator.Position <= 1)
            {
                ScreenReaderService.Say(Loc.Get(StringTable.CachedText3198()));
                return;
            }

            lineNavigator.MovePrevious();
            AnnounceCurrentLine();
        }

        private static void AnnounceCurrentLine()
        {
            // Covers a screen with no readable text: the snapshot exists but is empty, so the
            // empty-page message is spoken.
            if (lineNavigator == null || lineNavigator.Count == 0)
            {
                ScreenReaderService.Say(Loc.Get(StringTable.CachedText3196()));
                return;
            }

            ModLog.LogNotice(string.Format(StringTable.CachedText3199(), screenName, screenInstanceId, lineNavigator.Position, lineNavigator.Count, lineNavigator.CurrentLine));
            // The localized format receives position, count and line text, e.g. "3", "5" and the
            // third line.
            ScreenReaderService.Say(Loc.Get(StringTable.CachedText3200(), lineNavigator.Position, lineNavigator.Count, lineNavigator.CurrentLine));
        }
    }
}
