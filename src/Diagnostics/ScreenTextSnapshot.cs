/*
 * Collects every TextMeshPro and legacy UI Text under a screen or object and writes one verbose
 * line per element, giving its path, activity flags, type, raw text and sanitized text. These
 * lines sit between a context line with a summary and a completion line. LogTopScreen finds the
 * top screen on the screen stack and dumps it. When the stack, the top screen or its UiScreenBhv
 * is missing, it logs only a notice and a context line. Context lines name the active scene, the
 * game mode, the top screen and the selected object's full path. Most output needs both debug mode
 * and the page-snapshot setting.
 */
using App.Text;
using Assets.Code.Game;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Dd2Accessibility;
using Dd2Accessibility.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Diagnostics
{
    // Snapshots on-screen texts to the log while debug mode and page text snapshots are enabled.
    internal static class ScreenTextSnapshot
    {
        public static void LogScreen(UiScreenBhv bhv)
        {
            LogScreen(StringTable.TextDumper_ContextUiScreen(), bhv);
        }

        public static void LogHierarchy(string contextSource, GameObject go)
        {
            // Both switches are checked first, so with either one off nothing is collected or
            // logged, not even the null-target warning.
            if (!ModConfig.LogPageTextSnapshots || !ModLog.DebugMode)
                return;

            if (go == null)
            {
                ModLog.LogWarning2(StringTable.TextDumperDumpWithoutTarget() + contextSource + StringTable.TextDumperNullGameObjectSuffix());
                return;
            }

            // With includeInactive false, components on inactive objects are skipped; the counts
            // in the summary line are the lengths of these arrays.
            TMP_Text[] tmpTexts = go.GetComponentsInChildren<TMP_Text>(false);
            Text[] uiTexts = go.GetComponentsInChildren<Text>(false);

            LogSceneContext(contextSource);
            ModLog.LogVerbose(string.Format(StringTable.TextDumperGameObjectSummary(), contextSource, go.name, tmpTexts.Length, uiTexts.Length));

            // All TextMeshPro entries are logged before the legacy Text entries, and each kind is
            // numbered from zero, so index 0 can appear once per kind.
            for (int i = 0; i < tmpTexts.Length; i++)
                DumpTMP(go.transform, tmpTexts[i], i);

            for (int i = 0; i < uiTexts.Length; i++)
                DumpUIText(go.transform, uiTexts[i], i);

            ModLog.LogVerbose(StringTable.TextDumperGameObjectComplete() + contextSource + StringTable.TextSnapshotComplete() + go.name);
        }

        public static void LogSnapshotNote(string contextSource, string screenName)
        {
            if (!ModConfig.LogPageTextSnapshots || !ModLog.DebugMode)
                return;

            ModLog.LogVerbose(StringTable.TextDumperScreenMarker() + contextSource + StringTable.ScreenPrefix() + screenName);
            // The context line that follows uses a fixed fallback label instead of contextSource.
            LogSceneContext(StringTable.TextDumperBackendScreenFallback());
        }

        public static void LogSceneContext(string contextSource)
        {
            if (!ModConfig.LogPageTextSnapshots || !ModLog.DebugMode)
                return;

            ModLog.LogVerbose(string.Format(
                StringTable.TextDumperContextFormat(),
                contextSource,
                SceneManager.GetActiveScene().name,
                GameModeMgr.CurrentMode,
                GetTopScreenName(),
                GetCurrentSelectedPath()));
        }

        /// <summary>
        /// This method has no gate of its own: with debug mode on, the fallback notices below print
        /// even when page snapshots are off, while dumps and context lines stay gated.
        /// </summary>
        public static void LogTopScreen()
        {
            if (!SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false))
            {
                ModLog.LogNotice(StringTable.TextDumperScreenStackUnavailable());
                LogSceneContext(StringTable.TextDumperBackendCurrentPageFallback());
                return;
            }

            ScreenStackBhv.ScreenOrderItem topScreen = SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostScreenInstance();
            // A missing top entry or screen object logs a notice and then only the context line.
            if (topScreen == null || topScreen.m_screenObj == null)
            {
                ModLog.LogNotice(StringTable.TextDumperNoTopScreenOrTransitioning());
                LogSceneContext(StringTable.TextDumperBackendTransitionFallback());
                return;
            }

            // The top object must carry UiScreenBhv itself, since a component on a child is not
            // found here; otherwise the object's name is reported.
            UiScreenBhv screen = topScreen.m_screenObj.GetComponent<UiScreenBhv>();
            if (screen == null)
            {
                ModLog.LogNotice(StringTable.TextDumperTopScreenUiScreenBhvMissing() + topScreen.m_screenObj.name);
                LogSceneContext(StringTable.TextDumperBackendUiComponentFallback());
                return;
            }

            LogScreen(StringTable.TextDumperCurrentPageContext(), screen);
        }

        /// <summary>
        /// Follows the same steps as LogHierarchy, starting from the screen's own object, and
        /// reports a null screen with its own suffix.
        /// </summary>
        private static void LogScreen(string contextSource, UiScreenBhv bhv)
        {
            if (!ModConfig.LogPageTextSnapshots || !ModLog.DebugMode)
                return;

            if (bhv == null)
            {
                ModLog.LogWarning2(StringTable.TextDumperDumpWithoutTarget() + contextSource + StringTable.TextDumperNullScreenSuffix());
                return;
            }

            GameObject go = bhv.gameObject;
            TMP_Text[] tmpTexts = go.GetComponentsInChildren<TMP_Text>(false);
            Text[] uiTexts = go.GetComponentsInChildren<Text>(false);

            LogSceneContext(contextSource);
            ModLog.LogVerbose(string.Format(StringTable.TextDumperGameObjectSummary(), contextSource, go.name, tmpTexts.Length, uiTexts.Length));

            for (int i = 0; i < tmpTexts.Length; i++)
                DumpTMP(go.transform, tmpTexts[i], i);

            for (int i = 0; i < uiTexts.Length; i++)
                DumpUIText(go.transform, uiTexts[i], i);

            ModLog.LogVerbose(StringTable.TextDumperGameObjectComplete() + contextSource + StringTable.TextSnapshotComplete() + go.name);
        }

        private static void DumpTMP(Transform root, TMP_Text text, int index)
        {
            if (text == null)
            {
                ModLog.LogVerbose(string.Format(StringTable.TextDumperTmpNull(), index));
                return;
            }

            // Null text is logged as empty, and the line carries both the raw string and its
            // sanitized form.
            string rawText = text.text ?? string.Empty;
            string safeText = TextSanitizer.ForLog(rawText);

            ModLog.LogVerbose(string.Format(
                StringTable.TextDumperTmpEntry(),
                index,
                CaptureHierarchyPath(root, text.transform),
                text.gameObject.activeInHierarchy,
                text.enabled,
                text.GetType().Name,
                rawText,
                safeText));
        }

        private static void DumpUIText(Transform root, Text text, int index)
        {
            if (text == null)
            {
                ModLog.LogVerbose(string.Format(StringTable.TextDumperUiNull(), index));
                return;
            }

            string rawText = text.text ?? string.Empty;
            string safeText = TextSanitizer.ForLog(rawText);

            ModLog.LogVerbose(string.Format(
                StringTable.TextDumperUiEntry(),
                index,
                CaptureHierarchyPath(root, text.transform),
                text.gameObject.activeInHierarchy,
                text.enabled,
                text.GetType().Name,
                rawText,
                safeText));
        }

        /// <summary>
        /// Builds the path from transform up to root, joined by a StringTable separator. With root
        /// Canvas and Label under Panel under Canvas, the loop yields Panel+sep+Label, stops at
        /// Canvas and returns Canvas+sep+Panel+sep+Label. If root is never met, the path runs up to
        /// the scene top without root. A null root, or a transform equal to root, gives just its
        /// own name.
        /// </summary>
        private static string CaptureHierarchyPath(Transform root, Transform transform)
        {
            if (transform == null)
                return StringTable.CachedText289();

            if (root == null || transform == root)
                return transform.name;

            string path = transform.name;
            Transform current = transform.parent;

            while (current != null && current != root)
            {
                path = current.name + StringTable.CachedText75() + path;
                current = current.parent;
            }

            if (current == root)
                return root.name + StringTable.CachedText75() + path;

            return path;
        }

        /// <summary>
        /// Returns one fallback when no screen stack exists and another when the stack has no top
        /// object; otherwise it returns that object's name.
        /// </summary>
        private static string GetTopScreenName()
        {
            if (!SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false))
                return StringTable.TextDebugInfoNone();

            ScreenStackBhv.ScreenOrderItem topScreen = SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostScreenInstance();
            if (topScreen == null || topScreen.m_screenObj == null)
                return StringTable.CachedText282();

            return topScreen.m_screenObj.name;
        }

        private static string GetCurrentSelectedPath()
        {
            // With no EventSystem or no selection this returns a fallback; otherwise it returns
            // the selected object's full path from the scene top.
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null || eventSystem.currentSelectedGameObject == null)
                return StringTable.CachedText282();

            return CaptureHierarchyPath(eventSystem.currentSelectedGameObject.transform);
        }

        /// <summary>
        /// Unlike the rooted overload, this walks all the way to the scene top; Label under Panel
        /// under Canvas gives Canvas+sep+Panel+sep+Label.
        /// </summary>
        private static string CaptureHierarchyPath(Transform transform)
        {
            if (transform == null)
                return StringTable.CachedText289();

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
