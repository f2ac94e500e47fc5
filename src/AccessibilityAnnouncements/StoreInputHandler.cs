/*
 * Lets accessibility keys trigger a store screen's input actions by calling its private
 * input-delegate method through reflection. A store screen registers with Register and clears
 * itself with Unregister. Each of the three Try methods builds an InputActionDelegateValues and
 * passes it to Invoke. Invoke acts only while the registered screen's GameObject is active in the
 * hierarchy, and returns true only when the reflective call finished without throwing.
 */
using System;
using System.Reflection;
using Assets.Code.Inputs;
using Assets.Code.UI.Screens;
using UnityEngine;
using App.Text;
using Diagnostics;
using HarmonyLib;

namespace AccessibilityAnnouncements
{
    internal static class StoreInputHandler
    {
        private static readonly MethodInfo BeginDelegateMethod = AccessTools.Method(
            typeof(StoreUiBhv),
            StringTable.Text3584(),
            new[] { typeof(string), typeof(InputActionDelegateValues) });

        /// <summary>
        /// Only one store screen is tracked. Unregister ignores any instance other than the one
        /// registered.
        /// </summary>
        private static StoreUiBhv? _ui;

        public static void Register(StoreUiBhv? instance)
        {
            if (instance == null)
            {
                return;
            }

            _ui = instance;
            ModLog.LogNotice(StringTable.Text3579());
        }

        public static void Unregister(StoreUiBhv? instance)
        {
            if (instance == null || !ReferenceEquals(_ui, instance))
            {
                return;
            }

            _ui = null;
            ModLog.LogNotice(StringTable.Text3580());
        }

        public static bool TryInvokeStoreAction()
        {
            // The three actions differ only in which of the first three flags is set and in the
            // float, which is 1 for the first two and 0 for the secondary action.
            return Invoke(
                StringTable.Text924(),
                new InputActionDelegateValues(false, false, true, 1f, StringTable.CachedText350()));
        }

        public static bool TryInvokeStoreAltAction()
        {
            return Invoke(
                StringTable.Text1986(),
                new InputActionDelegateValues(true, false, false, 1f, StringTable.CachedText350()));
        }

        public static bool TryInvokeStoreSecondaryAction()
        {
            return Invoke(
                StringTable.Text923(),
                new InputActionDelegateValues(false, true, false, 0f, StringTable.CachedText350()));
        }

        private static bool Invoke(string actionName, InputActionDelegateValues values)
        {
            StoreUiBhv? ui = _ui;
            // Unity's overloaded == makes ui == null true for a destroyed screen as well, so a
            // stale registration returns false here.
            if (ui == null || ui.gameObject == null || !ui.gameObject.activeInHierarchy)
            {
                return false;
            }

            if (BeginDelegateMethod == null)
            {
                ModLog.LogError2(StringTable.Text3581());
                return false;
            }

            try
            {
                // The first argument is the same for every action, so the actions differ only in
                // values. actionName is used only in the logs.
                BeginDelegateMethod.Invoke(ui, new object[] { StringTable.Text1988(), values });
                ModLog.LogLabeled(StringTable.CachedText352(), StringTable.Text3582() + actionName);
                return true;
            }
            catch (Exception ex)
            {
                ModLog.LogError2(string.Format(StringTable.Text3583(), actionName, ex));
                return false;
            }
        }
    }
}
