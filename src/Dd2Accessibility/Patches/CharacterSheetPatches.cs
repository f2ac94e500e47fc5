/*
 * Drives speech and focus for the character sheet and its skill loadout widget by patching the
 * game's UI behaviours. Most patches forward the instance to CharacterSheetNarrator,
 * CharacterSheetFocus, CharacterSheetFocusPatch, LoadoutAnnouncer or LoadoutNavigator after the
 * game's method has run. Some announcements need a value from before the game acts, such as a
 * reroll count, a skill's usage or a loadout name. For these the prefix stores the value in
 * Harmony's __state and the postfix passes it on. Opening and closing use prefix and postfix pairs
 * so that one handler runs on each side of the game's own work.
 */
using AccessibilityAnnouncements;
using AltarAccessibility;
using Assets.Code.Inputs;
using Assets.Code.UI;
using Assets.Code.UI.Items;
using Assets.Code.UI.Widgets;
using HarmonyLib;

namespace Dd2Accessibility.Patches
{
    internal static class CharacterSheetPatches
    {
        [HarmonyPatch(typeof(CharacterSheetUiBhv), "OnScreenOpenStart")]
        internal static class CharacterSheetOnScreenOpenStartPatch
        {
            private static void Prefix(CharacterSheetUiBhv __instance)
            {
                // The opening is announced before the game's OnScreenOpenStart runs; the postfix
                // announces focus after it.
                CharacterSheetNarrator.AnnounceSheetOpened(__instance);
            }

            private static void Postfix(CharacterSheetUiBhv __instance)
            {
                CharacterSheetNarrator.AnnounceSheetFocused(__instance);
            }
        }

        [HarmonyPatch(typeof(CharacterSheetUiBhv), "OnScreenCloseStart")]
        internal static class CharacterSheetOnScreenCloseStartPatch
        {
            private static void Prefix(CharacterSheetUiBhv __instance)
            {
                // Focus is told of the close before the game starts closing; narrator state is
                // reset only afterwards, in the postfix.
                CharacterSheetFocus.OnSheetClosed(__instance);
            }

            private static void Postfix()
            {
                CharacterSheetNarrator.ResetSheet();
            }
        }

        /// <summary>
        /// Patches the ActorGuid property setter by its compiled name, so this runs after each
        /// assignment of the sheet's actor. Nothing here checks whether the value changed.
        /// </summary>
        [HarmonyPatch(typeof(CharacterSheetUiBhv), "set_ActorGuid")]
        internal static class CharacterSheetSetActorGuidPatch
        {
            private static void Postfix(CharacterSheetUiBhv __instance)
            {
                // The new selection is announced first, and the selection is restored afterwards.
                CharacterSheetNarrator.AnnounceSheetSelection(__instance);
                CharacterSheetFocusPatch.RestoreSelection(__instance);
            }
        }

        [HarmonyPatch(typeof(CharacterSheetUiBhv), "ToggleTooltipView")]
        internal static class CharacterSheetToggleTooltipViewPatch
        {
            private static void Postfix(CharacterSheetUiBhv __instance)
            {
                // The selected element is announced again after the game toggles the tooltip view.
                CharacterSheetNarrator.AnnounceSelectedSheetElement(__instance);
            }
        }

        [HarmonyPatch(typeof(CharacterSheetUiBhv), "HandleInputDeviceChanged")]
        internal static class CharacterSheetHandleInputDeviceChangedPatch
        {
            private static bool Prefix(CharacterSheetUiBhv __instance, Assets.Code.UI.Events.EventActiveInputDeviceChanged obj)
            {
                // When OnActiveInputDeviceChanged returns true, the game's handler is skipped. The
                // postfix below still runs in both cases, because Harmony runs postfixes even when
                // a prefix skips the original.
                return !CharacterSheetFocusPatch.OnActiveInputDeviceChanged(__instance, obj);
            }

            private static void Postfix(
                CharacterSheetUiBhv __instance,
                Assets.Code.UI.Events.EventActiveInputDeviceChanged obj)
            {
                CharacterSheetFocus.OnInputDeviceChanged(__instance, obj);
            }
        }

        [HarmonyPatch(typeof(CharacterSheetActorTitleUiBhv), "Populate")]
        internal static class CharacterSheetActorTitlePopulatePatch
        {
            private static void Postfix(CharacterSheetActorTitleUiBhv __instance)
            {
                CharacterSheetNarrator.AnnounceActorTitle(__instance);
            }
        }

        [HarmonyPatch(typeof(CharacterSheetTabBhv), "Select")]
        internal static class CharacterSheetTabSelectPatch
        {
            private static void Postfix(CharacterSheetTabBhv __instance)
            {
                CharacterSheetNarrator.AnnounceTab(__instance);
            }
        }

        [HarmonyPatch(typeof(CharacterSheetStatsUiBhv), "PopulateCombatSkills")]
        internal static class CharacterSheetStatsPopulateCombatSkillsPatch
        {
            private static void Postfix(CharacterSheetStatsUiBhv __instance)
            {
                CharacterSheetNarrator.AnnounceStatsPanel(__instance);
            }
        }

        [HarmonyPatch(typeof(CharacterSheetStatsUiBhv), "OnRerollQuirkButtonPressed")]
        internal static class CharacterSheetStatsOnRerollQuirkButtonPressedPatch
        {
            /// <summary>
            /// Harmony shares __state between the prefix and postfix of one call. The count is read
            /// before the game handles the reroll press. If it is 2 here, AnnounceQuirkRerolls
            /// receives 2, whatever the count is afterwards.
            /// </summary>
            private static void Prefix(ref int __state)
            {
                __state = CharacterSheetNarrator.GetQuirkRerollCount();
            }

            private static void Postfix(int __state)
            {
                CharacterSheetNarrator.AnnounceQuirkRerolls(__state);
            }
        }

        [HarmonyPatch(typeof(CharacterSheetSkillButtonBhv), "OnSelect")]
        internal static class CharacterSheetSkillOnSelectPatch
        {
            private static void Postfix(CharacterSheetSkillButtonBhv __instance, UnityEngine.EventSystems.BaseEventData eventData)
            {
                // This runs when the Unity event system selects the button; eventData is not used.
                CharacterSheetNarrator.AnnounceSkillButton(__instance);
            }
        }

        [HarmonyPatch(typeof(CharacterSheetSkillButtonBhv), "HandleInputMoreInfo")]
        internal static class CharacterSheetSkillHandleInputMoreInfoPatch
        {
            private static void Prefix(CharacterSheetSkillButtonBhv __instance, string actionName, InputActionDelegateValues values)
            {
                // The prefix logs the raw input before the game's more-info handler; the postfix
                // then handles the performed action after it.
                CharacterSheetNarrator.LogSkillInput(__instance, actionName, values);
            }

            private static void Postfix(CharacterSheetSkillButtonBhv __instance, InputActionDelegateValues values)
            {
                CharacterSheetNarrator.HandleSkillPerformed(__instance, values);
            }
        }

        [HarmonyPatch(typeof(CharacterSheetSkillButtonBhv), "OnClick")]
        internal static class CharacterSheetSkillOnClickPatch
        {
            private static void Prefix(CharacterSheetSkillButtonBhv __instance, ref SkillUsage __state)
            {
                // The skill's SkillUsage is captured before the game's OnClick runs.
                // AnnounceSkillEquipChange receives that earlier value along with the instance.
                __state = CharacterSheetNarrator.TrackSkillEquipState(__instance);
            }

            private static void Postfix(CharacterSheetSkillButtonBhv __instance, SkillUsage __state)
            {
                CharacterSheetNarrator.AnnounceSkillEquipChange(__instance, __state);
            }
        }

        [HarmonyPatch(typeof(CombatInventoryItemBhv), "OnSelect")]
        internal static class CharacterSheetCombatItemOnSelectPatch
        {
            private static void Postfix(CombatInventoryItemBhv __instance, UnityEngine.EventSystems.BaseEventData eventData)
            {
                // The combat item is announced when Unity selects it; the trinket, relationship
                // and cosmetic patches below follow the same pattern.
                CharacterSheetNarrator.AnnounceCombatItem(__instance);
            }
        }

        [HarmonyPatch(typeof(TrinketInventoryItemBhv), "OnSelect")]
        internal static class CharacterSheetTrinketOnSelectPatch
        {
            private static void Postfix(TrinketInventoryItemBhv __instance, UnityEngine.EventSystems.BaseEventData eventData)
            {
                CharacterSheetNarrator.AnnounceTrinketItem(__instance);
            }
        }

        [HarmonyPatch(typeof(CharacterSheetRelationshipActorUiBhv), "OnSelect")]
        internal static class CharacterSheetRelationshipOnSelectPatch
        {
            private static void Postfix(CharacterSheetRelationshipActorUiBhv __instance, UnityEngine.EventSystems.BaseEventData eventData)
            {
                CharacterSheetNarrator.AnnounceRelationshipActor(__instance);
            }
        }

        [HarmonyPatch(typeof(CharacterSheetCosmeticButtonBhv), "OnSelect")]
        internal static class CharacterSheetCosmeticOnSelectPatch
        {
            private static void Postfix(CharacterSheetCosmeticButtonBhv __instance, UnityEngine.EventSystems.BaseEventData eventData)
            {
                CharacterSheetNarrator.AnnounceCosmeticButton(__instance);
            }
        }


        [HarmonyPatch(typeof(Assets.Code.UI.Widgets.SkillLoadoutWidgetBhv), "OnScreenOpenStart")]
        internal static class SkillLoadoutOnScreenOpenStartPatch
        {
            private static void Postfix(Assets.Code.UI.Widgets.SkillLoadoutWidgetBhv __instance)
            {
                // The announcer is activated before the first loadout control receives focus.
                LoadoutAnnouncer.ActivateSkillWidget(__instance);
                LoadoutNavigator.FocusFirstLoadoutControl(__instance);
            }
        }

        [HarmonyPatch(typeof(Assets.Code.UI.Widgets.SkillLoadoutWidgetBhv), "RepopulateLoadouts")]
        internal static class SkillLoadoutRepopulateLoadoutsPatch
        {
            private static void Postfix(Assets.Code.UI.Widgets.SkillLoadoutWidgetBhv __instance)
            {
                // Runs after each RepopulateLoadouts, passing false as the second argument.
                LoadoutNavigator.ReportLoadoutSkillCount(__instance, false);
            }
        }

        [HarmonyPatch(typeof(Assets.Code.UI.Widgets.SkillLoadoutWidgetBhv), "OnScreenCloseStart")]
        internal static class SkillLoadoutOnScreenCloseStartPatch
        {
            private static void Postfix()
            {
                // Pairs with the ActivateSkillWidget call in the open-start patch.
                LoadoutAnnouncer.DeactivateSkillWidget();
            }
        }

        [HarmonyPatch(typeof(Assets.Code.UI.Widgets.SkillLoadoutWidgetBhv), "OnSaveLoadout")]
        internal static class SkillLoadoutOnSaveLoadoutPatch
        {
            private static void Postfix()
            {
                // Saving a loadout and adding one both end in the same AnnounceNoLoadout call.
                LoadoutAnnouncer.AnnounceNoLoadout();
            }
        }

        [HarmonyPatch(typeof(Assets.Code.UI.Widgets.SkillLoadoutWidgetBhv), "OnAddLoadoutButton")]
        internal static class SkillLoadoutOnAddLoadoutButtonPatch
        {
            private static void Postfix()
            {
                LoadoutAnnouncer.AnnounceNoLoadout();
            }
        }

        [HarmonyPatch(typeof(Assets.Code.UI.Widgets.SkillLoadoutWidgetBhv), "OnDeleteLoadoutButton")]
        internal static class SkillLoadoutOnDeleteLoadoutButtonPatch
        {
            private static void Prefix(LoadoutSelectBhv loadoutSelect, ref string __state)
            {
                // The name comes from the loadoutSelect argument, not from __instance, and is read
                // before the game's delete handler runs. It reaches the postfix through __state.
                __state = LoadoutAnnouncer.GetLoadoutName(loadoutSelect);
            }

            private static void Postfix(string __state)
            {
                LoadoutAnnouncer.AnnounceLoadoutName(__state);
            }
        }

        [HarmonyPatch(typeof(LoadoutSelectBhv), "OnSelect")]
        internal static class SkillLoadoutSelectOnSelectPatch
        {
            private static void Postfix(LoadoutSelectBhv __instance, UnityEngine.EventSystems.BaseEventData eventData)
            {
                LoadoutAnnouncer.AnnounceLoadoutSelectElement(__instance);
            }
        }

        [HarmonyPatch(typeof(LoadoutSelectBhv), "OnClickSubmit")]
        internal static class SkillLoadoutSelectOnClickSubmitPatch
        {
            private static void Prefix(LoadoutSelectBhv __instance, ref string __state)
            {
                // Same capture as for deletion, but taken from the LoadoutSelectBhv itself; the
                // name is announced after the game's submit.
                __state = LoadoutAnnouncer.GetLoadoutName(__instance);
            }

            private static void Postfix(string __state)
            {
                LoadoutAnnouncer.AnnounceNamedEntry(__state);
            }
        }

        [HarmonyPatch(typeof(LoadoutSelectBhv), "OnEditNameComplete")]
        internal static class SkillLoadoutSelectOnEditNameCompletePatch
        {
            private static void Postfix(LoadoutSelectBhv __instance)
            {
                // The selected loadout is read from the instance after the game's
                // OnEditNameComplete has run.
                LoadoutAnnouncer.AnnounceSelectedLoadout(__instance);
            }
        }
    }
}
