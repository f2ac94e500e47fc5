/*
 * Keeps the inn upgrade screen reachable from the keyboard using two pieces of shared static
 * state: activeScreen, set by whichever Activate call last passed IsScreenUsable, and
 * OriginalNavigation, the first navigation seen for each touched button. ActivateScreen and
 * ActivateCategory refresh every usable button and focus one; ActivateButton handles a single
 * button as it appears. TryNavigate needs a prior Activate call, because it invokes the reflected
 * slot handler on activeScreen, and only while that screen is opened and topmost. ReleaseScreen
 * for the same screen, or ResetNavigation, writes the saved navigation back and clears both.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using App.Text;
using Assets.Code.UI.Inn;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Diagnostics;
using Dd2Accessibility.Services;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Loc = Dd2Accessibility.Localization.Loc;

namespace KingdomAccessibility
{
    /// <summary>
    /// Makes the native Inn upgrade screen usable with keyboard and mouse: its upgrade buttons are switched
    /// to automatic navigation, the selected or first interactable upgrade is given focus, and a shortcut
    /// invokes the native purchase handler for either upgrade slot.
    /// Upgrade purchases redraw the screen, so this class owns its transient button registry and restores
    /// the original navigation settings when the screen is released.
    /// </summary>
    internal static class InnUpgradeNavigation
    {
        /// <summary>
        /// Private slot handlers found by name and exact (string, InputActionDelegateValues)
        /// signature; either is null when no such method exists, which TryNavigate reports aloud.
        /// </summary>
        private static readonly MethodInfo FirstSlotHandler =
            AccessTools.Method(typeof(SubScreenInnUpgradeBhv), StringTable.tp(),
                new[] { typeof(string), typeof(Assets.Code.Inputs.InputActionDelegateValues) });

        private static readonly MethodInfo SecondSlotHandler =
            AccessTools.Method(typeof(SubScreenInnUpgradeBhv), StringTable.tQ(),
                new[] { typeof(string), typeof(Assets.Code.Inputs.InputActionDelegateValues) });

        /// <summary>
        /// Holds the navigation a button had before its first switch; later switches never
        /// overwrite it, so redraws after purchases still restore the real original.
        /// </summary>
        private static readonly Dictionary<Selectable, Navigation> OriginalNavigation = new Dictionary<Selectable, Navigation>();

        private static SubScreenInnUpgradeBhv activeScreen;

        public static void ActivateScreen(SubScreenInnUpgradeBhv screen)
        {
            if (!IsScreenUsable(screen))
                return;

            activeScreen = screen;
            RefreshButtons(screen, StringTable.Xl(), true);
        }

        /// <summary>
        /// Resolves the screen from the category's parents, inactive ones included, and refreshes
        /// the whole screen as ActivateScreen does, differing only in the log tag.
        /// </summary>
        public static void ActivateCategory(InnUpgradeCategoryWidgetBhv category)
        {
            if (category == null)
                return;

            SubScreenInnUpgradeBhv screen = category.GetComponentInParent<SubScreenInnUpgradeBhv>(true);

            if (!IsScreenUsable(screen))
                return;

            activeScreen = screen;
            RefreshButtons(screen, StringTable.XM(), true);
        }

        /// <summary>
        /// Switches just this button to automatic navigation; it takes focus only once the screen
        /// is fully opened and no upgrade button is focused yet, so later buttons do not take focus
        /// from an earlier one.
        /// </summary>
        public static void ActivateButton(InnUpgradeButtonBhv button)
        {
            if (button == null)
                return;

            SubScreenInnUpgradeBhv screen = button.GetComponentInParent<SubScreenInnUpgradeBhv>(true);

            if (!IsScreenUsable(screen) || !button.gameObject.activeInHierarchy)
                return;

            activeScreen = screen;
            Selectable selectable = button.GetComponent<Selectable>();

            if (!IsSelectable(selectable))
                return;

            EnableAutomaticNavigation(selectable);

            if (screen.ScreenState == UiScreenState.OPENED && !HasFocusedUpgrade(screen))
            {
                EventSystem.current.SetSelectedGameObject(selectable.gameObject);
                ModLog.LogNotice(StringTable.Xm() + DescribePath(selectable.transform));
            }
        }

        /// <summary>
        /// A release for any screen other than activeScreen is ignored, so an old screen closing
        /// cannot wipe the state of a newer one.
        /// </summary>
        public static void ReleaseScreen(SubScreenInnUpgradeBhv screen)
        {
            if (activeScreen != screen)
                return;

            RestoreNavigation();
            activeScreen = null;
        }

        /// <summary>
        /// Invokes the native purchase handler of the chosen upgrade slot while the upgrade screen is on top.
        /// The native delegate still validates and confirms each purchase.
        /// </summary>
        public static bool TryNavigate(InnUpgradeSlot slot)
        {
            // Returns false only for an UNKNOWN slot or when the screen is not opened and topmost;
            // once a slot is accepted it returns true even when the handler is missing or throws,
            // and the failure is spoken instead.
            if (slot == InnUpgradeSlot.UNKNOWN || !IsScreenOnTop())
                return false;

            MethodInfo handler = slot == InnUpgradeSlot.FIRST ? FirstSlotHandler : SecondSlotHandler;

            if (handler == null)
            {
                ModLog.LogError2(string.Format(StringTable.XN(), slot));
                ScreenReaderService.Say(Loc.Get(StringTable.XA()));
                return true;
            }

            try
            {
                string action = slot == InnUpgradeSlot.FIRST ? StringTable.Text567() : StringTable.Text566();
                Assets.Code.Inputs.InputActionDelegateValues values =
                    new Assets.Code.Inputs.InputActionDelegateValues(true, false, false, 1f, StringTable.CachedText350());
                handler.Invoke(activeScreen, new object[] { action, values });
                ModLog.LogLabeled(slot == InnUpgradeSlot.FIRST ? StringTable.oA() : StringTable.Oz(), string.Format(StringTable.Xn(), slot));
                return true;
            }
            catch (Exception ex)
            {
                ModLog.LogError2(string.Format(StringTable.XO(), slot, ex));
                ScreenReaderService.Say(Loc.Get(StringTable.XA()));
                return true;
            }
        }

        /// <summary>
        /// Unlike ReleaseScreen, restores and clears whichever screen is active.
        /// </summary>
        public static void ResetNavigation()
        {
            RestoreNavigation();
            activeScreen = null;
        }

        /// <summary>
        /// Collects the active, interactable upgrade buttons in hierarchy order, switches each to
        /// automatic navigation and logs how many actually changed, with value as the log tag. With
        /// focus set, it keeps an upgrade button that already has focus or else picks the first
        /// collected one, then calls the button's OnSelect so its speech runs even when the
        /// selection did not change.
        /// </summary>
        private static void RefreshButtons(SubScreenInnUpgradeBhv screen, string value, bool focus)
        {
            InnUpgradeButtonBhv[] array = screen.GetComponentsInChildren<InnUpgradeButtonBhv>(true);
            List<Selectable> list = new List<Selectable>();
            int navigationBlocked = 0;

            for (int i = 0; i < array.Length; i++)
            {
                InnUpgradeButtonBhv button = array[i];

                if (button == null || !button.gameObject.activeInHierarchy)
                    continue;

                Selectable selectable = button.GetComponent<Selectable>();

                if (!IsSelectable(selectable))
                    continue;

                list.Add(selectable);

                if (EnableAutomaticNavigation(selectable))
                    navigationBlocked++;
            }

            if (navigationBlocked > 0)
                ModLog.LogNotice(string.Format(StringTable.Xo(), value, navigationBlocked));

            if (!focus || list.Count == 0 || EventSystem.current == null)
                return;

            // The focused button is found from the selection's parents, so its own Selectable can
            // be null, which the check below reports.
            InnUpgradeButtonBhv focusedButton = HasFocusedUpgrade(screen) ? EventSystem.current.currentSelectedGameObject.GetComponentInParent<InnUpgradeButtonBhv>(true) : null;
            Selectable target = focusedButton == null ? list[0] : focusedButton.GetComponent<Selectable>();

            if (target == null)
            {
                ModLog.LogError2(StringTable.XP());
                ScreenReaderService.Say(Loc.Get(StringTable.XA()));
                return;
            }

            if (EventSystem.current.currentSelectedGameObject != target.gameObject)
                EventSystem.current.SetSelectedGameObject(target.gameObject);

            InnUpgradeButtonBhv targetButton = target.GetComponent<InnUpgradeButtonBhv>();

            if (targetButton == null)
            {
                ModLog.LogError2(StringTable.Xp() + DescribePath(target.transform));
                ScreenReaderService.Say(Loc.Get(StringTable.XA()));
                return;
            }

            // Shared highlight presentation stays on the native button; only passive focus speech works here.
            targetButton.OnSelect(null);
            ModLog.LogNotice(StringTable.XQ() + value + StringTable.CachedText261() + DescribePath(target.transform));
        }

        /// <summary>
        /// Records the original navigation on first sight only and returns true only when the mode
        /// was changed. Example: a button in Explicit mode is saved and set to Automatic (true); a
        /// second call sees Automatic and returns false, leaving Explicit as the saved value.
        /// </summary>
        private static bool EnableAutomaticNavigation(Selectable selectable)
        {
            if (!OriginalNavigation.ContainsKey(selectable))
                OriginalNavigation.Add(selectable, selectable.navigation);

            Navigation navigation = selectable.navigation;

            if (navigation.mode == Navigation.Mode.Automatic)
                return false;

            navigation.mode = Navigation.Mode.Automatic;
            selectable.navigation = navigation;
            return true;
        }

        /// <summary>
        /// Writes the saved navigation back only while keyboard and mouse is the active device, but
        /// clears the record either way, so with another device active the saved values are
        /// discarded unapplied. Buttons destroyed meanwhile compare equal to null and are skipped.
        /// </summary>
        private static void RestoreNavigation()
        {
            if (Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.Inputs.InputSystemBhv>.HasInstance(false)
                && Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.Inputs.InputSystemBhv>.Instance.ActiveInputDevice ==
                    Assets.Code.Inputs.InputSystemBhv.InputDevice.Keyboard_Mouse)
            {
                foreach (KeyValuePair<Selectable, Navigation> entry in OriginalNavigation)
                {
                    if (entry.Key != null)
                        entry.Key.navigation = entry.Value;
                }
            }

            OriginalNavigation.Clear();
        }

        /// <summary>
        /// Usable means present, active, not hiding or closed, keyboard and mouse active and an
        /// EventSystem available; the Activate methods and TryNavigate rely on this, so
        /// EventSystem.current is non-null after it passes.
        /// </summary>
        private static bool IsScreenUsable(SubScreenInnUpgradeBhv screen)
        {
            return screen != null
                && screen.gameObject.activeInHierarchy
                && screen.ScreenState != UiScreenState.HIDING
                && screen.ScreenState != UiScreenState.CLOSED
                && Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.Inputs.InputSystemBhv>.HasInstance(false)
                && Assets.Code.Utils.SingletonMonoBehaviour<Assets.Code.Inputs.InputSystemBhv>.Instance.ActiveInputDevice ==
                    Assets.Code.Inputs.InputSystemBhv.InputDevice.Keyboard_Mouse
                && EventSystem.current != null;
        }

        /// <summary>
        /// Requires the OPENED state and the screen stack's topmost item to be this screen's
        /// object, so any screen stacked above the upgrade screen disables the shortcut.
        /// </summary>
        private static bool IsScreenOnTop()
        {
            if (!IsScreenUsable(activeScreen) || activeScreen.ScreenState != UiScreenState.OPENED
                || !Assets.Code.Utils.SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false))
                return false;

            ScreenStackBhv.ScreenOrderItem top = Assets.Code.Utils.SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostScreenInstance();
            return top != null && top.m_screenObj == activeScreen.gameObject;
        }

        /// <summary>
        /// True when the current selection is active, sits under this screen and has an
        /// InnUpgradeButtonBhv on itself or a parent.
        /// </summary>
        private static bool HasFocusedUpgrade(SubScreenInnUpgradeBhv screen)
        {
            GameObject selected = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;

            if (selected == null || !selected.activeInHierarchy || !selected.transform.IsChildOf(screen.transform))
                return false;

            return selected.GetComponentInParent<InnUpgradeButtonBhv>(true) != null;
        }

        private static bool IsSelectable(Selectable selectable)
        {
            return selectable != null
                && selectable.gameObject.activeInHierarchy
                && selectable.enabled
                && selectable.IsInteractable();
        }

        private static string DescribePath(Transform transform)
        {
            return global::AltarAccessibility.TransformPaths.GetPath(transform);
        }
    }
}
