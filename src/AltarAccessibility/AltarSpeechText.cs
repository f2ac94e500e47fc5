/*
 * Builds the spoken text for an altar UI object while the game is in the ALTAR_OF_HOPE mode.
 * IsAltarUiElement decides whether the object sits under one of twelve altar component types.
 * GetAltarElementText then tries a fixed series of per-component describers and returns the first
 * non-blank result. Most describers read private game fields through FieldInfo handles resolved
 * once at type load, so a missing field yields null, false or 0 rather than an exception. Parts
 * are sanitized, blank and back-to-back duplicate parts are dropped, and the rest are joined and
 * passed to AccessibleTextBuilder.BuildHintText with an optional hint.
 */
namespace AltarAccessibility
{
    internal static class AltarSpeechText
    {
        public static bool IsAltarUiElement(global::UnityEngine.GameObject gameObject)
        {
            if (gameObject == null || global::Assets.Code.Game.GameModeMgr.CurrentMode != global::Assets.Code.Game.GameModeType.ALTAR_OF_HOPE)
            {
                return false;
            }

            // Each lookup starts at the object itself and walks up its ancestors. Passing true
            // includes inactive components, and one match among the twelve types is enough.
            return gameObject.GetComponentInParent<global::Assets.Code.AltarOfHope.AltarRegionTag>(true) != null
                || gameObject.GetComponentInParent<global::Assets.Code.UI.Widgets.SubScreenButtonBhv>(true) != null
                || gameObject.GetComponentInParent<global::Assets.Code.UI.AltarProgressTrackBaseBhv>(true) != null
                || gameObject.GetComponentInParent<global::Assets.Code.UI.Screens.AltarMemorySubScreenBhv>(true) != null
                || gameObject.GetComponentInParent<global::Assets.Code.UI.ProgressTrackMilestoneBhv>(true) != null
                || gameObject.GetComponentInParent<global::Assets.Code.UI.Screens.AltarItemRewardButtonBhv>(true) != null
                || gameObject.GetComponentInParent<global::Assets.Code.UI.InventoryFilterBhv>(true) != null
                || gameObject.GetComponentInParent<global::Assets.Code.UI.Items.UninteractableRewardItemBhv>(true) != null
                || gameObject.GetComponentInParent<global::Assets.Code.UI.Options.OptionsItemBhv>(true) != null
                || gameObject.GetComponentInParent<global::Assets.Code.UI.AltarMemoryBhv>(true) != null
                || gameObject.GetComponentInParent<global::Assets.Code.UI.AltarMemoryActorBhv>(true) != null
                || gameObject.GetComponentInParent<AltarSelectMemoryBhv>(true) != null;
        }

        public static string GetAltarElementText(global::UnityEngine.GameObject gameObject)
        {
            // The same gate applies here, so outside the altar mode, or away from the listed
            // components, the result is empty.
            if (!IsAltarUiElement(gameObject))
            {
                return string.Empty;
            }

            // Describers run in a fixed order and the first non-blank result wins, so the order
            // decides what an object under several components gets. For example, an object under
            // both a region tag and a reward button is read only as the region.
            string regionText = GetRegionText(gameObject.GetComponentInParent<global::Assets.Code.AltarOfHope.AltarRegionTag>(true));
            if (!string.IsNullOrWhiteSpace(regionText))
            {
                return regionText;
            }

            string subScreenText = GetSubScreenButtonText(gameObject.GetComponentInParent<global::Assets.Code.UI.Widgets.SubScreenButtonBhv>(true));
            if (!string.IsNullOrWhiteSpace(subScreenText))
            {
                return subScreenText;
            }

            string milestoneText = GetMilestoneText(gameObject.GetComponentInParent<global::Assets.Code.UI.ProgressTrackMilestoneBhv>(true));
            if (!string.IsNullOrWhiteSpace(milestoneText))
            {
                return milestoneText;
            }

            // This step takes the object itself rather than a component, because it must test
            // whether the object lies inside a track's button.
            string progressText = GetProgressTrackText(gameObject);
            if (!string.IsNullOrWhiteSpace(progressText))
            {
                return progressText;
            }

            string rewardText = GetRewardButtonText(gameObject.GetComponentInParent<global::Assets.Code.UI.Screens.AltarItemRewardButtonBhv>(true));
            if (!string.IsNullOrWhiteSpace(rewardText))
            {
                return rewardText;
            }

            string filterText = GetFilterText(gameObject.GetComponentInParent<global::Assets.Code.UI.InventoryFilterBhv>(true));
            if (!string.IsNullOrWhiteSpace(filterText))
            {
                return filterText;
            }

            string rewardItemText = GetRewardItemText(gameObject.GetComponentInParent<global::Assets.Code.UI.Items.UninteractableRewardItemBhv>(true));
            if (!string.IsNullOrWhiteSpace(rewardItemText))
            {
                return rewardItemText;
            }

            string optionText = GetOptionText(gameObject.GetComponentInParent<global::Assets.Code.UI.Options.OptionsItemBhv>(true));
            if (!string.IsNullOrWhiteSpace(optionText))
            {
                return optionText;
            }

            string memoryText = GetMemoryText(gameObject.GetComponentInParent<global::Assets.Code.UI.AltarMemoryBhv>(true));
            if (!string.IsNullOrWhiteSpace(memoryText))
            {
                return memoryText;
            }

            string selectMemoryText = GetSelectMemoryText(gameObject.GetComponentInParent<AltarSelectMemoryBhv>(true));
            if (!string.IsNullOrWhiteSpace(selectMemoryText))
            {
                return selectMemoryText;
            }

            // The last fallback is returned as it is, so the overall result may be empty.
            return GetMemoryActorText(gameObject.GetComponentInParent<global::Assets.Code.UI.AltarMemoryActorBhv>(true));
        }

        private static string GetRegionText(global::Assets.Code.AltarOfHope.AltarRegionTag regionTag)
        {
            if (regionTag == null)
            {
                return string.Empty;
            }

            // The title key is built by wrapping RegionKey between two table strings and then
            // localized. Without a translation, Localize returns the sanitized key itself.
            string title = Localize(App.Text.StringTable.CachedText185() + regionTag.RegionKey + App.Text.StringTable.CachedText186());
            string lockedText = string.Empty;
            global::Assets.Code.UI.Widgets.SubScreenElementBhv subScreen = regionTag.SubScreenPrefab == null ? null : regionTag.SubScreenPrefab.GetComponent<global::Assets.Code.UI.Widgets.SubScreenElementBhv>();
            // Locked text is added only when all three hold: the prefab carries a
            // SubScreenElementBhv, the region key differs from one fixed table value, and the
            // sub-screen reports it is not unlocked.
            if (subScreen != null && regionTag.RegionKey != App.Text.StringTable.CachedText187() && !subScreen.IsUnlocked())
            {
                lockedText = Localize(subScreen.GetLockedString());
            }

            return AccessibleTextBuilder.BuildHintText(title, lockedText, false, false, false);
        }

        private static string GetSubScreenButtonText(global::Assets.Code.UI.Widgets.SubScreenButtonBhv button)
        {
            if (button == null)
            {
                return string.Empty;
            }

            // The content field is private. A missing field, or a value that does not implement
            // ISubscreenContent, gives empty text so the chain moves on.
            global::Assets.Code.UI.Widgets.ISubscreenContent content = ReadField(SubScreenContentField, button, App.Text.StringTable.CachedText188()) as global::Assets.Code.UI.Widgets.ISubscreenContent;
            if (content != null)
            {
                return Dd2Accessibility.Text.TextSanitizer.ForLog(content.GetScreenName());
            }

            return string.Empty;
        }

        private static string GetMilestoneText(global::Assets.Code.UI.ProgressTrackMilestoneBhv milestone)
        {
            if (milestone == null)
            {
                return string.Empty;
            }

            // Without an unlock definition there is nothing to describe, and GetAltarElementText
            // moves to the next describer.
            global::Assets.Code.Unlock.UnlockDefinition unlock = ReadField(MilestoneUnlockField, milestone, App.Text.StringTable.CachedText189()) as global::Assets.Code.Unlock.UnlockDefinition;
            if (unlock == null)
            {
                return string.Empty;
            }

            System.Collections.Generic.List<string> parts = new System.Collections.Generic.List<string>();
            AddPart(parts, Localize(App.Text.StringTable.CachedText190() + unlock.m_Id + App.Text.StringTable.CachedText191()));
            AddPart(parts, global::Assets.Code.Unlock.UnlockDescription.GetDescriptionString(unlock));

            // Both values come from reflection and read as 0 when the field is missing or is not a
            // float.
            float current = ReadFloatField(MilestoneCurrentField, milestone, App.Text.StringTable.CachedText192());
            float target = ReadFloatField(MilestoneTargetField, milestone, App.Text.StringTable.CachedText193());
            // With current 3 and target 5, reached is false and a remaining amount of 2 is
            // formatted into the localized template. With current 5 and target 5, reached is true
            // and no remaining part is added. A target of 0 is never reached and, with current at
            // 0 or above, adds no remaining part.
            bool reached = current >= target && target > 0f;
            if (!reached && target > current)
            {
                string remaining = string.Format(Localize(App.Text.StringTable.CachedText194()), target - current);
                AddPart(parts, remaining);
            }

            // reached goes in as the last BuildHintText argument; no other describer here passes
            // anything but false there.
            return AccessibleTextBuilder.BuildHintText(string.Join(App.Text.StringTable.CachedText184(), parts.ToArray()), string.Empty, false, false, reached);
        }

        private static string GetProgressTrackText(global::UnityEngine.GameObject gameObject)
        {
            if (gameObject == null)
            {
                return string.Empty;
            }

            global::Assets.Code.UI.AltarProgressTrackBaseBhv track = gameObject.GetComponentInParent<global::Assets.Code.UI.AltarProgressTrackBaseBhv>(true);
            // The nearest ancestor track is tried first. The object counts only when it is that
            // track's button or lies inside it, so other parts of a track fall through.
            if (IsProgressTrackButton(gameObject, track))
            {
                return DescribeProgressTrack(track);
            }

            // Otherwise the code falls back to the track held in an enclosing memory sub-screen's
            // field, which need not be an ancestor of the object. With no such sub-screen,
            // ReadField returns null and the button test fails.
            global::Assets.Code.UI.Screens.AltarMemorySubScreenBhv memoryScreen = gameObject.GetComponentInParent<global::Assets.Code.UI.Screens.AltarMemorySubScreenBhv>(true);
            global::Assets.Code.UI.AltarProgressTrackBaseBhv memoryTrack = ReadField(MemorySubScreenProgressTrackField, memoryScreen, App.Text.StringTable.CachedText195()) as global::Assets.Code.UI.AltarProgressTrackBaseBhv;
            if (!IsProgressTrackButton(gameObject, memoryTrack))
            {
                return string.Empty;
            }

            return DescribeProgressTrack(memoryTrack);
        }

        private static string DescribeProgressTrack(global::Assets.Code.UI.AltarProgressTrackBaseBhv track)
        {
            if (track == null)
            {
                return string.Empty;
            }

            System.Collections.Generic.List<string> parts = new System.Collections.Generic.List<string>();
            // Two values are read by key from the track's private data context, and each is
            // skipped when absent or blank.
            global::Assets.Code.Data.DataContextBhv dataContext = ReadField(ProgressTrackDataContextField, track, App.Text.StringTable.CachedText196()) as global::Assets.Code.Data.DataContextBhv;
            AddContextPart(parts, dataContext, App.Text.StringTable.CachedText86());
            AddContextPart(parts, dataContext, App.Text.StringTable.CachedText197());
            global::Assets.Code.UI.ProgressTrackMilestoneBhv milestone = ReadField(ProgressTrackMilestoneField, track, App.Text.StringTable.CachedText198()) as global::Assets.Code.UI.ProgressTrackMilestoneBhv;
            // The milestone text has already been through BuildHintText and is added here as one
            // more part, so its formatting ends up nested inside the track text.
            AddPart(parts, GetMilestoneText(milestone));
            return AccessibleTextBuilder.BuildHintText(string.Join(App.Text.StringTable.CachedText184(), parts.ToArray()), string.Empty, false, false, false);
        }

        private static bool IsProgressTrackButton(global::UnityEngine.GameObject gameObject, global::Assets.Code.UI.AltarProgressTrackBaseBhv track)
        {
            if (gameObject == null || track == null)
            {
                return false;
            }

            global::UnityEngine.UI.Button button = ReadField(ProgressTrackButtonField, track, App.Text.StringTable.CachedText199()) as global::UnityEngine.UI.Button;
            if (button == null || button.gameObject == null)
            {
                return false;
            }

            // Transform.IsChildOf also matches deeper descendants, so a label nested inside the
            // button counts as the button.
            return gameObject == button.gameObject || gameObject.transform.IsChildOf(button.transform);
        }

        private static string GetRewardButtonText(global::Assets.Code.UI.Screens.AltarItemRewardButtonBhv rewardButton)
        {
            if (rewardButton == null)
            {
                return string.Empty;
            }

            System.Collections.Generic.List<string> parts = new System.Collections.Generic.List<string>();
            // The parts come in this order: class name, first visible label, one context string, a
            // second context string wrapped in a localized template, then the tooltip text.
            // AddPart skips a part equal to the one just before, so a label that repeats the class
            // name is spoken once.
            AddPart(parts, GetRewardClassName(rewardButton));
            AddPart(parts, GetFirstVisibleText(rewardButton.gameObject));
            global::Assets.Code.Data.DataContextBhv dataContext = ReadField(RewardButtonDataContextField, rewardButton, App.Text.StringTable.CachedText200()) as global::Assets.Code.Data.DataContextBhv;
            AddContextPart(parts, dataContext, App.Text.StringTable.CachedText201());
            AddFormattedPart(parts, GetContextString(dataContext, App.Text.StringTable.CachedText202()));

            global::Assets.Code.UI.Tooltips.TextTooltipBhv tooltip = ReadField(RewardButtonTooltipField, rewardButton, App.Text.StringTable.CachedText203()) as global::Assets.Code.UI.Tooltips.TextTooltipBhv;
            // The tooltip text sits in a private field of TextTooltipBhv. A null tooltip makes
            // ReadField return null, and the part is dropped.
            AddPart(parts, ReadStringField(TextTooltipTextField, tooltip, App.Text.StringTable.CachedText204()));

            // When the private bool reads true, a fixed localized string becomes the hint;
            // otherwise the hint is empty.
            bool flagged = ReadBoolField(RewardButtonStateField, rewardButton, App.Text.StringTable.CachedText205());
            return AccessibleTextBuilder.BuildHintText(string.Join(App.Text.StringTable.CachedText184(), parts.ToArray()), flagged ? Dd2Accessibility.Localization.Loc.Get(App.Text.StringTable.CachedText177()) : string.Empty, false, false, false);
        }

        private static string GetRewardClassName(global::Assets.Code.UI.Screens.AltarItemRewardButtonBhv rewardButton)
        {
            // The class id comes from a private string field, and a blank id skips the class-name
            // lookup.
            string classId = ReadStringField(RewardButtonClassField, rewardButton, App.Text.StringTable.CachedText206());
            if (string.IsNullOrWhiteSpace(classId))
            {
                return string.Empty;
            }

            return Dd2Accessibility.Text.TextSanitizer.ForLog(global::Assets.Code.Actor.ActorDescription.GetClassName(classId));
        }

        private static string GetFilterText(global::Assets.Code.UI.InventoryFilterBhv filter)
        {
            if (filter == null)
            {
                return string.Empty;
            }

            // The title key is localized, and the key itself comes back when no translation
            // exists.
            return Localize(filter.GetTitleLocKey());
        }

        private static string GetRewardItemText(global::Assets.Code.UI.Items.UninteractableRewardItemBhv rewardItem)
        {
            if (rewardItem == null)
            {
                return string.Empty;
            }

            // The definition is read from a private field, not from an item instance, so the
            // definition overloads of GetItemTitle and GetItemDescription are used.
            global::Assets.Code.Item.ItemDefinition definition = ReadField(RewardItemDefinitionField, rewardItem, App.Text.StringTable.CachedText121()) as global::Assets.Code.Item.ItemDefinition;
            if (definition == null)
            {
                return string.Empty;
            }

            System.Collections.Generic.List<string> parts = new System.Collections.Generic.List<string>();
            AddPart(parts, GetItemTitle(definition));
            AddPart(parts, GetItemDescription(definition));
            return AccessibleTextBuilder.BuildHintText(string.Join(App.Text.StringTable.CachedText184(), parts.ToArray()), string.Empty, false, false, false);
        }

        private static string GetOptionText(global::Assets.Code.UI.Options.OptionsItemBhv optionsItem)
        {
            // Only options in the Gameplay group are described here; any other option falls
            // through to the remaining describers.
            if (optionsItem == null || optionsItem.OptionValue == null || optionsItem.OptionValue.m_optionGroup != global::Assets.Code.UI.Options.OptionsValue.OptionGroup.Gameplay)
            {
                return string.Empty;
            }

            System.Collections.Generic.List<string> parts = new System.Collections.Generic.List<string>();
            global::Assets.Code.UI.Options.OptionsValue optionValue = optionsItem.OptionValue;
            AddPart(parts, GetOptionLabel(optionsItem, optionValue));

            if (optionValue.m_optionType == global::Assets.Code.UI.Options.OptionsValue.OptionType.Toggle)
            {
                // This finds the first Toggle under the item, inactive ones included. isOn picks
                // one of two localized strings, and no Toggle means no state part.
                UnityEngine.UI.Toggle toggle = optionsItem.GetComponentInChildren<UnityEngine.UI.Toggle>(true);
                if (toggle != null)
                {
                    AddPart(parts, toggle.isOn ? Dd2Accessibility.Localization.Loc.Get(App.Text.StringTable.CachedText208()) : Dd2Accessibility.Localization.Loc.Get(App.Text.StringTable.CachedText207()));
                }
            }

            // The hint is a context string localized as a key, but it is used only when a private
            // bool field on the options item reads true.
            string hint = Localize(GetContextString(ReadField(OptionsItemDataContextField, optionsItem, App.Text.StringTable.CachedText209()) as global::Assets.Code.Data.DataContextBhv, App.Text.StringTable.CachedText210()));
            bool showHint = ReadBoolField(OptionsItemHintField, optionsItem, App.Text.StringTable.CachedText211());
            return AccessibleTextBuilder.BuildHintText(string.Join(App.Text.StringTable.CachedText184(), parts.ToArray()), showHint ? hint : string.Empty, false, false, false);
        }

        private static string GetMemoryText(global::Assets.Code.UI.AltarMemoryBhv memory)
        {
            if (memory == null)
            {
                return string.Empty;
            }

            global::Assets.Code.Data.DataContextBhv dataContext = ReadField(MemoryDataContextField, memory, App.Text.StringTable.CachedText212()) as global::Assets.Code.Data.DataContextBhv;
            global::Assets.Code.Item.IReadOnlyItemInstance item = ReadField(MemoryItemField, memory, App.Text.StringTable.CachedText213()) as global::Assets.Code.Item.IReadOnlyItemInstance;
            // These flags are read by key from the data context and default to false when the key
            // is absent.
            bool showTooltip = GetContextBool(dataContext, App.Text.StringTable.CachedText214());
            bool firstFlag = GetContextBool(dataContext, App.Text.StringTable.CachedText215());
            bool secondFlag = GetContextBool(dataContext, App.Text.StringTable.CachedText216());
            System.Collections.Generic.List<string> parts = new System.Collections.Generic.List<string>();
            // A valid item is described by its title and description. Otherwise the private actor
            // field is used, giving the class name or, if that is blank, the actor's name.
            if (global::Assets.Code.Utils.ItemUtils.IsValid(item))
            {
                AddPart(parts, GetItemTitle(item));
                AddPart(parts, GetItemDescription(item));
            }
            else
            {
                global::Assets.Code.Actor.ActorInstance actor = ReadField(MemoryActorField, memory, App.Text.StringTable.CachedText217()) as global::Assets.Code.Actor.ActorInstance;
                AddPart(parts, GetActorText(actor));
            }

            AddPart(parts, GetContextString(dataContext, App.Text.StringTable.CachedText218()));

            string hint;
            // The tooltip is read only when the context flag is set; otherwise the hint stays
            // empty.
            if (showTooltip)
            {
                hint = GetTooltipText(ReadField(MemoryTooltipField, memory, App.Text.StringTable.CachedText219()) as global::Assets.Code.UI.Tooltips.LocalizedTextTooltipBhv);
            }
            else
            {
                hint = string.Empty;
            }

            // The third argument needs the item to be null, not merely invalid. A non-null item
            // that fails IsValid takes the actor branch above but still passes false here.
            return AccessibleTextBuilder.BuildHintText(string.Join(App.Text.StringTable.CachedText184(), parts.ToArray()), hint, item == null && firstFlag, secondFlag, false);
        }

        private static string GetSelectMemoryText(AltarSelectMemoryBhv selectMemory)
        {
            if (selectMemory == null)
            {
                return string.Empty;
            }

            global::Assets.Code.Item.IReadOnlyItemInstance item = ReadField(SelectMemoryItemField, selectMemory, App.Text.StringTable.CachedText220()) as global::Assets.Code.Item.IReadOnlyItemInstance;
            // An invalid item returns empty, which lets GetAltarElementText fall through to the
            // memory-actor describer.
            if (!global::Assets.Code.Utils.ItemUtils.IsValid(item))
            {
                return string.Empty;
            }

            System.Collections.Generic.List<string> parts = new System.Collections.Generic.List<string>();
            AddPart(parts, GetItemTitle(item));
            AddPart(parts, GetItemDescription(item));
            global::Assets.Code.Data.DataContextBhv dataContext = ReadField(SelectMemoryDataContextField, selectMemory, App.Text.StringTable.CachedText221()) as global::Assets.Code.Data.DataContextBhv;
            // This goes through AddFormattedPart, so the context value appears inside a localized
            // template.
            AddFormattedPart(parts, GetContextString(dataContext, App.Text.StringTable.CachedText222()));
            return AccessibleTextBuilder.BuildHintText(string.Join(App.Text.StringTable.CachedText184(), parts.ToArray()), string.Empty, false, false, false);
        }

        private static string GetMemoryActorText(global::Assets.Code.UI.AltarMemoryActorBhv memoryActor)
        {
            if (memoryActor == null)
            {
                return string.Empty;
            }

            // The DataContextBhv is taken from the actor object itself with GetComponent, not from
            // its ancestors. A missing component gives empty text.
            return Dd2Accessibility.Text.TextSanitizer.ForLog(GetContextString(memoryActor.GetComponent<global::Assets.Code.Data.DataContextBhv>(), App.Text.StringTable.CachedText86()));
        }

        private static string GetItemTitle(global::Assets.Code.Item.IReadOnlyItemInstance item)
        {
            if (!global::Assets.Code.Utils.ItemUtils.IsValid(item))
            {
                return string.Empty;
            }

            // The instance's own name is preferred, and a blank name falls back to the
            // definition's title.
            string name = item.GetName();
            if (string.IsNullOrWhiteSpace(name))
            {
                name = global::Assets.Code.Item.ItemDescription.GetTitle(item.GetItemDefinition(), 0);
            }

            return Dd2Accessibility.Text.TextSanitizer.ForLog(name);
        }

        private static string GetItemDescription(global::Assets.Code.Item.IReadOnlyItemInstance item)
        {
            if (!global::Assets.Code.Utils.ItemUtils.IsValid(item))
            {
                return string.Empty;
            }

            // Both description overloads pass their text through ItemSkillSpeech together with the
            // item's definition. This instance overload calls GetDescription with a different
            // argument list from the definition overload below.
            string description = global::Assets.Code.Item.ItemDescription.GetDescription(item, false, false, false, true);
            return KingdomAccessibility.ItemSkillSpeech.GetItemSpeech(item.GetItemDefinition(), description);
        }

        private static string GetItemTitle(global::Assets.Code.Item.ItemDefinition definition)
        {
            if (definition == null)
            {
                return string.Empty;
            }

            return Dd2Accessibility.Text.TextSanitizer.ForLog(global::Assets.Code.Item.ItemDescription.GetTitle(definition, 0));
        }

        private static string GetItemDescription(global::Assets.Code.Item.ItemDefinition definition)
        {
            if (definition == null)
            {
                return string.Empty;
            }

            string description = global::Assets.Code.Item.ItemDescription.GetDescription(definition, 0, false, 0, false, false, true, true, true, null);
            return KingdomAccessibility.ItemSkillSpeech.GetItemSpeech(definition, description);
        }

        private static string GetOptionLabel(global::Assets.Code.UI.Options.OptionsItemBhv optionsItem, global::Assets.Code.UI.Options.OptionsValue optionValue)
        {
            // Localize returns the key when no translation exists, so the visible-text fallback is
            // reached only for a null or blank key, or a blank sanitized result.
            if (optionValue != null && !string.IsNullOrWhiteSpace(optionValue.m_locKey))
            {
                string label = Localize(optionValue.m_locKey);
                if (!string.IsNullOrWhiteSpace(label))
                {
                    return label;
                }
            }

            return GetFirstVisibleText(optionsItem == null ? null : optionsItem.gameObject);
        }

        private static string GetFirstVisibleText(UnityEngine.GameObject gameObject)
        {
            if (gameObject == null)
            {
                return string.Empty;
            }

            // Inactive objects are collected too but filtered out below. The first active,
            // enabled, non-blank text in hierarchy order wins, starting with the object itself.
            TMPro.TextMeshProUGUI[] texts = gameObject.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true);
            foreach (TMPro.TextMeshProUGUI text in texts)
            {
                if (text != null && text.gameObject.activeInHierarchy && text.enabled && !string.IsNullOrWhiteSpace(text.text))
                {
                    return Dd2Accessibility.Text.TextSanitizer.ForLog(text.text);
                }
            }

            return string.Empty;
        }

        private static string GetActorText(global::Assets.Code.Actor.ActorInstance actor)
        {
            if (actor == null)
            {
                return string.Empty;
            }

            // The class name is preferred, and the actor's own name is used only when the class
            // name is blank.
            string className = global::Assets.Code.Actor.ActorDescription.GetClassName(actor);
            return Dd2Accessibility.Text.TextSanitizer.ForLog(string.IsNullOrWhiteSpace(className) ? actor.ActorName : className);
        }

        private static void AddFormattedPart(System.Collections.Generic.List<string> parts, string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                // The value is passed to Loc.Get along with a fixed template key. Blank values are
                // skipped first, so no template is spoken empty.
                AddPart(parts, Dd2Accessibility.Localization.Loc.Get(App.Text.StringTable.CachedText223(), value));
            }
        }

        private static void AddContextPart(System.Collections.Generic.List<string> parts, global::Assets.Code.Data.DataContextBhv dataContext, string key)
        {
            AddPart(parts, GetContextString(dataContext, key));
        }

        private static string GetContextString(global::Assets.Code.Data.DataContextBhv dataContext, string key)
        {
            global::Assets.Code.Data.IReadDataContextValue value = FindContextValue(dataContext, key);
            // A missing data context, field handle or key all give empty text.
            return value == null ? string.Empty : value.StringValue;
        }

        private static bool GetContextBool(global::Assets.Code.Data.DataContextBhv dataContext, string key)
        {
            global::Assets.Code.Data.IReadDataContextValue value = FindContextValue(dataContext, key);
            // A missing entry reads as false.
            return value != null && value.BoolValue;
        }

        private static global::Assets.Code.Data.IReadDataContextValue FindContextValue(global::Assets.Code.Data.DataContextBhv dataContext, string key)
        {
            // This returns null before any reflection when either the context or the resolved
            // field handle is missing.
            if (dataContext == null || DataContextValuesField == null)
            {
                return null;
            }

            System.Collections.IEnumerable values = ReadField(DataContextValuesField, dataContext, App.Text.StringTable.CachedText224()) as System.Collections.IEnumerable;
            if (values == null)
            {
                return null;
            }

            // This is a linear scan: the first entry whose key matches, with ordinal,
            // case-sensitive string equality, is returned. Entries that do not implement
            // IReadDataContextValue are skipped.
            foreach (object entry in values)
            {
                global::Assets.Code.Data.IReadDataContextValue value = entry as global::Assets.Code.Data.IReadDataContextValue;
                if (value != null && value.Key == key)
                {
                    return value;
                }
            }

            return null;
        }

        private static string GetTooltipText(global::Assets.Code.UI.Tooltips.LocalizedTextTooltipBhv tooltip)
        {
            return tooltip == null ? string.Empty : Dd2Accessibility.Text.TextSanitizer.ForLog(tooltip.Text);
        }

        private static string Localize(string key)
        {
            // Blank keys give empty text without touching the localization singleton.
            if (string.IsNullOrWhiteSpace(key))
            {
                return string.Empty;
            }

            global::Assets.Code.Locale.Localization localization;
            if (!global::Assets.Code.Utils.Singleton<global::Assets.Code.Locale.Localization>.TryGetInstance(out localization))
            {
                // Without a Localization instance, the key itself is returned, sanitized.
                return Dd2Accessibility.Text.TextSanitizer.ForLog(key);
            }

            string localized = localization.TryGetString(key, false);
            // A result that is blank or equal to the key counts as a miss, so an untranslated key
            // comes back as itself, sanitized.
            if (!string.IsNullOrWhiteSpace(localized) && localized != key)
            {
                return Dd2Accessibility.Text.TextSanitizer.ForLog(localized);
            }

            return Dd2Accessibility.Text.TextSanitizer.ForLog(key);
        }

        private static void AddPart(System.Collections.Generic.List<string> parts, string value)
        {
            // Sanitizing comes first, so the blank and duplicate checks compare the sanitized
            // text.
            string text = Dd2Accessibility.Text.TextSanitizer.ForLog(value);
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            // Only the last part is compared. Adding "A" to ["A"] is skipped, but adding "A" to
            // ["A", "B"] appends it.
            if (parts.Count > 0 && parts[parts.Count - 1] == text)
            {
                return;
            }

            parts.Add(text);
        }

        private static string ReadStringField(System.Reflection.FieldInfo field, object target, string fieldLabel)
        {
            object value = ReadField(field, target, fieldLabel);
            if (value == null)
            {
                return string.Empty;
            }

            string text = value as string;
            if (text == null)
            {
                // A non-string value is logged with its runtime type name and read as empty.
                Diagnostics.ModLog.LogWarning2(App.Text.StringTable.CachedText225() + fieldLabel + App.Text.StringTable.CachedText226() + value.GetType().FullName);
                return string.Empty;
            }

            return text;
        }

        private static bool ReadBoolField(System.Reflection.FieldInfo field, object target, string fieldLabel)
        {
            object value = ReadField(field, target, fieldLabel);
            // Anything but a boxed bool reads as false, which covers missing fields and null
            // targets.
            return value is bool && (bool)value;
        }

        private static float ReadFloatField(System.Reflection.FieldInfo field, object target, string fieldLabel)
        {
            object value = ReadField(field, target, fieldLabel);
            // Unboxing needs an exact float, so an int or double value would read as 0.
            return value is float ? (float)value : 0f;
        }

        private static object ReadField(System.Reflection.FieldInfo field, object target, string fieldLabel)
        {
            // A null handle or null target returns null without logging. Only exceptions from
            // GetValue are logged, with the label, exception type and message.
            if (field == null || target == null)
            {
                return null;
            }

            try
            {
                return field.GetValue(target);
            }
            catch (System.Exception ex)
            {
                Diagnostics.ModLog.LogWarning2(App.Text.StringTable.CachedText227() + fieldLabel + App.Text.StringTable.CachedText228() + ex.GetType().Name + App.Text.StringTable.CachedText229() + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Handles are resolved by name with AccessTools.Field, which also finds non-public fields
        /// and returns null when nothing matches; every read through a null handle gives null. The
        /// same name string is looked up on several types, as with the data-context handles.
        /// </summary>
        private static readonly System.Reflection.FieldInfo SubScreenContentField = HarmonyLib.AccessTools.Field(typeof(global::Assets.Code.UI.Widgets.SubScreenButtonBhv), App.Text.StringTable.CachedText230());
        private static readonly System.Reflection.FieldInfo ProgressTrackDataContextField = HarmonyLib.AccessTools.Field(typeof(global::Assets.Code.UI.AltarProgressTrackBaseBhv), App.Text.StringTable.CachedText231());
        private static readonly System.Reflection.FieldInfo ProgressTrackButtonField = HarmonyLib.AccessTools.Field(typeof(global::Assets.Code.UI.AltarProgressTrackBaseBhv), App.Text.StringTable.CachedText232());
        private static readonly System.Reflection.FieldInfo ProgressTrackMilestoneField = HarmonyLib.AccessTools.Field(typeof(global::Assets.Code.UI.AltarProgressTrackBaseBhv), App.Text.StringTable.CachedText233());
        private static readonly System.Reflection.FieldInfo MilestoneUnlockField = HarmonyLib.AccessTools.Field(typeof(global::Assets.Code.UI.ProgressTrackMilestoneBhv), App.Text.StringTable.CachedText234());
        private static readonly System.Reflection.FieldInfo MilestoneCurrentField = HarmonyLib.AccessTools.Field(typeof(global::Assets.Code.UI.ProgressTrackMilestoneBhv), App.Text.StringTable.CachedText235());
        private static readonly System.Reflection.FieldInfo MilestoneTargetField = HarmonyLib.AccessTools.Field(typeof(global::Assets.Code.UI.ProgressTrackMilestoneBhv), App.Text.StringTable.CachedText236());
        private static readonly System.Reflection.FieldInfo RewardButtonDataContextField = HarmonyLib.AccessTools.Field(typeof(global::Assets.Code.UI.Screens.AltarItemRewardButtonBhv), App.Text.StringTable.CachedText231());
        private static readonly System.Reflection.FieldInfo RewardButtonTooltipField = HarmonyLib.AccessTools.Field(typeof(global::Assets.Code.UI.Screens.AltarItemRewardButtonBhv), App.Text.StringTable.CachedText237());
        private static readonly System.Reflection.FieldInfo RewardButtonStateField = HarmonyLib.AccessTools.Field(typeof(global::Assets.Code.UI.Screens.AltarItemRewardButtonBhv), App.Text.StringTable.CachedText238());
        private static readonly System.Reflection.FieldInfo RewardButtonClassField = HarmonyLib.AccessTools.Field(typeof(global::Assets.Code.UI.Screens.AltarItemRewardButtonBhv), App.Text.StringTable.CachedText239());
        private static readonly System.Reflection.FieldInfo RewardItemDefinitionField = HarmonyLib.AccessTools.Field(typeof(global::Assets.Code.UI.Items.UninteractableRewardItemBhv), App.Text.StringTable.CachedText150());
        private static readonly System.Reflection.FieldInfo OptionsItemDataContextField = HarmonyLib.AccessTools.Field(typeof(global::Assets.Code.UI.Options.OptionsItemBhv), App.Text.StringTable.CachedText231());
        private static readonly System.Reflection.FieldInfo OptionsItemHintField = HarmonyLib.AccessTools.Field(typeof(global::Assets.Code.UI.Options.OptionsItemBhv), App.Text.StringTable.CachedText240());
        private static readonly System.Reflection.FieldInfo MemoryDataContextField = HarmonyLib.AccessTools.Field(typeof(global::Assets.Code.UI.AltarMemoryBhv), App.Text.StringTable.CachedText231());
        private static readonly System.Reflection.FieldInfo MemoryActorField = HarmonyLib.AccessTools.Field(typeof(global::Assets.Code.UI.AltarMemoryBhv), App.Text.StringTable.CachedText241());
        private static readonly System.Reflection.FieldInfo MemoryItemField = HarmonyLib.AccessTools.Field(typeof(global::Assets.Code.UI.AltarMemoryBhv), App.Text.StringTable.CachedText242());
        private static readonly System.Reflection.FieldInfo MemoryTooltipField = HarmonyLib.AccessTools.Field(typeof(global::Assets.Code.UI.AltarMemoryBhv), App.Text.StringTable.CachedText243());
        private static readonly System.Reflection.FieldInfo MemorySubScreenProgressTrackField = HarmonyLib.AccessTools.Field(typeof(global::Assets.Code.UI.Screens.AltarMemorySubScreenBhv), App.Text.StringTable.CachedText244());
        private static readonly System.Reflection.FieldInfo SelectMemoryItemField = HarmonyLib.AccessTools.Field(typeof(AltarSelectMemoryBhv), App.Text.StringTable.CachedText245());
        private static readonly System.Reflection.FieldInfo SelectMemoryDataContextField = HarmonyLib.AccessTools.Field(typeof(AltarSelectMemoryBhv), App.Text.StringTable.CachedText231());
        private static readonly System.Reflection.FieldInfo DataContextValuesField = HarmonyLib.AccessTools.Field(typeof(global::Assets.Code.Data.DataContextBhv), App.Text.StringTable.CachedText246());
        private static readonly System.Reflection.FieldInfo TextTooltipTextField = HarmonyLib.AccessTools.Field(typeof(global::Assets.Code.UI.Tooltips.TextTooltipBhv), App.Text.StringTable.CachedText247());
        private static readonly System.Reflection.FieldInfo ItemTooltipTextField = HarmonyLib.AccessTools.Field(typeof(global::Assets.Code.UI.Tooltips.ItemTooltipBhv), App.Text.StringTable.CachedText247());
    }
}
