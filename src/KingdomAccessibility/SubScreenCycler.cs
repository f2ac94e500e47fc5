/*
 * Lets the keyboard step between the sub-screens of a sub-screen collection while in Inn mode.
 * Enter and exit calls keep the most recently entered collection in shared state. CycleSubScreen
 * turns a direction into an offset of -1 or +1 and calls the collection's stepping method through
 * reflection. IsInsideActiveSubScreen tests whether an object lies within that collection's
 * current sub-screen.
 */
using System.Reflection;
using System.Text;
using App.Text;
using Assets.Code.Game;
using Assets.Code.UI.Widgets;
using Diagnostics;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Dd2Accessibility.UI;
using HarmonyLib;
using UnityEngine;

namespace KingdomAccessibility
{
    internal static class SubScreenCycler
    {
        /// <summary>
        /// Looked up once, by name, through Harmony's AccessTools with a single int parameter. It
        /// is null if no such method exists, which CycleSubScreen checks before invoking it.
        /// </summary>
        private static readonly MethodInfo StepActiveSubScreen =
            AccessTools.Method(
                typeof(SubScreenCollectionBhv),
                StringTable.CachedText363(),
                new System.Type[] { typeof(int) });
        /// <summary>
        /// The last entered collection. It is cleared only when that same collection exits, so an
        /// exit from another collection leaves it in place.
        /// </summary>
        private static SubScreenCollectionBhv activeCollection;

        public static void OnCollectionEntered(SubScreenCollectionBhv collection)
        {
            if (collection == null)
            {
                return;
            }

            activeCollection = collection;
            ModLog.LogNotice(
                StringTable.InnSubScreenActiveCollection() +
                GetHierarchyPath(collection.transform));
        }

        public static void OnCollectionExited(SubScreenCollectionBhv collection)
        {
            if (collection == null || activeCollection != collection)
            {
                return;
            }

            activeCollection = null;
            ModLog.LogNotice(StringTable.InnSubScreenNoActiveCollection());
        }

        public static bool CycleSubScreen(InnSubScreenCycleDirection direction)
        {
            // Outside INN mode, or for None, false is returned without any speech.
            if (direction == InnSubScreenCycleDirection.None ||
                GameModeMgr.CurrentMode != GameModeType.INN)
            {
                return false;
            }

            SubScreenCollectionBhv collection = activeCollection;
            if (collection == null ||
                collection.gameObject == null ||
                !collection.gameObject.activeInHierarchy)
            {
                ModLog.LogWarning2(StringTable.InnSubScreenStepUnavailable());
                ScreenReaderService.Say(Loc.Get(StringTable.InputRemapNoOtherBinding()));
                return false;
            }

            if (StepActiveSubScreen == null)
            {
                ModLog.LogError2(StringTable.InnSubScreenStepMissing());
                ScreenReaderService.Say(Loc.Get(StringTable.InputRemapNoOtherBinding()));
                return false;
            }

            // Previous maps to -1; Next, the only other value reaching here, maps to +1.
            int offset = direction == InnSubScreenCycleDirection.Previous
                ? -1
                : 1;
            ModLog.LogLabeled(
                direction.ToString(),
                string.Format(StringTable.InnSubScreenOffsetLog(), (object)offset));

            // Any exception from the reflected call, which reflection wraps in a
            // TargetInvocationException, is logged with the offset and spoken as a failure instead
            // of reaching the caller.
            try
            {
                StepActiveSubScreen.Invoke(collection, new object[] { offset });
                return true;
            }
            catch (System.Exception ex)
            {
                ModLog.LogError2(
                    string.Format(
                        StringTable.InnSubScreenStepFailed(),
                        (object)offset,
                        (object)ex));
                ScreenReaderService.Say(Loc.Get(StringTable.InputRemapNoOtherBinding()));
                return false;
            }
        }

        public static bool IsInsideActiveSubScreen(GameObject gameObject)
        {
            if (gameObject == null || GameModeMgr.CurrentMode != GameModeType.INN)
            {
                return false;
            }

            GameObject activeSubScreen = GetActiveSubScreenObject();
            if (activeSubScreen == null || !activeSubScreen.activeInHierarchy)
            {
                return false;
            }

            // True for the sub-screen object itself or any of its descendants, such as a button
            // nested two levels below it.
            return gameObject == activeSubScreen ||
                   gameObject.transform.IsChildOf(activeSubScreen.transform);
        }

        internal static GameObject GetActiveSubScreenObject()
        {
            // Returns null when no collection is active or its object is inactive, before asking
            // the collection for its sub-screen.
            SubScreenCollectionBhv collection = activeCollection;
            if (collection == null ||
                collection.gameObject == null ||
                !collection.gameObject.activeInHierarchy)
            {
                return null;
            }

            return collection.GetActiveSubScreen();
        }

        private static string GetHierarchyPath(Transform transform)
        {
            if (transform == null)
            {
                // A null transform gives the CachedText289 constant in place of a path.
                return StringTable.CachedText289();
            }

            var path = new StringBuilder(transform.name);
            Transform parent = transform.parent;
            // Builds a path from the root down by putting each ancestor's name and the
            // CachedText362 separator in front. For Root, Panel, Inn it starts with Inn, then
            // inserts Panel, then Root.
            while (parent != null)
            {
                path.Insert(
                    0,
                    parent.name + StringTable.CachedText362());
                parent = parent.parent;
            }

            return path.ToString();
        }
    }
}
