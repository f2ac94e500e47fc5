/*
 * Rewrites how the profile code builds the Kingdom run-save destination when a profile is copied
 * to a mod, and passes mod-screen events to the announcers. The transpiler looks for exactly one
 * IL sequence that computes a Kingdom run-saves directory from local 0 and a false flag and joins
 * it with string.Concat. It then makes that call read the GUID from m_NextProfileGuid and pass
 * true; if any member or the pattern does not match exactly, patching throws. The other patches
 * send mod toggles, reorder steps and import-profile actions to ModScreenAccessibility or
 * MainMenuAnnouncer, some setting focus in a prefix before the postfix announces.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using Accessibility.ScreenNavigation;
using Assets.Code.Game;
using Assets.Code.Profile;
using Assets.Code.UI;
using Assets.Code.UI.Mods;
using Assets.Code.UI.Widgets;
using Diagnostics;
using HarmonyLib;

namespace Dd2Accessibility.Patches
{
    internal static class NativeModAccessibilityPatches
    {
        [HarmonyPatch(typeof(ProfileBhv), nameof(ProfileBhv.CopyProfileToMod))]
        internal static class ModProfileKingdomCopyPathPatch
        {
            /// <summary>
            /// Source of the replacement GUID, read off argument 0 instead of local 0.
            /// </summary>
            private static readonly FieldInfo _nextProfileGuidField =
                AccessTools.Field(typeof(ProfileBhv), "m_NextProfileGuid");

            /// <summary>
            /// Static field matched against the ldsfld in the pattern, so only calls that pass the
            /// Kingdom game type are rewritten.
            /// </summary>
            private static readonly FieldInfo _kingdomGameTypeField =
                AccessTools.Field(typeof(GameType), "KINGDOM");

            /// <summary>
            /// Resolved by its exact (uint, GameType, bool) signature so that no other overload can
            /// match.
            /// </summary>
            private static readonly MethodInfo _runDirectoryMethod =
                AccessTools.Method(
                    typeof(ProfileBhv),
                    nameof(ProfileBhv.GetProfileRunSavesDirectoryNameByModClassification),
                    new[] { typeof(uint), typeof(GameType), typeof(bool) });

            /// <summary>
            /// The two-string Concat overload; if the IL uses a different overload, the pattern
            /// fails and the patch throws.
            /// </summary>
            private static readonly MethodInfo _stringConcatMethod =
                AccessTools.Method(
                    typeof(string),
                    nameof(string.Concat),
                    new[] { typeof(string), typeof(string) });

            private static IEnumerable<CodeInstruction> Transpiler(
                IEnumerable<CodeInstruction> instructions)
            {
                // AccessTools returns null for a missing member, and throwing here fails this
                // patch rather than emitting IL with a null operand.
                if (_nextProfileGuidField == null ||
                    _kingdomGameTypeField == null ||
                    _runDirectoryMethod == null ||
                    _stringConcatMethod == null)
                {
                    throw new InvalidOperationException(
                        "Native mod Kingdom copy patch could not resolve the exact installed game members.");
                }

                List<CodeInstruction> result = new List<CodeInstruction>(instructions);
                List<int> destinationStores = new List<int>();
                // The window spans index-1 to index+6, so index starts at 1; a list needs at least
                // eight instructions to match at all.
                for (int index = 1; index + 6 < result.Count; index++)
                {
                    // Expected shape: a store ending the previous statement, ldarg.0, ldloc.0,
                    // ldsfld KINGDOM, a zero constant, the directory call, string.Concat, then a
                    // store of the joined path.
                    if (!IsStoreLocal(result[index - 1]) ||
                        !result[index].IsLdarg(0) ||
                        result[index + 1].opcode != OpCodes.Ldloc_0 ||
                        !result[index + 2].LoadsField(_kingdomGameTypeField) ||
                        !result[index + 3].LoadsConstant(0L) ||
                        !result[index + 4].Calls(_runDirectoryMethod) ||
                        !result[index + 5].Calls(_stringConcatMethod) ||
                        !IsStoreLocal(result[index + 6]))
                    {
                        continue;
                    }

                    // Holds the index of the ldarg.0; every offset below counts from it.
                    destinationStores.Add(index);
                }

                // Zero matches means the IL differs from the expected shape, and two or more leave
                // the target ambiguous, so either case aborts the patch.
                if (destinationStores.Count != 1)
                {
                    throw new InvalidOperationException(
                        "Native mod Kingdom copy patch expected one exact destination path, found " + destinationStores.Count + ".");
                }

                int destinationStore = destinationStores[0];
                // Editing the existing instruction instead of replacing it keeps any labels and
                // blocks attached to it, so jumps to this spot still land here.
                result[destinationStore + 1].opcode = OpCodes.Ldarg_0;
                result[destinationStore + 1].operand = null;
                // The inserted ldfld turns ldarg.0 into argument 0's m_NextProfileGuid, which
                // fills the uint slot that local 0 used to fill.
                result.Insert(
                    destinationStore + 2,
                    new CodeInstruction(OpCodes.Ldfld, _nextProfileGuidField));
                // The insert shifts later instructions by one. With ldarg.0 at 40, the old ldloc.0
                // at 41 becomes ldarg.0 and ldfld lands at 42. KINGDOM moves to 43, and the zero
                // constant at 44 becomes ldc.i4.1, passing true.
                result[destinationStore + 4].opcode = OpCodes.Ldc_I4_1;
                result[destinationStore + 4].operand = null;
                ModLog.LogNotice("Native mod Kingdom copy destination patch applied.");
                return result;
            }

            /// <summary>
            /// Accepts the indexed and the four fixed-slot stloc opcodes, so the match holds
            /// whichever local is stored to.
            /// </summary>
            private static bool IsStoreLocal(CodeInstruction instruction)
            {
                OpCode opcode = instruction.opcode;
                return opcode == OpCodes.Stloc ||
                    opcode == OpCodes.Stloc_S ||
                    opcode == OpCodes.Stloc_0 ||
                    opcode == OpCodes.Stloc_1 ||
                    opcode == OpCodes.Stloc_2 ||
                    opcode == OpCodes.Stloc_3;
            }
        }

        [HarmonyPatch(typeof(ModScreenWidgetBhv), nameof(ModScreenWidgetBhv.OnScreenOpenStart))]
        internal static class ModScreenFocusContainmentOpenPatch
        {
            private static void Postfix(ModScreenWidgetBhv __instance)
            {
                MainMenuAnnouncer.OnMainMenuWidgetShown(__instance);
            }
        }

        [HarmonyPatch(typeof(ModItemBhv), nameof(ModItemBhv.OnToggle))]
        internal static class ModItemTogglePatch
        {
            private static void Postfix(ModItemBhv __instance)
            {
                ModScreenAccessibility.AnnounceModToggle(__instance);
            }
        }

        [HarmonyPatch(typeof(ModItemBhv), "OnExpandButtonPressed")]
        internal static class ModItemExpandPatch
        {
            private static void Postfix(ModItemBhv __instance)
            {
                ModScreenAccessibility.AnnounceModItemStatus(__instance);
            }
        }

        [HarmonyPatch(typeof(ModScreenWidgetBhv), nameof(ModScreenWidgetBhv.OnEnableAllToggle))]
        internal static class ModEnableAllPatch
        {
            private static void Postfix(bool isOn)
            {
                ModScreenAccessibility.AnnounceAllToggle(true, isOn);
            }
        }

        [HarmonyPatch(typeof(ModScreenWidgetBhv), nameof(ModScreenWidgetBhv.OnDisableAllToggle))]
        internal static class ModDisableAllPatch
        {
            private static void Postfix(bool isOn)
            {
                ModScreenAccessibility.AnnounceAllToggle(false, isOn);
            }
        }

        [HarmonyPatch(typeof(ModScreenWidgetBhv), nameof(ModScreenWidgetBhv.SetIsReordering))]
        internal static class ModReorderStartPatch
        {
            private static void Postfix(ModItemBhv reorderingItem)
            {
                ModScreenAccessibility.AnnounceItemEntered(reorderingItem);
            }
        }

        [HarmonyPatch(typeof(ModScreenWidgetBhv), nameof(ModScreenWidgetBhv.OnModItemDrop))]
        internal static class ModReorderDropPatch
        {
            private static void Postfix(ModItemBhv droppedElement)
            {
                ModScreenAccessibility.AnnounceItemExited(droppedElement);
            }
        }

        [HarmonyPatch(typeof(ModScreenWidgetBhv), nameof(ModScreenWidgetBhv.CancelReordering))]
        internal static class ModReorderCancelPatch
        {
            /// <summary>
            /// Clears the hovered mod item before the game cancels reordering; the postfix then
            /// re-announces the widget.
            /// </summary>
            private static void Prefix()
            {
                ModScreenAccessibility.ClearHoveredModItem();
            }

            private static void Postfix(ModScreenWidgetBhv __instance)
            {
                MainMenuAnnouncer.OnModWidgetActivated(__instance);
            }
        }

        [HarmonyPatch(typeof(ModImportSaveWidgetBhv), "OnCopyButtonPressed")]
        internal static class ModProfileCopyPatch
        {
            private static void Prefix(ModImportSaveWidgetBhv __instance)
            {
                ModScreenAccessibility.RefreshImportSaveSelection(__instance);
            }

            private static void Postfix(ModImportSaveWidgetBhv __instance)
            {
                ModScreenAccessibility.AnnounceImportSaveSelection(__instance);
            }
        }

        [HarmonyPatch(typeof(ModImportSaveWidgetBhv), "OnDeleteProfilePressed")]
        internal static class ModProfileDeletePatch
        {
            /// <summary>
            /// modProfile binds by name to the original's parameter and is stored as focused before
            /// the deletion runs.
            /// </summary>
            private static void Prefix(
                ModImportSaveWidgetBhv __instance,
                ImportModProfileBhv modProfile)
            {
                ModScreenAccessibility.SetFocusedImportMod(__instance, modProfile);
            }

            private static void Postfix(ModImportSaveWidgetBhv __instance)
            {
                ModScreenAccessibility.AnnounceFocusedImportMod(__instance);
            }
        }

        [HarmonyPatch(typeof(ImportModProfileBhv), nameof(ImportModProfileBhv.OnEditNameButtonPressed))]
        internal static class ModProfileRenameStartPatch
        {
            private static void Prefix(ImportModProfileBhv __instance)
            {
                ModScreenAccessibility.SetFocusedProfile(__instance);
            }

            private static void Postfix(ImportModProfileBhv __instance)
            {
                ModScreenAccessibility.AnnounceProfileSelected(__instance);
            }
        }

        [HarmonyPatch(typeof(ImportModProfileBhv), "OnEditNameComplete")]
        internal static class ModProfileRenameCompletePatch
        {
            private static void Postfix(ImportModProfileBhv __instance)
            {
                ModScreenAccessibility.AnnounceProfileDeselected(__instance);
            }
        }
    }
}
