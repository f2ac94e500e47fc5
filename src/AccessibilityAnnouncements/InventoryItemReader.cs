/*
 * Builds the spoken description of an inventory slot: item name, quantity and description,
 * followed, for sellable items, by either a sell-price hint or a discard hint. ReadInventoryItem
 * collects the name and two flags from SellingHelper, and BuildDescription uses those flags to
 * choose the hint. The text is then decorated by InnStorageNavigator and passed to SellingHelper
 * to add the sell price. Hints are filled into localized templates through their {0} placeholder.
 * A failure while building a hint drops only the hint, and ReportMissingInfo reports it once per
 * subject and reason through the shared ReportedIssues set.
 */
namespace AccessibilityAnnouncements
{
    internal static class InventoryItemReader
    {
        private const string SellValueKey = "gamepad_item_sell_value";
        private const string DiscardKey = "gamepad_item_discard";
        private const string CantDiscardKey = "item_cant_discard";
        private const string DiscardPromptToken = "@{Discard}";
        /// <summary>
        /// Holds "subject|reason" keys that have already been reported. It only grows for the life
        /// of the process, so each distinct problem is logged and announced once.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<string> ReportedIssues = new System.Collections.Generic.HashSet<string>();

        public static string ReadInventoryItem(UnityEngine.GameObject target)
        {
            if (target == null)
            {
                return string.Empty;
            }

            var inventoryItem = target.GetComponentInParent<Assets.Code.UI.Items.PlayerInventoryItemBhv>(true);
            // A missing container or a negative ItemIndex marks a slot that is not bound to an
            // item, so it is not read.
            if (inventoryItem == null || inventoryItem.ItemContainer == null || inventoryItem.ItemIndex < 0)
            {
                return string.Empty;
            }

            var item = inventoryItem.Item;
            if (!Assets.Code.Utils.ItemUtils.IsValid(item))
            {
                return string.Empty;
            }

            var name = GetItemName(item);
            if (string.IsNullOrWhiteSpace(name))
            {
                return string.Empty;
            }

            // showActionHint decides whether any sell or discard hint is added, and canSell
            // decides which of the two.
            var showActionHint = global::Accessibility.SellingHelper.IsSellableItem(inventoryItem);
            var canSell = global::Accessibility.SellingHelper.CanSellItem(inventoryItem);
            var description = BuildDescription(item, showActionHint, canSell);
            // With no description, the shorter template is used, which takes only the name and the
            // quantity.
            if (string.IsNullOrWhiteSpace(description))
            {
                var shortInfo = Dd2Accessibility.Localization.Loc.Get(
                    "gamepad_item_info_no_description",
                    name,
                    item.GetQty());
                // Decoration runs before AppendSellPrice, so any price text is added after the
                // storage decoration.
                shortInfo = global::KingdomAccessibility.InnStorageNavigator.DecorateItemLabel(inventoryItem, shortInfo);
                return global::Accessibility.SellingHelper.AppendSellPrice(inventoryItem, shortInfo);
            }

            var info = Dd2Accessibility.Localization.Loc.Get(
                "gamepad_item_info",
                name,
                item.GetQty(),
                description);
            info = global::KingdomAccessibility.InnStorageNavigator.DecorateItemLabel(inventoryItem, info);
            return global::Accessibility.SellingHelper.AppendSellPrice(inventoryItem, info);
        }

        private static string GetItemName(Assets.Code.Item.IReadOnlyItemInstance item)
        {
            // Falls back to the definition's title at index 0 when the instance has no name of its
            // own.
            var name = item.GetName();
            if (string.IsNullOrWhiteSpace(name))
            {
                name = Assets.Code.Item.ItemDescription.GetTitle(item.GetItemDefinition(), 0);
            }

            return Dd2Accessibility.Text.TextSanitizer.ForLog(name);
        }

        private static string BuildDescription(
            Assets.Code.Item.IReadOnlyItemInstance item,
            bool showActionHint,
            bool canSell)
        {
            var rawDescription = Assets.Code.Item.ItemDescription.GetDescription(item, true, false, false, true);
            // The raw description goes to ItemSkillSpeech together with the item definition, and
            // its result is the text used from here on.
            var description = global::KingdomAccessibility.ItemSkillSpeech.GetItemSpeech(item.GetItemDefinition(), rawDescription);
            if (!showActionHint)
            {
                return description;
            }

            // Example: a sellable item that can be sold gets the sell text, while a sellable item
            // that cannot be sold gets the discard prompt or the cannot-discard message.
            var actionHint = canSell ? GetSellText(item) : GetDiscardText(item);
            if (string.IsNullOrWhiteSpace(actionHint))
            {
                return description;
            }

            // The hint goes on its own line after the description, or stands alone when the
            // description is blank.
            return string.IsNullOrWhiteSpace(description)
                ? actionHint
                : description + System.Environment.NewLine + actionHint;
        }

        private static string GetSellText(Assets.Code.Item.IReadOnlyItemInstance item)
        {
            var definition = item?.GetItemDefinition();
            if (definition?.SellCostDefinition == null)
            {
                ReportMissingInfo("@{Sell}", "missing SellCostDefinition");
                return string.Empty;
            }

            // Before any template is formatted, the cost text must be non-blank and a Localization
            // instance must exist.
            var costText = Dd2Accessibility.Text.TextSanitizer.ForLog(
                Assets.Code.Cost.CostDescription.GetStoreBuyDescription(definition.SellCostDefinition, 1f, false));
            if (string.IsNullOrWhiteSpace(costText) || !Assets.Code.Utils.Singleton<Assets.Code.Locale.Localization>.HasInstance())
            {
                ReportMissingInfo("@{Sell}", "empty sell cost description");
                return string.Empty;
            }

            var text = FormatButtonPrompt("gamepad_item_sell_value", "@{Sell}");
            if (string.IsNullOrWhiteSpace(text))
            {
                return string.Empty;
            }

            text = text.Replace("{0}", costText);
            if (text.IndexOf("{0}", System.StringComparison.Ordinal) >= 0)
            {
                ReportMissingInfo("@{Sell}", "unresolved sell placeholder");
                return string.Empty;
            }

            return Dd2Accessibility.Text.TextSanitizer.ForLog(text);
        }

        private static string GetDiscardText(Assets.Code.Item.IReadOnlyItemInstance item)
        {
            var definition = item?.GetItemDefinition();
            if (definition == null)
            {
                ReportMissingInfo("@{Discard}", "missing inventory item definition");
                return string.Empty;
            }

            // When the definition forbids discarding, the localized cannot-discard message
            // replaces the button prompt. If that message is empty it is reported but still
            // returned, and BuildDescription then leaves the hint out.
            if (!definition.m_canDiscard)
            {
                if (!Assets.Code.Utils.Singleton<Assets.Code.Locale.Localization>.HasInstance())
                {
                    ReportMissingInfo("item_cant_discard", "localization not loaded");
                    return string.Empty;
                }

                var text = Dd2Accessibility.Text.TextSanitizer.ForLog(
                    Assets.Code.Utils.Singleton<Assets.Code.Locale.Localization>.Instance.TryGetString(CantDiscardKey, false));
                if (string.IsNullOrWhiteSpace(text))
                {
                    ReportMissingInfo("item_cant_discard", "empty localized text");
                }

                return text;
            }

            return FormatButtonPrompt("gamepad_item_discard", "@{Discard}");
        }

        /// <summary>
        /// Fills the first localized variant of the key with the binding label of the subject's
        /// button token, @{Sell} or @{Discard}. An empty result means the prompt could not be
        /// built, and the reason has already been reported.
        /// </summary>
        private static string FormatButtonPrompt(string key, string subject)
        {
            if (!Assets.Code.Utils.Singleton<Assets.Code.Locale.Localization>.HasInstance())
            {
                ReportMissingInfo(subject, "localization not loaded");
                return string.Empty;
            }

            var localizedStrings = Assets.Code.Utils.Singleton<Assets.Code.Locale.Localization>.Instance.GetLocalizedStrings(key);
            if (localizedStrings == null || localizedStrings.Count == 0 || string.IsNullOrWhiteSpace(localizedStrings[0]))
            {
                ReportMissingInfo(subject, "missing localized text %" + key);
                return string.Empty;
            }

            // The subject token itself is passed as the binding name whose label fills the
            // template.
            var buttonLabel = global::Accessibility.ContextAnnouncer.GetBindingLabel(subject);
            if (string.IsNullOrWhiteSpace(buttonLabel))
            {
                ReportMissingInfo(subject, "missing discard button prompt");
                return string.Empty;
            }

            var text = localizedStrings[0].Replace("{0}", buttonLabel);
            // String.Replace replaces every occurrence, so a {0} left here can only have come from
            // the label text. The prompt is then rejected rather than spoken with a raw
            // placeholder.
            if (text.IndexOf("{0}", System.StringComparison.Ordinal) >= 0)
            {
                ReportMissingInfo(subject, "unresolved button placeholder");
                return string.Empty;
            }

            return text;
        }

        private static void ReportMissingInfo(string subject, string reason)
        {
            // Example: subject "@{Sell}" with reason "missing SellCostDefinition" gives the key
            // "@{Sell}|missing SellCostDefinition". A second identical report returns here without
            // logging or speaking.
            var issueKey = subject + "|" + reason;
            if (!ReportedIssues.Add(issueKey))
            {
                return;
            }

            global::Diagnostics.ModLog.LogWarning2("Ignored discard info for " + subject + ": " + reason);
            // Besides the log entry, the screen reader speaks the generic error text once for each
            // new issue.
            Dd2Accessibility.Services.ScreenReaderService.Say(Dd2Accessibility.Localization.Loc.Get("err"));
        }
    }
}
