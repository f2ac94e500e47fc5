/*
 * Routes the inn upgrade sub-screen to InnUpgradeNavigation. The screen activates when opening
 * finishes and is released when closing starts, each category widget activates when it is enabled,
 * and each upgrade button activates when the input device changes.
 */
using Assets.Code.Game;
using Assets.Code.UI.Inn;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using HarmonyLib;
using UnityEngine.UI;
using KingdomAccessibility;

namespace Dd2Accessibility.Patches
{
    internal static class InnUpgradeAccessibilityPatches
    {
        [HarmonyPatch(typeof(SubScreenInnUpgradeBhv), "OnFinishedOpening")]
        internal static class InnUpgradeFinishedOpeningPatch
        {
            private static void Postfix(SubScreenInnUpgradeBhv __instance)
            {
                InnUpgradeNavigation.ActivateScreen(__instance);
            }
        }

        [HarmonyPatch(typeof(SubScreenInnUpgradeBhv), "OnScreenCloseStart")]
        internal static class InnUpgradeCloseStartPatch
        {
            /// <summary>
            /// A Postfix, so ReleaseScreen runs after the game's OnScreenCloseStart code.
            /// </summary>
            private static void Postfix(SubScreenInnUpgradeBhv __instance)
            {
                InnUpgradeNavigation.ReleaseScreen(__instance);
            }
        }

        [HarmonyPatch(typeof(InnUpgradeCategoryWidgetBhv), "OnEnable")]
        internal static class InnUpgradeCategoryEnabledPatch
        {
            /// <summary>
            /// OnEnable fires every time the widget is enabled, so a category can be activated more
            /// than once.
            /// </summary>
            private static void Postfix(InnUpgradeCategoryWidgetBhv __instance)
            {
                InnUpgradeNavigation.ActivateCategory(__instance);
            }
        }

        [HarmonyPatch(typeof(InnUpgradeButtonBhv), "OnInputDeviceChanged")]
        internal static class InnUpgradeButtonInputDeviceChangedPatch
        {
            private static void Postfix(InnUpgradeButtonBhv __instance)
            {
                InnUpgradeNavigation.ActivateButton(__instance);
            }
        }
    }
}
