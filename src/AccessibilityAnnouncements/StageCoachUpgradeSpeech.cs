/*
 * Builds speech for a stage coach upgrade item. IsStageCoachUpgradeItem tells whether a selected
 * object sits under an upgrade item while the stage coach sheet is active.
 * DescribeStageCoachUpgrade turns that item's name and description into one spoken string through
 * CharacterSheetTargetSpeech.Build.
 */
using Assets.Code.Item;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using UnityEngine;
using AltarAccessibility;
using KingdomAccessibility;
using Dd2Accessibility.UI;

namespace AccessibilityAnnouncements
{
    internal static class StageCoachUpgradeSpeech
    {
        /// <summary>
        /// The parent search includes inactive objects, so the selected object may be any child of
        /// the upgrade item.
        /// </summary>
        public static bool IsStageCoachUpgradeItem(GameObject gameObject)
        {
            return gameObject != null &&
                   gameObject.GetComponentInParent<InventoryItemStageCoachUpgradeBhv>(true) != null &&
                   SingletonMonoBehaviour<CommonUiBhv>.HasInstance() &&
                   SingletonMonoBehaviour<CommonUiBhv>.Instance.IsStageCoachSheetActive;
        }

        public static string DescribeStageCoachUpgrade(GameObject gameObject)
        {
            if (gameObject == null)
            {
                return string.Empty;
            }

            InventoryItemStageCoachUpgradeBhv upgradeItem = gameObject.GetComponentInParent<InventoryItemStageCoachUpgradeBhv>(true);
            if (upgradeItem == null)
            {
                return string.Empty;
            }

            IReadOnlyItemInstance item = upgradeItem.Item;
            if (!ItemUtils.IsValid(item))
            {
                // For an invalid item, the full transform path is returned instead of empty text,
                // so something is still spoken.
                return TransformPaths.GetPath(upgradeItem.gameObject, PathDepth.Full);
            }

            string itemName = item.GetName();
            if (string.IsNullOrWhiteSpace(itemName))
            {
                // When the instance has no name, the title of its definition is used.
                itemName = ItemDescription.GetTitle(item.GetItemDefinition());
            }

            string description = ItemDescription.GetDescription(item, true, false, false);
            // The plain description is passed through ItemSkillSpeech, which returns the text
            // actually spoken for the item.
            description = ItemSkillSpeech.GetItemSpeech(item.GetItemDefinition(), description);

            return CharacterSheetTargetSpeech.Build(new[] { itemName, description });
        }
    }
}
