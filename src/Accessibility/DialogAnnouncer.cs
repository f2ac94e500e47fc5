/*
 * Speaks the dungeon confirmation dialog that offers the next battle, and lets the player act on
 * it. AnnounceBattleProgress remembers the dialog in static fields and reads its private labels,
 * loot parents, buttons and parent screen by reflection. It then speaks one combined sentence of
 * title, battle count, rewards and choices, and with a gamepad it moves selection to the continue
 * button. DescribeRewardItem, AnnounceConfirmChoice and the Send methods act only on that
 * remembered dialog, checked by reference; all of them except AnnounceConfirmChoice also require
 * its parent screen to be topmost. HandleDialogClosed clears the shared state.
 */
using Assets.Code.Combat;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Locale;
using Assets.Code.UI;
using Assets.Code.UI.Components;
using Assets.Code.UI.Items;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Diagnostics;
using Dd2Accessibility;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using HarmonyLib;
using KingdomAccessibility;
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Accessibility
{
	internal static class DialogAnnouncer
	{
		/// <summary>
		/// Localization keys for the two reward section headings and the two choice labels. Each is
		/// looked up through LocalizedValueOrEmpty, so a missing Localization instance yields an
		/// empty string and the caller's blank check fails.
		/// </summary>
		private const string ClaimedRewardsLabelKey = "dungeon_loot_claimed_rewards_label";
		private const string UpcomingRewardsLabelKey = "dungeon_loot_upcoming_rewards_label";
		private const string ImmediateContinueLabelKey = "battle_advance_confirmation_label";
		private const string ImmediateDeclineLabelKey = "battle_advance_decline_label";

		/// <summary>
		/// Handles to private members of the game's dialog, resolved once by name. Any of them can
		/// be null, which GetFieldValue logs and turns into a null value.
		/// </summary>
		private static readonly FieldInfo dungeonMessageLabelField =
			AccessTools.Field(typeof(DungeonConfirmationDialogBhv), "m_messageLbl");

		private static readonly FieldInfo dungeonTitleLabelField =
			AccessTools.Field(typeof(DungeonConfirmationDialogBhv), "m_titleLbl");

		private static readonly FieldInfo claimedLootParentField =
			AccessTools.Field(typeof(DungeonConfirmationDialogBhv), "m_claimedLootParent");

		private static readonly FieldInfo upcomingLootParentField =
			AccessTools.Field(typeof(DungeonConfirmationDialogBhv), "m_upcomingLootParent");

		private static readonly FieldInfo continueButtonObjectField =
			AccessTools.Field(typeof(DungeonConfirmationDialogBhv), "m_confirmButtonObj");

		private static readonly FieldInfo declineButtonObjectField =
			AccessTools.Field(typeof(DungeonConfirmationDialogBhv), "m_cancelButtonObj");

		private static readonly FieldInfo parentScreenField =
			AccessTools.Field(typeof(DungeonConfirmationDialogBhv), "m_parentScreen");

		/// <summary>
		/// FireImmediateAction is looked up by its exact parameter types, string and
		/// InputActionDelegateValues. If the lookup fails, the Send methods return false.
		/// </summary>
		private static readonly MethodInfo invokeImmediateActionMethod =
			AccessTools.Method(
				typeof(DungeonConfirmationDialogBhv),
				"FireImmediateAction",
				new Type[] { typeof(string), typeof(InputActionDelegateValues) });

		/// <summary>
		/// State of the one dialog being tracked, filled by AnnounceBattleProgress and cleared by
		/// ResetState. Only one dialog at a time is remembered.
		/// </summary>
		private static DungeonConfirmationDialogBhv activeDialog;
		private static UiScreenBhv parentScreen;
		private static Transform claimedLootParent;
		private static Transform upcomingLootParent;
		private static GameObject continueButtonObject;
		private static GameObject declineButtonObject;
		/// <summary>
		/// Set after the first spoken failure, so later failures for the same dialog are only
		/// logged and not spoken again.
		/// </summary>
		private static bool ownerUnknownWarningLogged;

		public static void AnnounceBattleProgress(DungeonConfirmationDialogBhv dialog, int unclaimedBattleIndex)
		{
			// Clearing first means a failed resolve below leaves no fields from an earlier dialog
			// behind. activeDialog is set before the null check, so a null dialog leaves nothing
			// remembered.
			ResetState();
			activeDialog = dialog;

			if (dialog == null)
			{
				WarnOwnerUnknown(Constants.OpenNextMapConfirmationDialogNull);
				return;
			}

			TextMeshProUGUI messageLabel;
			TextMeshProUGUI titleLabel;
			// Any missing private member stops here; the failure has already been logged and
			// spoken.
			if (!TryResolveDialogFields(dialog, out messageLabel, out titleLabel))
			{
				return;
			}

			string battleText;
			// The message label's text goes to the first text slot and the title label's text to
			// the second.
			if (!TryBuildBattleText(messageLabel.text, titleLabel.text, unclaimedBattleIndex, out battleText))
			{
				return;
			}

			ModLog.LogNotice(Constants.OpenNextMapConfirmationLog + TextSanitizer.ForLog(battleText));
			ScreenReaderService.Say(battleText);
			// Focus is moved only for gamepad input. With any other device, or no InputSystemBhv
			// instance, the announcement stops after speech.
			if (!ShouldReadFocusableButtons())
			{
				ModLog.LogNotice(Constants.OpenNextMapConfirmationNotGamepad);
				return;
			}

			// Selecting the continue button after speaking lets the gamepad act on the dialog
			// right away.
			ReadFocusableButtons();
		}

		public static void HandleDialogClosed(DungeonConfirmationDialogBhv dialog)
		{
			// A close for a different dialog than the remembered one is ignored. A null dialog, or
			// no remembered dialog, still clears state.
			if (activeDialog != null &&
				dialog != null &&
				!ReferenceEquals(activeDialog, dialog))
			{
				return;
			}

			ResetState();
			ModLog.LogNotice(Constants.OpenNextMapConfirmationInputChange);
		}

		public static void AnnounceConfirmChoice(DungeonConfirmationDialogBhv dialog, bool acceptButton)
		{
			// Passing false skips the topmost-screen test, so only the dialog identity and its
			// active state are checked.
			if (!IsCurrentTopMostScreen(dialog, false))
			{
				return;
			}

			// acceptButton picks between the continue and decline labels. A blank label logs, and
			// speaks the unavailable message once, instead.
			string label = LocalizedValueOrEmpty(acceptButton
				? ImmediateContinueLabelKey
				: ImmediateDeclineLabelKey);
			if (string.IsNullOrWhiteSpace(label))
			{
				WarnOwnerUnknown(string.Format(Constants.OpenNextMapConfirmationMissingFocusLabel, acceptButton));
				return;
			}

			string text = Loc.Get(Constants.OpenNextMapConfirmationFocusedButton, label);
			ModLog.LogNotice(string.Format(Constants.OpenNextMapConfirmationFocusChanged, acceptButton, TextSanitizer.ForLog(text)));
			ScreenReaderService.Say(text);
		}

		public static bool SendConfirmInput()
		{
			// Confirm and decline invoke the same immediate action by the same name; only these
			// delegate values and the logged action title differ.
			InputActionDelegateValues delegateValues = new InputActionDelegateValues(true, false, false, 1f, Constants.AssetPlayerId);
			return TryInvokeOnRememberedDialog(Constants.OpenNextMapConfirmationActionSquare, delegateValues);
		}

		public static bool SendDeclineInput()
		{
			InputActionDelegateValues delegateValues = new InputActionDelegateValues(false, true, false, 0f, Constants.AssetPlayerId);
			return TryInvokeOnRememberedDialog(Constants.OpenNextMapConfirmationActionCircle, delegateValues);
		}

		public static string DescribeRewardItem(GameObject objectInTree)
		{
			// Returns empty for a null object, or when the remembered dialog is not active with
			// its parent screen topmost.
			if (objectInTree == null || !IsCurrentTopMostScreen(activeDialog, true))
			{
				return string.Empty;
			}

			// Buttons are checked before rewards, so an object on or under the continue or decline
			// button is read as that choice label.
			if (IsSameOrChild(objectInTree.transform, continueButtonObject))
			{
				return LocalizedValueOrEmpty(ImmediateContinueLabelKey);
			}
			if (IsSameOrChild(objectInTree.transform, declineButtonObject))
			{
				return LocalizedValueOrEmpty(ImmediateDeclineLabelKey);
			}

			// Passing true to GetComponentInParent also finds inactive reward items. A reward item
			// outside the remembered dialog is ignored.
			UninteractableRewardItemBhv rewardItem = objectInTree.GetComponentInParent<UninteractableRewardItemBhv>(true);
			if (rewardItem == null || !rewardItem.transform.IsChildOf(activeDialog.transform))
			{
				return string.Empty;
			}

			IReadOnlyItemInstance item = rewardItem.Item;
			if (!ItemUtils.IsValid(item))
			{
				WarnOpenNextMapConfirmationUnsupported(Constants.OpenNextMapConfirmationEmptyRewardButton);
				return Loc.Get(Constants.OpenNextMapConfirmationFocusedButtonDataUnavailable);
			}

			string section;
			// The section comes from which loot parent holds the item. An item under neither
			// parent reports unavailable data.
			if (claimedLootParent != null && rewardItem.transform.IsChildOf(claimedLootParent))
			{
				section = LocalizedValueOrEmpty(ClaimedRewardsLabelKey);
			}
			else if (upcomingLootParent != null && rewardItem.transform.IsChildOf(upcomingLootParent))
			{
				section = LocalizedValueOrEmpty(UpcomingRewardsLabelKey);
			}
			else
			{
				WarnOpenNextMapConfirmationUnsupported(Constants.OpenNextMapConfirmationRewardSectionUnknown);
				return Loc.Get(Constants.OpenNextMapConfirmationFocusedButtonDataUnavailable);
			}

			// Focused items call DescribeItem with true, while the spoken summary in
			// TryAppendLootSection passes false.
			string itemName = LootItemSpeech.DescribeItem(item, true);
			if (string.IsNullOrWhiteSpace(section) || string.IsNullOrWhiteSpace(itemName))
			{
				WarnOpenNextMapConfirmationUnsupported(Constants.OpenNextMapConfirmationIncompleteRewardLabels);
				return Loc.Get(Constants.OpenNextMapConfirmationFocusedButtonDataUnavailable);
			}

			return Loc.Get(Constants.OpenNextMapConfirmationFocusedRewardButton, section, itemName);
		}

		private static bool TryResolveDialogFields(
			DungeonConfirmationDialogBhv dialog,
			out TextMeshProUGUI messageLabel,
			out TextMeshProUGUI titleLabel)
		{
			// All seven fields are read before any check, so each missing one gets its own log
			// line. The loot parents, buttons and parent screen land in the shared statics even
			// when the check below fails.
			messageLabel = GetFieldValue<TextMeshProUGUI>(dungeonMessageLabelField, dialog, "m_messageLbl");
			titleLabel = GetFieldValue<TextMeshProUGUI>(dungeonTitleLabelField, dialog, "m_titleLbl");
			claimedLootParent = GetFieldValue<Transform>(claimedLootParentField, dialog, "m_claimedLootParent");
			upcomingLootParent = GetFieldValue<Transform>(upcomingLootParentField, dialog, "m_upcomingLootParent");
			continueButtonObject = GetFieldValue<GameObject>(continueButtonObjectField, dialog, "m_confirmButtonObj");
			declineButtonObject = GetFieldValue<GameObject>(declineButtonObjectField, dialog, "m_cancelButtonObj");
			parentScreen = GetFieldValue<UiScreenBhv>(parentScreenField, dialog, "m_parentScreen");

			// Every member is required. ReadFocusableButtons and DescribeRewardItem rely on these
			// values being non-null after a true result.
			if (messageLabel == null ||
				titleLabel == null ||
				claimedLootParent == null ||
				upcomingLootParent == null ||
				continueButtonObject == null ||
				declineButtonObject == null ||
				parentScreen == null)
			{
				WarnOwnerUnknown(Constants.OpenNextMapConfirmationRequiredOwnerDataUnavailable);
				return false;
			}

			return true;
		}

		private static bool TryBuildBattleText(
			string title,
			string opponents,
			int unclaimedBattleIndex,
			out string battleText)
		{
			battleText = string.Empty;
			// Both label texts must be non-blank, so the speech is never built from partial text.
			if (string.IsNullOrWhiteSpace(title) ||
				string.IsNullOrWhiteSpace(opponents))
			{
				WarnOwnerUnknown(Constants.OpenNextMapConfirmationMissingTitleOpponents);
				return false;
			}

			if (!Singleton<GameTypeMgr>.HasInstance() ||
				Singleton<GameTypeMgr>.Instance.CombatScenarioData == null)
			{
				WarnOwnerUnknown(Constants.OpenNextMapConfirmationCombatScenarioUnavailable);
				return false;
			}

			CombatScenarioData scenario = Singleton<GameTypeMgr>.Instance.CombatScenarioData;
			// The index is zero-based. For example, index 0 with 3 total battles gives battle 1 of
			// 3, while index 3 gives 4 and is rejected, as is index -1, which gives 0.
			int battleNumber = unclaimedBattleIndex + 1;
			int totalBattles = scenario.TotalNumberOfBattles;
			if (battleNumber < 1 || totalBattles < battleNumber)
			{
				WarnOwnerUnknown(string.Format(Constants.OpenNextMapConfirmationInvalidBattleProgressFormat, battleNumber, totalBattles));
				return false;
			}

			// Order of speech: title and opponents, battle progress, claimed rewards, upcoming
			// rewards, then the choices.
			List<string> parts = new List<string> { Loc.Get(Constants.OpenNextMapConfirmationBattleParts, title, opponents), Loc.Get(Constants.OpenNextMapConfirmationBattleProgress, battleNumber, totalBattles) };

			// Either section failing aborts the whole announcement rather than speaking it without
			// that section.
			if (!TryAppendLootSection(parts, claimedLootParent, ClaimedRewardsLabelKey) ||
				!TryAppendLootSection(parts, upcomingLootParent, UpcomingRewardsLabelKey))
			{
				return false;
			}

			string continueLabel = LocalizedValueOrEmpty(ImmediateContinueLabelKey);
			string declineLabel = LocalizedValueOrEmpty(ImmediateDeclineLabelKey);
			// The continue shortcut is the localized label for the configured gamepad binding. A
			// blank value stops the announcement.
			string continueShortcut = AssetPathLabel.GetLocalizedLabel(ModConfig.InnGamepadXBinding);
			if (string.IsNullOrWhiteSpace(continueLabel) ||
				string.IsNullOrWhiteSpace(declineLabel) ||
				string.IsNullOrWhiteSpace(continueShortcut))
			{
				WarnOwnerUnknown(Constants.OpenNextMapConfirmationMissingChoiceData);
				return false;
			}

			parts.Add(Loc.Get(Constants.OpenNextMapConfirmationChoices, continueLabel, continueShortcut, declineLabel));
			// Parts are joined with the Space constant into one utterance.
			battleText = string.Join(Constants.Space, parts.ToArray());
			return true;
		}

		private static bool TryAppendLootSection(List<string> parts, Transform parent, string labelKey)
		{
			string label = LocalizedValueOrEmpty(labelKey);
			if (string.IsNullOrWhiteSpace(label))
			{
				WarnOwnerUnknown(Constants.OpenNextMapConfirmationMissingSectionLabel + labelKey);
				return false;
			}

			// Passing true includes inactive children, but the loop then skips any reward item not
			// active in the hierarchy.
			UninteractableRewardItemBhv[] rewardItems = parent.GetComponentsInChildren<UninteractableRewardItemBhv>(true);
			List<string> itemLabels = new List<string>();
			for (int i = 0; i < rewardItems.Length; i++)
			{
				UninteractableRewardItemBhv rewardItem = rewardItems[i];
				if (rewardItem == null || !rewardItem.gameObject.activeInHierarchy)
				{
					continue;
				}

				IReadOnlyItemInstance item = rewardItem.Item;
				// One invalid or unnamed active item fails the whole section, with the section key
				// and array index written to the log.
				if (!ItemUtils.IsValid(item))
				{
					WarnOwnerUnknown(string.Format(Constants.OpenNextMapConfirmationInvalidRewardInSection, labelKey, i));
					return false;
				}

				string itemName = LootItemSpeech.DescribeItem(item, false);
				if (string.IsNullOrWhiteSpace(itemName))
				{
					WarnOwnerUnknown(string.Format(Constants.OpenNextMapConfirmationMissingRewardLabel, labelKey, i));
					return false;
				}

				itemLabels.Add(itemName);
			}

			// An empty section adds nothing and still succeeds. For example, two active items A
			// and B add one part: the section label, with A and B joined by the localized list
			// separator.
			if (itemLabels.Count > 0)
			{
				parts.Add(Loc.Get(Constants.OpenNextMapConfirmationLootSection, label, string.Join(Loc.Get(Constants.ListSeparator), itemLabels.ToArray())));
			}

			return true;
		}

		private static void ReadFocusableButtons()
		{
			// continueButtonObject is non-null here because this method is only reached after
			// TryResolveDialogFields returned true.
			if (EventSystem.current == null)
			{
				WarnOwnerUnknown(Constants.OpenNextMapConfirmationEventSystemUnavailable);
				return;
			}

			Selectable continueButton = continueButtonObject.GetComponent<Selectable>();
			// The button must have a Selectable that is active, enabled and interactable, and its
			// object must be active in the hierarchy. Otherwise focus is left unchanged.
			if (continueButton == null ||
				!continueButton.isActiveAndEnabled ||
				!continueButton.IsInteractable() ||
				!continueButtonObject.activeInHierarchy)
			{
				WarnOwnerUnknown(Constants.OpenNextMapConfirmationContinueButtonMissingOrDisabled);
				return;
			}

			ModLog.LogNotice(Constants.OpenNextMapConfirmationFocusContinue + continueButtonObject.name);
			GameObject continueObject = continueButtonObject;
			EventSystem.current.SetSelectedGameObject(continueObject);
		}

		private static bool TryInvokeOnRememberedDialog(string actionTitle, InputActionDelegateValues delegateValues)
		{
			// Uses the remembered dialog only, requiring it to be active and its parent screen
			// topmost.
			DungeonConfirmationDialogBhv dialog = activeDialog;
			if (!IsCurrentTopMostScreen(dialog, true))
			{
				return false;
			}

			if (invokeImmediateActionMethod == null)
			{
				WarnOwnerUnknown(Constants.OpenNextMapConfirmationInvokeMethodUnavailable);
				return false;
			}

			try
			{
				// Exceptions from the reflected call, including ones thrown inside
				// FireImmediateAction, are caught, logged, announced as unavailable data and
				// reported as false.
				invokeImmediateActionMethod.Invoke(dialog, new object[] { Constants.OpenNextMapConfirmationImmediateActionName, delegateValues });
				ModLog.LogLabeled(AssetPathLabel.GetLocalizedLabel(ModConfig.InnGamepadXBinding), Constants.OpenNextMapConfirmationInvoked + actionTitle);
				return true;
			}
			catch (Exception ex)
			{
				ModLog.LogError2(string.Format(Constants.OpenNextMapConfirmationInvokeFailedExceptionFormat, actionTitle, ex));
				ScreenReaderService.Say(Loc.Get(Constants.OpenNextMapConfirmationFocusedButtonDataUnavailable));
				return false;
			}
		}

		private static bool IsCurrentTopMostScreen(DungeonConfirmationDialogBhv dialog, bool requireActiveDialog)
		{
			// The dialog must be the same instance as the remembered one and active in the
			// hierarchy.
			if (dialog == null ||
				!ReferenceEquals(dialog, activeDialog) ||
				dialog.gameObject == null ||
				!dialog.gameObject.activeInHierarchy)
			{
				return false;
			}

			if (!requireActiveDialog)
			{
				return true;
			}

			// The stricter form also needs the ScreenStackBhv singleton and compares its topmost
			// screen object with the dialog's parent screen object. Another screen pushed on top
			// therefore blocks announcements and input.
			if (parentScreen == null ||
				!SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false))
			{
				return false;
			}

			ScreenStackBhv.ScreenOrderItem topMostScreen = SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostScreenInstance();
			return topMostScreen != null && topMostScreen.m_screenObj == parentScreen.gameObject;
		}

		private static bool ShouldReadFocusableButtons()
		{
			return SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false) &&
				InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.Gamepad;
		}

		/// <summary>
		/// True when child is the parent's own transform or anywhere under it; null on either side
		/// gives false.
		/// </summary>
		private static bool IsSameOrChild(Transform child, GameObject parent)
		{
			return child != null &&
				parent != null &&
				(child == parent.transform || child.IsChildOf(parent.transform));
		}

		private static string LocalizedValueOrEmpty(string key)
		{
			// Blank keys and a missing Localization singleton both give an empty string instead of
			// calling GetString.
			return string.IsNullOrWhiteSpace(key) ||
				!Singleton<Localization>.HasInstance()
				? string.Empty
				: Singleton<Localization>.Instance.GetString(key, true);
		}

		private static T GetFieldValue<T>(FieldInfo field, object owner, string fieldName) where T : class
		{
			if (field == null)
			{
				WarnOpenNextMapConfirmationUnsupported(Constants.OpenNextMapConfirmationMissingField + fieldName);
				return null;
			}

			try
			{
				// The as cast turns a value of the wrong type into null, which is logged as a
				// missing value, the same as an unset field.
				T value = field.GetValue(owner) as T;
				if (value == null)
				{
					WarnOpenNextMapConfirmationUnsupported(Constants.OpenNextMapConfirmationMissingValue + fieldName);
				}

				return value;
			}
			catch (Exception ex)
			{
				// Reflection errors are logged and read as null, leaving the caller's null checks
				// to stop the flow.
				ModLog.LogError2(string.Format(Constants.OpenNextMapConfirmationFieldReadFailedExceptionFormat, fieldName, ex));
				return null;
			}
		}

		private static void WarnOwnerUnknown(string reason)
		{
			// Each reason is logged, but only the first one after ResetState is also spoken, so
			// this method speaks at most one unavailable message per dialog.
			WarnOpenNextMapConfirmationUnsupported(reason);
			if (ownerUnknownWarningLogged)
			{
				return;
			}

			ownerUnknownWarningLogged = true;
			ScreenReaderService.Say(Loc.Get(Constants.OpenNextMapConfirmationFocusedButtonDataUnavailable));
		}

		private static void WarnOpenNextMapConfirmationUnsupported(string reason)
		{
			ModLog.LogError2(Constants.OpenNextMapConfirmationUnsupported + reason);
		}

		private static void ResetState()
		{
			// Resetting ownerUnknownWarningLogged lets the next dialog speak its first failure
			// again.
			activeDialog = null;
			parentScreen = null;
			claimedLootParent = null;
			upcomingLootParent = null;
			continueButtonObject = null;
			declineButtonObject = null;
			ownerUnknownWarningLogged = false;
		}
	}
}
