/*
 * Speaks the hovered kingdom map location panel (inn, biome or event) through the screen reader,
 * then makes sure UI selection sits on a usable control inside the screen. Announce runs only when
 * a location panel exists and the active input device is not a gamepad. Speech comes from the
 * event panel's data and text fields when one exists; otherwise it comes from every visible,
 * non-selectable text in the screen. Visible reward items are added in both cases, and repeated
 * text is dropped. Private game fields are read through FieldInfo handles cached in static fields,
 * and any unreadable field is logged and treated as null.
 */
using System.Collections.Generic;
using System;
using System.Reflection;
using App.Text;
using Assets.Code.Data;
using Assets.Code.Inputs;
using Assets.Code.Kingdom.UI;
using Assets.Code.UI.Items;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Dd2Accessibility.UI;
using Diagnostics;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace KingdomAccessibility
{
	internal static class KingdomMapAnnouncer
	{
		public static void Announce(UiScreenBhv screen)
		{
			// A missing screen or panel returns silently.
			if (screen == null || !tryGetLocationPanel(screen, out var inn))
			{
				return;
			}

			// By contrast, a missing input system speaks the generic prompt inside the check,
			// while gamepad input returns without speaking.
			if (!canAnnounceMouseHoverNavigation())
			{
				return;
			}

			// An event panel takes precedence. Inn and biome panels fall through to the generic
			// text scan, where inn is null when only a biome panel exists.
			var eventPanel = screen.GetComponentInChildren<ScreenKingdomMapEventPanel>(true);
			var speech = eventPanel == null ? buildInnResidentSpeech(screen.gameObject, inn) : buildEventSpeech(eventPanel);
			if (string.IsNullOrWhiteSpace(speech))
			{
				ModLog.LogWarning2($"Kingdom map OnHoveredObject found no location speech. Screen={screen.name}");
				ScreenReaderService.Say(Loc.Get("kingdom_location_prompt"));
			}
			else
			{
				ModLog.LogNotice(StringTable.zV() + screen.name + StringTable.CachedText251() + TextSanitizer.ForLog(speech) + StringTable.CachedText252());
				ScreenReaderService.Say(speech);
			}

			// Focus is checked after either speech branch, including the empty-speech prompt.
			focusLocationControl(screen, inn);
		}

		private static bool tryGetLocationPanel(UiScreenBhv screen, out ScreenKingdomMapInnPanel inn)
		{
			// Passing true also finds panels on inactive objects, so a hidden panel still counts
			// as present.
			inn = screen.GetComponentInChildren<ScreenKingdomMapInnPanel>(true);
			if (inn != null)
			{
				return true;
			}

			// For a biome or event panel this returns true with inn left null, so every later use
			// of inn must accept null.
			return screen.GetComponentInChildren<ScreenKingdomMapBiomePanel>(true) != null ||
				screen.GetComponentInChildren<ScreenKingdomMapEventPanel>(true) != null;
		}

		private static bool canAnnounceMouseHoverNavigation()
		{
			if (!SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false))
			{
				ModLog.LogWarning2("Kingdom map OnHoveredObject skipped because InputSystemBhv has no instance.");
				ScreenReaderService.Say(Loc.Get("kingdom_location_prompt"));
				return false;
			}

			// Any device other than GAMEPAD allows announcing.
			return SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.GAMEPAD;
		}

		private static string buildInnResidentSpeech(GameObject panelRoot, ScreenKingdomMapInnPanel inn)
		{
			var fragments = new List<string>();
			// Ordinal set holding each sanitized fragment already added. It is shared with
			// addVisibleRewards, so a reward description equal to a label is spoken only once.
			var seenText = new HashSet<string>(StringComparer.Ordinal);
			var panelBackButtonRoot = getPanelBackButtonRoot(inn);
			// The search includes inactive objects, so visibility is filtered here. Text under a
			// Selectable or a reward item is skipped, because rewards are described separately
			// below. The inn back button's text is skipped as well.
			foreach (var text in panelRoot.GetComponentsInChildren<TMP_Text>(true))
			{
				if (text == null || !text.gameObject.activeInHierarchy || !text.enabled || isUnselectable(text.transform) || isPanelBackButtonText(text.transform, panelBackButtonRoot))
				{
					continue;
				}

				addSpeechFragment(fragments, seenText, text.text);
			}

			// Reward descriptions come after all label text.
			addVisibleRewards(panelRoot, fragments, seenText);
			return joinSpeech(fragments);
		}

		private static string buildEventSpeech(ScreenKingdomMapEventPanel eventPanel)
		{
			var fragments = new List<string>();
			var seenText = new HashSet<string>(StringComparer.Ordinal);
			var data = eventPanel.GetComponent<DataContextBhv>();
			// Without a data context the event name and solve description are lost, but the
			// description, lore and rewards are still read.
			if (data == null)
			{
				ModLog.LogWarning2("Kingdom map event panel announcement skipped because no data context was found.");
			}
			else
			{
				addSpeechFragment(fragments, seenText, data.GetStringValue("kingdom_event_name"));
			}

			// The `as` casts yield null when reflection fails, and the TMP_Text overload ignores
			// null.
			addSpeechFragment(fragments, seenText, getFieldValue(eventDescriptionField, eventPanel, "m_txt_hovered_event_description") as TMP_Text);
			addSpeechFragment(fragments, seenText, getFieldValue(eventLoreField, eventPanel, "m_txt_hovered_event_lore") as TMP_Text);
			if (data != null)
			{
				addSpeechFragment(fragments, seenText, data.GetStringValue("kingdom_event_solve_description"));
			}

			addVisibleRewards(eventPanel.gameObject, fragments, seenText);
			return joinSpeech(fragments);
		}

		private static void addSpeechFragment(List<string> fragments, HashSet<string> seenText, TMP_Text text)
		{
			// Hidden or disabled text fields are not spoken, even when the reflected reference
			// exists.
			if (text == null || !text.gameObject.activeInHierarchy || !text.enabled)
			{
				return;
			}

			addSpeechFragment(fragments, seenText, text.text);
		}

		private static void addVisibleRewards(GameObject panelRoot, List<string> fragments, HashSet<string> seenText)
		{
			foreach (var rewardItem in panelRoot.GetComponentsInChildren<UninteractableRewardItemBhv>(true))
			{
				// The search includes inactive rewards, so they are filtered here.
				if (rewardItem == null || !rewardItem.gameObject.activeInHierarchy)
				{
					continue;
				}

				addSpeechFragment(fragments, seenText, LootItemSpeech.DescribeItem(rewardItem.Item, false));
			}
		}

		private static string joinSpeech(List<string> fragments)
		{
			return KingdomMapCellSpeechContent.Build(fragments, null);
		}

		private static Transform getPanelBackButtonRoot(ScreenKingdomMapInnPanel panel)
		{
			// With no panel, or while the panel blocks closing, no back-button subtree is excluded
			// and its text can be spoken.
			if (panel == null || panel.IsBlockingCloseAction)
			{
				return null;
			}

			var button = getFieldValue(innBackButtonField, panel, "m_guestback_openpanel") as Component;
			return button == null ? null : button.transform;
		}

		private static bool isPanelBackButtonText(Transform text, Transform backButtonRoot)
		{
			// Matches the back button itself or any descendant of it.
			return backButtonRoot != null &&
				text != null &&
				(text == backButtonRoot || text.IsChildOf(backButtonRoot));
		}

		private static bool isUnselectable(Transform transformInPanel)
		{
			// GetComponentInParent checks the object itself and all ancestors, including inactive
			// ones. Any text inside a control or a reward item therefore counts as unselectable
			// here.
			return transformInPanel.GetComponentInParent<Selectable>(true) != null ||
				transformInPanel.GetComponentInParent<UninteractableRewardItemBhv>(true) != null;
		}

		private static void addSpeechFragment(List<string> fragments, HashSet<string> seenText, string value)
		{
			var sanitized = TextSanitizer.ForLog(value);
			// seenText.Add returns false for a repeat, so only the first occurrence is kept and
			// order of first appearance is preserved.
			if (!string.IsNullOrWhiteSpace(sanitized) && seenText.Add(sanitized))
			{
				fragments.Add(sanitized);
			}
		}

		private static void focusLocationControl(UiScreenBhv screen, ScreenKingdomMapInnPanel panel)
		{
			if (EventSystem.current == null)
			{
				// No EventSystem means nothing can be selected; the failure is logged and the
				// generic prompt is spoken.
				reportFocusFailure(screen, StringTable.Text590());
				return;
			}

			var currentObject = EventSystem.current.currentSelectedGameObject;
			// A current selection inside this screen that is still focusable is left alone.
			if (isObjectInScreen(currentObject, screen))
			{
				ModLog.LogNotice($"Kingdom map focus already valid. Screen={screen.name}");
				return;
			}

			if (panel != null)
			{
				// SelectFirstObject is tried only for an inn panel, and its result is re-checked
				// because it may select something outside the screen or nothing at all.
				panel.SelectFirstObject();
				currentObject = EventSystem.current.currentSelectedGameObject;
				if (isObjectInScreen(currentObject, screen))
				{
					ModLog.LogNotice($"Kingdom map focus restored by panel fallback. Screen={screen.name}");
					return;
				}
			}

			// Fallback order is the screen's SelectObject field first, then a single close or
			// selectable button.
			var target = getObviousLocationControl(screen);
			if (target == null)
			{
				target = getOnlyLocationPanelControl(screen, panel);
			}
			if (target == null)
			{
				reportFocusFailure(screen, "Kingdom map focus restoration found no safe target.");
				return;
			}

			EventSystem.current.SetSelectedGameObject(target);
			ModLog.LogNotice($"Kingdom map focus restored. Screen={screen.name} Target={target.name}");
		}

		private static GameObject getObviousLocationControl(UiScreenBhv screen)
		{
			// SelectObject is read through reflection, and a null or non-GameObject value ends
			// this path.
			var target = getFieldValue(selectObjectField, screen, nameof(UiScreenBhv.SelectObject)) as GameObject;
			if (target == null)
			{
				ModLog.LogNotice($"Kingdom map focus restoration could not read {nameof(UiScreenBhv.SelectObject)}. Screen={screen.name}");
				return null;
			}

			// Takes the first ISelectHandler on the target or its children, and uses it only if it
			// passes isFocusableControl.
			var selectable = target.GetComponentInChildren<ISelectHandler>(true) as Component;
			return selectable != null && isFocusableControl(selectable.gameObject) ? selectable.gameObject : null;
		}

		private static GameObject getOnlyLocationPanelControl(UiScreenBhv screen, ScreenKingdomMapInnPanel panel)
		{
			// With an inn panel only its close button is considered; if that button is not
			// selectable, null is returned without trying the other cases.
			if (panel != null)
			{
				var closeButton = getFieldValue(innCloseButtonField, panel, "m_btn_close") as Button;
				return isSelectableButton(closeButton) ? closeButton.gameObject : null;
			}

			var eventPanel = screen.GetComponentInChildren<ScreenKingdomMapEventPanel>(true);
			if (eventPanel != null)
			{
				var closeButton = getFieldValue(eventCloseButtonField, eventPanel, "m_btn_close") as Button;
				return isSelectableButton(closeButton) ? closeButton.gameObject : null;
			}

			// Generic case: exactly one selectable button is needed. For buttons [A inactive, B
			// usable, C usable], A is skipped, B is stored, and C triggers the warning and returns
			// null. With zero usable buttons the result is also null.
			var buttons = screen.GetComponentsInChildren<Button>(true);
			Button selectedButton = null;
			for (var i = 0; i < buttons.Length; i++)
			{
				if (!isSelectableButton(buttons[i]))
				{
					continue;
				}

				if (selectedButton != null)
				{
					ModLog.LogWarning2($"Kingdom map focus restoration found multiple selectable buttons and no documented close button. Screen={screen.name}");
					return null;
				}

				selectedButton = buttons[i];
			}

			return selectedButton == null ? null : selectedButton.gameObject;
		}

		private static bool isObjectInScreen(GameObject target, UiScreenBhv screen)
		{
			// IsChildOf is also true for the screen's own transform.
			return target != null &&
				target.transform.IsChildOf(screen.transform) &&
				isFocusableControl(target);
		}

		private static bool isFocusableControl(GameObject target)
		{
			if (target == null || !target.activeInHierarchy)
			{
				return false;
			}

			// Uses the nearest Selectable in the object or its ancestors, otherwise one in its
			// children. An object with no Selectable at all counts as focusable.
			var selectable = target.GetComponentInParent<Selectable>(true) ??
				target.GetComponentInChildren<Selectable>(true);
			return selectable == null || isSelectableButton(selectable);
		}

		private static bool isSelectableButton(Selectable button)
		{
			// A button must be active in the hierarchy, enabled and interactable.
			return button != null && button.gameObject.activeInHierarchy && button.enabled && button.IsInteractable();
		}

		private static object getFieldValue(FieldInfo field, object owner, string label)
		{
			// A null field means AccessTools.Field found no such member when the type initialized.
			if (field == null)
			{
				ModLog.LogWarning2($"Kingdom map location speech could not find DD2 field. Field={label}");
				return null;
			}

			if (owner == null)
			{
				ModLog.LogWarning2($"Kingdom map location speech could not read from a null owner. Field={label}");
				return null;
			}

			try
			{
				return field.GetValue(owner);
			}
			catch (Exception ex)
			{
				ModLog.LogWarning2($"Kingdom map location speech failed to read field. Field={label}, Error={ex.Message}");
				return null;
			}
		}

		private static void reportFocusFailure(UiScreenBhv screen, string reason)
		{
			// Logs the screen name (or the StringTable placeholder for null) with the reason, then
			// speaks the generic location prompt.
			ModLog.LogWarning2(StringTable.aAE() + (screen == null ? StringTable.CachedText289() : screen.name) + StringTable.iu() + reason);
			ScreenReaderService.Say(Loc.Get("kingdom_location_prompt"));
		}

		/// <summary>
		/// Resolved once when the type initializes; a null handle is handled by getFieldValue on
		/// every read.
		/// </summary>
		private static readonly FieldInfo selectObjectField = AccessTools.Field(typeof(UiScreenBhv), nameof(UiScreenBhv.SelectObject));
		private static readonly FieldInfo innCloseButtonField = AccessTools.Field(typeof(ScreenKingdomMapInnPanel), "m_btn_close");
		private static readonly FieldInfo innBackButtonField = AccessTools.Field(typeof(ScreenKingdomMapInnPanel), "m_guestback_openpanel");
		private static readonly FieldInfo eventCloseButtonField = AccessTools.Field(typeof(ScreenKingdomMapEventPanel), "m_btn_close");
		private static readonly FieldInfo eventDescriptionField = AccessTools.Field(typeof(ScreenKingdomMapEventPanel), "m_txt_hovered_event_description");
		private static readonly FieldInfo eventLoreField = AccessTools.Field(typeof(ScreenKingdomMapEventPanel), "m_txt_hovered_event_lore");
	}
}
