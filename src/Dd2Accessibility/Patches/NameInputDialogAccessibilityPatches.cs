/*
 * Forwards the name-input dialog's lifecycle to the name-input announcer. Init reports the opening
 * with its title, the open-completed hook reports a submission, edit-complete reports a change,
 * and close-completed reports the closing. Each postfix runs after the game's own method, so the
 * announcer sees the dialog's updated state.
 */
using Accessibility.ScreenNavigation;
using Assets.Code.UI.Widgets;
using HarmonyLib;

namespace Dd2Accessibility.Patches
{
    internal static class NameInputDialogAccessibilityPatches
    {
        [HarmonyPatch(typeof(NameInputDialogBhv), nameof(NameInputDialogBhv.Init))]
        internal static class NameInputDialogInitPatch
        {
            /// <summary>
            /// Harmony binds title to the Init parameter of the same name, so renaming that
            /// parameter here or in the game breaks the patch.
            /// </summary>
            private static void Postfix(NameInputDialogBhv __instance, string title)
            {
                NameInputAnnouncer.OnNameDialogOpened(__instance, title);
            }
        }

        [HarmonyPatch(typeof(NameInputDialogBhv), nameof(NameInputDialogBhv.OnScreenOpenCompleted))]
        internal static class NameInputDialogOnScreenOpenCompletedPatch
        {
            private static void Postfix(NameInputDialogBhv __instance)
            {
                NameInputAnnouncer.OnNameDialogSubmitted(__instance);
            }
        }

        [HarmonyPatch(typeof(NameInputDialogBhv), nameof(NameInputDialogBhv.OnEditNameComplete))]
        internal static class NameInputDialogOnEditNameCompletePatch
        {
            private static void Postfix(NameInputDialogBhv __instance)
            {
                NameInputAnnouncer.OnNameDialogChanged(__instance);
            }
        }

        [HarmonyPatch(typeof(NameInputDialogBhv), nameof(NameInputDialogBhv.OnScreenCloseCompleted))]
        internal static class NameInputDialogOnScreenCloseCompletedPatch
        {
            private static void Postfix(NameInputDialogBhv __instance)
            {
                NameInputAnnouncer.OnNameDialogClosed(__instance);
            }
        }
    }
}
