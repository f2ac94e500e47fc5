/*
 * Returns speech for the reward item at or above the given object, but only when it sits inside a
 * kingdom popup or kingdom map event panel. Otherwise, and for a null object, it returns an empty
 * string.
 */
using Assets.Code.Kingdom.UI;
using Assets.Code.UI.Items;
using UnityEngine;

namespace KingdomAccessibility
{
	internal static class RewardItemSpeech
	{
		public static string GetRewardItemSpeech(GameObject target)
		{
			if (target == null)
			{
				return string.Empty;
			}

			// Searching parents with includeInactive true lets a child of the reward item, or the
			// item itself, resolve to it.
			var rewardItem = target.GetComponentInParent<UninteractableRewardItemBhv>(true);
			if (rewardItem == null)
			{
				return string.Empty;
			}

			var isKingdomReward = rewardItem.GetComponentInParent<ScreenKingdomPopup>(true) != null ||
				rewardItem.GetComponentInParent<ScreenKingdomMapEventPanel>(true) != null;
			if (!isKingdomReward)
			{
				return string.Empty;
			}

			return LootItemSpeech.DescribeItem(rewardItem.Item, true);
		}
	}
}
