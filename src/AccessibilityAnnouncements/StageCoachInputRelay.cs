/*
 * Forwards a gamepad press to the Stage Coach screen's purchase action handler through reflection.
 * SetCurrentScreen and ClearCurrentScreen keep the screen in _activePurchaseSurface.
 * TryInvokeInputHandler acts only when that screen is still active, the game mode is INN and the
 * game type is KINGDOM. Its return value says whether this relay took the input. The value stays
 * true when the handler is missing or throws; the failure is then logged and an unavailable
 * message is spoken.
 */
using App.Text;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Diagnostics;
using Dd2Accessibility;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using HarmonyLib;
using KingdomAccessibility;
using System;
using System.Reflection;

namespace AccessibilityAnnouncements
{
    internal static class StageCoachInputRelay
    {
        /// <summary>
        /// Looked up by name with the exact (string, InputActionDelegateValues) signature, so an
        /// overload with other parameters is not matched. The handle is null if no such method
        /// exists.
        /// </summary>
        private static readonly MethodInfo _triggerPurchaseActionMethod = AccessTools.Method(
            typeof(StageCoachConfigUiBhv),
            StringTable.PurchaseActionMethodName(),
            new Type[] { typeof(string), typeof(InputActionDelegateValues) });
        private static StageCoachConfigUiBhv _activePurchaseSurface;

        internal static void SetCurrentScreen(StageCoachConfigUiBhv bhv)
        {
            _activePurchaseSurface = bhv;
        }

        internal static void ClearCurrentScreen(StageCoachConfigUiBhv bhv)
        {
            // Clears only when the same instance is passed, so a stale clear does not drop a newer
            // screen.
            if (_activePurchaseSurface == bhv)
            {
                _activePurchaseSurface = null;
            }
        }

        internal static bool TryInvokeInputHandler()
        {
            StageCoachConfigUiBhv bhv = GetActiveSurface();

            if (!IsAvailable(bhv))
            {
                return false;
            }

            if (_triggerPurchaseActionMethod == null)
            {
                HandleFailure(StringTable.PurchaseMethodMissingText());

                // Returns true even though nothing ran, so the press counts as taken while the
                // player hears the unavailable message.
                return true;
            }

            try
            {
                InputActionDelegateValues controlAction = new InputActionDelegateValues(true, false, false, 1f, StringTable.CachedText350());
                // The action name and the synthesized values become the handler's two arguments.
                // Exceptions from the handler arrive wrapped in TargetInvocationException and go
                // to HandleFailure.
                _triggerPurchaseActionMethod.Invoke(bhv, new object[] { StringTable.InventoryXActionName(), controlAction });
                ModLog.LogLabeled(AssetPathLabel.GetLocalizedLabel(ModConfig.InnGamepadXBinding), StringTable.ActivateSelectedItemText());

                return true;
            }
            catch (Exception ex)
            {
                HandleFailure(string.Format(StringTable.PurchaseInvokeFailedFormat(), ex));

                return true;
            }
        }

        private static StageCoachConfigUiBhv GetActiveSurface()
        {
            // Unity's equality treats destroyed objects as null, so a destroyed or inactive screen
            // is cleared and null is returned.
            if (_activePurchaseSurface != null && _activePurchaseSurface.gameObject != null
                && _activePurchaseSurface.gameObject.activeInHierarchy)
            {
                return _activePurchaseSurface;
            }

            _activePurchaseSurface = null;

            return null;
        }

        private static bool IsAvailable(StageCoachConfigUiBhv bhv)
        {
            // Unlike the check in StageCoachFocusHelper, this one ignores the input device and the
            // screen's editable state, and looks only at game mode and game type.
            return bhv != null && GameModeMgr.CurrentMode == GameModeType.INN
                && Singleton<GameTypeMgr>.HasInstance()
                && Singleton<GameTypeMgr>.Instance.CurrentGameType == GameType.KINGDOM;
        }

        private static void HandleFailure(string diagnostic)
        {
            ModLog.LogError2(StringTable.PurchaseFailedText() + diagnostic);
            ScreenReaderService.Say(Dd2Accessibility.Localization.Loc.Get(StringTable.PurchaseUnavailableKey()));
        }
    }
}
