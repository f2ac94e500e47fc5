/*
 * Lets a key hold act on the battle info screen by calling its private HandleButtonInput method
 * through reflection, first as a press and later as a release. Attach and Detach track a single
 * screen instance. TryActivate sends the press and TryDeactivate the release, and
 * _virtualCancelHeld records whether a press is outstanding. Every path that replaces or forgets
 * the tracked screen first releases an outstanding press on the old instance. Any failure clears
 * the held flag, logs, and speaks an update-failed message.
 */
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.UI;
using Assets.Code.Utils;
using Diagnostics;
using Dd2Accessibility;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using HarmonyLib;
using System;
using System.Reflection;

namespace AltarAccessibility
{
    internal static class BattleInfoInput
    {
        /// <summary>
        /// Looked up once; it stays null when no method with this signature is found, which
        /// ForceCancel checks before each invoke.
        /// </summary>
        private static readonly MethodInfo _forceCloseInputMethod = AccessTools.Method(typeof(BattleInfoUiBhv), "HandleButtonInput", new Type[]
        {
            typeof(string),
            typeof(InputActionDelegateValues)
        });

        private static BattleInfoUiBhv _trackedInstance;
        private static bool _virtualCancelHeld;

        public static void Attach(BattleInfoUiBhv instance)
        {
            if (instance == null)
            {
                ModLog.LogWarning2(Loc.Log.INN_INFO_SCREEN_TRACK_FAILED_NULL);
                ScreenReaderService.Say(Loc.Get(Loc.Keys.INN_INFO_SCREEN_UPDATE_FAILED));
                return;
            }

            // The release goes to the previous instance, because _trackedInstance is reassigned
            // only after this call.
            if (!ReferenceEquals(_trackedInstance, instance) && _virtualCancelHeld)
            {
                ForceCancel(false, Loc.Log.INN_CANCEL_REPLACED_INSTANCE);
            }

            _trackedInstance = instance;
            _virtualCancelHeld = false;
            ModLog.LogNotice(Loc.Log.INN_INFO_SCREEN_TRACKED);
        }

        public static void Detach(BattleInfoUiBhv instance)
        {
            if (!ReferenceEquals(_trackedInstance, instance))
            {
                return;
            }

            if (_virtualCancelHeld)
            {
                ForceCancel(false, Loc.Log.INN_CANCEL_SCREEN_DESTROYED);
            }

            _virtualCancelHeld = false;
            _trackedInstance = null;
            ModLog.LogNotice(Loc.Log.INN_INFO_SCREEN_UNTRACKED);
        }

        /// <summary>
        /// Returns true when the press was sent or is already held, so repeated activation never
        /// sends a second press. Returns false outside combat, when a screen sits on top of the
        /// screen stack, or when the tracked screen is not active in the hierarchy.
        /// </summary>
        public static bool TryActivate()
        {
            if (GameModeMgr.CurrentMode != GameModeType.COMBAT ||
                ScreenStackIsSuppressed() ||
                !IsTrackedScreenVisible())
            {
                return false;
            }

            if (_virtualCancelHeld)
            {
                return true;
            }

            return ForceCancel(true, Loc.Log.INN_CANCEL_PRESS);
        }

        /// <summary>
        /// Only a held press is released; otherwise it returns false so callers know nothing was
        /// handled.
        /// </summary>
        public static bool TryDeactivate()
        {
            if (!_virtualCancelHeld)
            {
                return false;
            }

            return ForceCancel(false, Loc.Log.INN_CANCEL_RELEASE);
        }

        /// <summary>
        /// started true sends the press values and sets the held flag; false sends the release
        /// values and clears it. The flag changes only after a successful invoke, and each failure
        /// path resets it to false so the next TryActivate starts fresh.
        /// </summary>
        private static bool ForceCancel(bool started, string reason)
        {
            var instance = _trackedInstance;
            if (instance == null || instance.gameObject == null)
            {
                _virtualCancelHeld = false;
                ModLog.LogWarning2(Loc.Log.INN_INFO_SCREEN_MISSING + reason);
                ScreenReaderService.Say(Loc.Get(Loc.Keys.INN_INFO_SCREEN_UPDATE_FAILED));
                return false;
            }

            if (_forceCloseInputMethod == null)
            {
                _virtualCancelHeld = false;
                ModLog.LogError2(Loc.Log.INN_CANCEL_METHOD_UNAVAILABLE);
                ScreenReaderService.Say(Loc.Get(Loc.Keys.INN_INFO_SCREEN_UPDATE_FAILED));
                return false;
            }

            var values = started
                ? new InputActionDelegateValues(false, false, true, 1f, Loc.Keys.INN_INFO_SCREEN_ACTION)
                : new InputActionDelegateValues(false, true, false, 0f, Loc.Keys.INN_INFO_SCREEN_ACTION);

            try
            {
                _forceCloseInputMethod.Invoke(instance, new object[] { Loc.Keys.INN_INFO_SCREEN_BUTTON, values });
                _virtualCancelHeld = started;
                ModLog.LogLabeled(
                    ModConfig.InnGamepadXBinding,
                    Loc.Log.INN_CANCEL_INVOKED + (started ? Loc.Log.STARTED : Loc.Log.PERFORMED) +
                    Loc.Log.REASON_PREFIX + reason);
                return true;
            }
            catch (Exception ex)
            {
                _virtualCancelHeld = false;
                ModLog.LogError2(string.Format(Loc.Log.INN_CANCEL_INVOKE_FAILED, reason, ex));
                ScreenReaderService.Say(Loc.Get(Loc.Keys.INN_INFO_SCREEN_UPDATE_FAILED));
                return false;
            }
        }

        /// <summary>
        /// Unity's overloaded null check also treats a destroyed screen as not visible.
        /// </summary>
        private static bool IsTrackedScreenVisible()
        {
            return _trackedInstance != null &&
                   _trackedInstance.gameObject != null &&
                   _trackedInstance.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Reports suppression when the screen stack exists and its top-most entry has a screen
        /// object; with no stack singleton, nothing is suppressed.
        /// </summary>
        private static bool ScreenStackIsSuppressed()
        {
            if (!SingletonMonoBehaviour<Assets.Code.UI.Screens.ScreenStackBhv>.HasInstance(false))
            {
                return false;
            }

            var topScreen = SingletonMonoBehaviour<Assets.Code.UI.Screens.ScreenStackBhv>.Instance.GetTopMostScreenInstance();
            return topScreen != null && topScreen.m_screenObj != null;
        }
    }
}
