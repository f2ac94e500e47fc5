/*
 * Finds the upgrade definition on the nearest InnUpgradeButtonBhv above the target and returns
 * empty when there is none. Name and description come from the game localization keyed by the
 * definition id and that id plus a suffix, each sanitized. The three parts go to
 * CharacterSheetTargetSpeech.Build, with cost left empty once the upgrade is owned.
 */
using System.Reflection.Emit;
using App.Text;
using Assets.Code.Game;
using Assets.Code.Inn;
using Assets.Code.UI.Inn;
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
    /// Composes the text announced for an Inn upgrade button: the upgrade name, its effect description,
    /// and, while the upgrade is not yet owned, its cost.
    /// </summary>
    internal static class InnUpgradeSpeech
    {
        public static string GetUpgradeSpeech(GameObject target)
        {
            InnUpgradeButtonBhv button = target == null ? null : target.GetComponentInParent<InnUpgradeButtonBhv>(true);
            InnUpgradeDefinition definition = button == null ? null : button.InnUpgradeDefinition;

            if (definition == null)
                return string.Empty;

            string name = Dd2Accessibility.Text.TextSanitizer.ForLog(Assets.Code.Utils.Singleton<Assets.Code.Locale.Localization>.Instance.GetString(definition.m_Id, true));
            string description = Dd2Accessibility.Text.TextSanitizer.ForLog(Assets.Code.Utils.Singleton<Assets.Code.Locale.Localization>.Instance.GetString(definition.m_Id + StringTable.Xq(), true));
            string cost = string.Empty;

            Assets.Code.Inn.InnInstance inn = Assets.Code.Utils.Singleton<Assets.Code.Inn.InnBhv>.Instance.GetInnInstance();

            // Cost is included only when an inn instance exists and does not own the upgrade; with
            // no inn it is left empty as well.
            if (inn != null && !inn.GetHasInnUpgrade(definition))
            {
                cost = Dd2Accessibility.Text.TextSanitizer.ForLog(Assets.Code.Cost.CostDescription.GetStoreBuyDescription(definition.CostDefinition, 1f, true));
            }

            return Dd2Accessibility.UI.CharacterSheetTargetSpeech.Build(new[] { name, description, cost });
        }
    }
}
