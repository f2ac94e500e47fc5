/*
 * Turns an inn route card into spoken text. BiomeChoiceSpeech climbs from the selected object to
 * its BiomeChoiceBhv card and reads labels by GameObject name: route name, mutator, goal and
 * reward. InnRouteChoiceSpeech passes each value through TextSanitizer.ForLog, wraps the non-blank
 * ones in localized line templates and concatenates them in a fixed order. DescribeBiome returns
 * only the route name, which BuildSelectedRouteSpeech wraps in its own template.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Inn.Presentation;
using Assets.Code.UI.Items;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Text;
using TMPro;
using UnityEngine;

namespace KingdomAccessibility
{
    internal static class BiomeChoiceSpeech
    {
        /// <summary>
        /// Works from the card itself or any object inside it, because GetComponentInParent
        /// searches upward and includes inactive objects. Returns empty for a null target or one
        /// outside any card. Missing labels come back as empty strings, and BuildCardSpeech then
        /// drops their lines.
        /// </summary>
        public static string BuildBiomeSpeech(GameObject target)
        {
            if (target == null)
            {
                return string.Empty;
            }

            BiomeChoiceBhv choice = target.GetComponentInParent<BiomeChoiceBhv>(true);
            if (choice == null)
            {
                return string.Empty;
            }

            string route = FindChildText(choice.gameObject, "biome_name");
            string mutator = FindChildText(choice.gameObject, "biome_buff");
            string goal = FindChildText(choice.gameObject, "biome_purpose");
            string reward = FindRewardText(choice.gameObject);
            return Dd2Accessibility.UI.InnRouteChoiceSpeech.BuildCardSpeech(route, mutator, goal, reward);
        }

        public static string DescribeBiome(GameObject target)
        {
            if (target == null)
            {
                return string.Empty;
            }

            BiomeChoiceBhv choice = target.GetComponentInParent<BiomeChoiceBhv>(true);
            return choice == null ? string.Empty : FindChildText(choice.gameObject, "biome_name");
        }

        /// <summary>
        /// Tries the reward sources in order: the "rewardText" label, then the first active, valid
        /// reward item that LootItemSpeech describes as non-blank, then the "bottomText" label. For
        /// example, a card with a blank rewardText and one valid item speaks the item description;
        /// with no item, it speaks the bottom text.
        /// </summary>
        private static string FindRewardText(GameObject card)
        {
            string rewardText = FindChildText(card, "rewardText");
            if (!string.IsNullOrWhiteSpace(rewardText))
            {
                return rewardText;
            }

            foreach (UninteractableRewardItemBhv rewardItem in card.GetComponentsInChildren<UninteractableRewardItemBhv>(true))
            {
                if (rewardItem == null || !rewardItem.gameObject.activeInHierarchy || !ItemUtils.IsValid(rewardItem.Item))
                {
                    continue;
                }

                string itemText = LootItemSpeech.DescribeItem(rewardItem.Item, false);
                if (!string.IsNullOrWhiteSpace(itemText))
                {
                    return itemText;
                }
            }

            return FindChildText(card, "bottomText");
        }

        /// <summary>
        /// Returns the raw text of the first match in hierarchy order, so when two labels share a
        /// name only the earlier one is read. Inactive, disabled or whitespace-only labels are
        /// skipped, and no match gives an empty string. Sanitizing happens later, in AddLine.
        /// </summary>
        private static string FindChildText(GameObject root, string childName)
        {
            foreach (TextMeshProUGUI label in root.GetComponentsInChildren<TextMeshProUGUI>(true))
            {
                if (label != null && label.gameObject.activeInHierarchy && label.enabled
                    && label.gameObject.name == childName
                    && !string.IsNullOrWhiteSpace(label.text))
                {
                    return label.text;
                }
            }

            return string.Empty;
        }
    }
}

namespace Dd2Accessibility.UI
{
    public static class InnRouteChoiceSpeech
    {
        /// <summary>
        /// Lines keep the order name, mutator, goal, reward and are joined with no separator, so
        /// any spacing has to come from the localized templates. For example, if only route and
        /// reward are non-blank, the result is two lines.
        /// </summary>
        public static string BuildCardSpeech(string route, string mutator, string goal, string reward)
        {
            List<string> lines = new List<string>();
            AddLine(lines, "inn.route.nameLine", route);
            AddLine(lines, "inn.route.mutatorLine", mutator);
            AddLine(lines, "inn.route.goalLine", goal);
            AddLine(lines, "inn.route.rewardLine", reward);
            return string.Join(string.Empty, lines.ToArray());
        }

        /// <summary>
        /// A route that sanitizes to blank yields an empty string, which SelectedRouteAnnouncer
        /// treats as nothing to say.
        /// </summary>
        public static string BuildSelectedRouteSpeech(string route)
        {
            string sanitized = TextSanitizer.ForLog(route);
            return string.IsNullOrWhiteSpace(sanitized) ? string.Empty : Loc.Get("inn.route.selectedRoute", sanitized);
        }

        /// <summary>
        /// The blank test runs on the sanitized value, so input that sanitizes to whitespace adds
        /// no line.
        /// </summary>
        private static void AddLine(List<string> lines, string key, string value)
        {
            string sanitized = TextSanitizer.ForLog(value);
            if (!string.IsNullOrWhiteSpace(sanitized))
            {
                lines.Add(Loc.Get(key, sanitized));
            }
        }
    }
}
