/*
 * Connects the inn skill-upgrade screen to UpgradeScreenReader and InnUpgradeSkillNavigator. The
 * reader begins when opening finishes and ends before closing starts. Selecting a path refreshes
 * navigation, and the reader can take over the party browser's left and right handlers.
 */
using Assets.Code.Inputs;
using Assets.Code.UI;
using Assets.Code.UI.Inn;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Code.UI.Items;
using KingdomAccessibility;

namespace Dd2Accessibility.Patches
{
    internal static class InnSkillMasteryAccessibilityPatches
    {
        [HarmonyPatch(typeof(InnUpgradeSkillsBhv), "OnFinishedOpening")]
        internal static class InnUpgradeSkillsOnFinishedOpeningPatch
        {
            private static void Postfix(InnUpgradeSkillsBhv __instance)
            {
                UpgradeScreenReader.BeginScreen(__instance);
            }
        }

        [HarmonyPatch(typeof(InnUpgradeSkillsBhv), "OnScreenCloseStart")]
        internal static class InnUpgradeSkillsOnScreenCloseStartPatch
        {
            /// <summary>
            /// A Prefix, so the reader ends before OnScreenCloseStart runs its own code.
            /// </summary>
            private static void Prefix(InnUpgradeSkillsBhv __instance)
            {
                UpgradeScreenReader.EndScreen(__instance);
            }
        }

        [HarmonyPatch(typeof(InnUpgradeSkillsBhv), "SelectPath")]
        internal static class InnUpgradeSkillsSelectPathPatch
        {
            private static void Postfix(InnUpgradeSkillsBhv __instance)
            {
                InnUpgradeSkillNavigator.SetupNavigationIfOpen(__instance);
            }
        }

        [HarmonyPatch(typeof(PartyBrowserBhv), "HandleInputSelectLeftPressed")]
        internal static class InnSkillMasteryPartyBrowserSelectLeftPatch
        {
            /// <summary>
            /// Harmony skips the original method when a bool Prefix returns false. A true from
            /// AnnouncePartyBrowser therefore suppresses the game's left handler, while false lets
            /// it run as usual. The parameters action and values must keep the original names.
            /// </summary>
            private static bool Prefix(PartyBrowserBhv __instance, string action, InputActionDelegateValues values)
            {
                return !UpgradeScreenReader.AnnouncePartyBrowser(__instance, action, values);
            }
        }

        [HarmonyPatch(typeof(PartyBrowserBhv), "HandleInputSelectRightPressed")]
        internal static class InnSkillMasteryPartyBrowserSelectRightPatch
        {
            private static bool Prefix(PartyBrowserBhv __instance, string action, InputActionDelegateValues values)
            {
                return !UpgradeScreenReader.AnnouncePartyBrowser(__instance, action, values);
            }
        }
    }
}
