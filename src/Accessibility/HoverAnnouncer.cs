/*
 * Speaks torch progress when a stage coach torch element is hovered. Register and Unregister keep
 * a map from each torch element's hover-state instance ID to the element, reading the hover state
 * from a private field by reflection. Announce looks up the hovered state in that map and reads
 * four keyed values from the element's private data context list. It then speaks the required
 * count, the current count, and the optional current and next map names. Lookups that fail are
 * logged and replaced by a spoken unavailable message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using Assets.Code.Data;
using Assets.Code.UI;
using Diagnostics;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using HarmonyLib;

namespace Accessibility
{
	internal static class HoverAnnouncer
	{
		private static readonly FieldInfo torchUiDataContextField =
			AccessTools.Field(typeof(StageCoachTorchUiBhv), "m_dataContext");

		private static readonly FieldInfo torchUiHoverStateField =
			AccessTools.Field(typeof(StageCoachTorchUiBhv), "m_uiHoverState");

		private static readonly FieldInfo dataContextValuesField =
			AccessTools.Field(typeof(DataContextBhv), "m_readDataContextValues");

		/// <summary>
		/// Keyed by GetInstanceID of the hover state, so Announce can find the torch element from
		/// the hover event alone. Registering the same hover state again replaces the earlier
		/// entry.
		/// </summary>
		private static readonly Dictionary<int, StageCoachTorchUiBhv> stateToTorchUi =
			new Dictionary<int, StageCoachTorchUiBhv>();

		public static void Register(StageCoachTorchUiBhv torchUi)
		{
			// A torch element without a readable hover state is never registered, so its hovers
			// later reach AnnounceMissingTorchUi.
			UIHoverStateBhv state = GetHoverState(torchUi);
			if (state == null)
			{
				ModLog.LogWarning2(LogTags.Confirmation + " StageCoachTorchUiBhv had no hover state to identify it.");
				return;
			}

			stateToTorchUi[state.GetInstanceID()] = torchUi;
		}

		public static void Unregister(StageCoachTorchUiBhv torchUi)
		{
			UIHoverStateBhv state = GetHoverState(torchUi);
			if (state != null)
			{
				stateToTorchUi.Remove(state.GetInstanceID());
			}
		}

		public static void Announce(UIHoverStateBhv hoverState)
		{
			if (hoverState == null)
			{
				return;
			}

			StageCoachTorchUiBhv torchUi;
			// A missing entry and a destroyed element, which compares equal to null under Unity's
			// equality, both lead to the unavailable message.
			if (!stateToTorchUi.TryGetValue(hoverState.GetInstanceID(), out torchUi) || torchUi == null)
			{
				AnnounceMissingTorchUi(hoverState);
				return;
			}

			DataContextBhv dataContext = GetDataContext(torchUi);
			string currentTorchCount = ReadDataContextValue(dataContext, Dd2Accessibility.Constants.TorchCount);
			string requiredTorchCount = ReadDataContextValue(dataContext, Dd2Accessibility.Constants.TorchCountRequired);
			string currentMap = ReadDataContextValue(dataContext, Dd2Accessibility.Constants.TownName);
			string nextMap = ReadDataContextValue(dataContext, Dd2Accessibility.Constants.NextTownName);

			// The two counts are required. The map names are optional and are left out when blank.
			if (string.IsNullOrWhiteSpace(currentTorchCount) || string.IsNullOrWhiteSpace(requiredTorchCount))
			{
				AnnounceTorchUnavailable(currentTorchCount, requiredTorchCount);
				return;
			}

			List<string> parts = new List<string>();
			// The required count is spoken first, then the current count through the progress
			// text. For example, required 5 and current 3 give the string 5 followed by the
			// progress text built from 3, joined with the Space constant.
			parts.Add(requiredTorchCount);
			parts.Add(Loc.Get(Dd2Accessibility.Constants.TorchCountProgress, currentTorchCount));
			if (!string.IsNullOrWhiteSpace(currentMap))
			{
				parts.Add(Loc.Get(Dd2Accessibility.Constants.CurrentMap, currentMap));
			}
			if (!string.IsNullOrWhiteSpace(nextMap))
			{
				parts.Add(Loc.Get(Dd2Accessibility.Constants.NextMap, nextMap));
			}

			ScreenReaderService.Say(string.Join(Dd2Accessibility.Constants.Space, parts.ToArray()));
		}

		private static DataContextBhv GetDataContext(StageCoachTorchUiBhv torchUi)
		{
			return SafeFieldValue(torchUiDataContextField, torchUi, Dd2Accessibility.Constants.DataContextField) as DataContextBhv;
		}

		private static UIHoverStateBhv GetHoverState(StageCoachTorchUiBhv torchUi)
		{
			return SafeFieldValue(torchUiHoverStateField, torchUi, Dd2Accessibility.Constants.HoverStateField) as UIHoverStateBhv;
		}

		private static string ReadDataContextValue(DataContextBhv dataContext, string key)
		{
			IReadDataContextValue value = FindDataContextValue(dataContext, key);
			if (value == null)
			{
				return string.Empty;
			}

			// Integers use the current culture and floats use the FloatPrecision format. Every
			// other type falls back to StringValue passed through TextSanitizer.ForLog.
			if (value.CurrentDataType == DataContextValue.DataType.Integer)
			{
				return value.IntValue.ToString(CultureInfo.CurrentCulture);
			}
			if (value.CurrentDataType == DataContextValue.DataType.Float)
			{
				return value.FloatValue.ToString(Dd2Accessibility.Constants.FloatPrecision, CultureInfo.CurrentCulture);
			}
			return TextSanitizer.ForLog(value.StringValue);
		}

		private static IReadDataContextValue FindDataContextValue(DataContextBhv dataContext, string key)
		{
			if (dataContext == null)
			{
				return null;
			}

			IEnumerable values =
				SafeFieldValue(dataContextValuesField, dataContext, Dd2Accessibility.Constants.DataContextValuesField) as IEnumerable;
			if (values == null)
			{
				return null;
			}

			// Linear search over the private value list. The first entry whose Key equals the key
			// wins, and entries not implementing IReadDataContextValue are skipped.
			foreach (object value in values)
			{
				IReadDataContextValue dataValue = value as IReadDataContextValue;
				if (dataValue != null && dataValue.Key == key)
				{
					return dataValue;
				}
			}

			return null;
		}

		private static object SafeFieldValue(FieldInfo field, object owner, string fieldName)
		{
			// A missing field handle is logged and a null owner returns null silently. Read errors
			// are logged and returned as null.
			if (field == null)
			{
				ModLog.LogWarning2(Dd2Accessibility.Constants.MissingStageCoachTorchUiField + fieldName);
				return null;
			}
			if (owner == null)
			{
				return null;
			}

			try
			{
				return field.GetValue(owner);
			}
			catch (Exception ex)
			{
				ModLog.LogError2(string.Format(Dd2Accessibility.Constants.StageCoachTorchUiFieldReadFailedExceptionFormat, fieldName, ex));
				return null;
			}
		}

		private static void AnnounceTorchUnavailable(string currentTorchCount, string requiredTorchCount)
		{
			// The log records, as two booleans, which of the two counts was present.
			ModLog.LogWarning2(string.Format(Dd2Accessibility.Constants.TorchDataMissingCountsFormat, !string.IsNullOrWhiteSpace(currentTorchCount), !string.IsNullOrWhiteSpace(requiredTorchCount)));
			ScreenReaderService.Say(Loc.Get(Dd2Accessibility.Constants.TorchCountDataUnavailable));
		}

		private static void AnnounceMissingTorchUi(UIHoverStateBhv hoverState)
		{
			ModLog.LogWarning2(string.Format(Dd2Accessibility.Constants.TorchHoverChangedWithoutOwnerFormat, hoverState.GetInstanceID()));
			ScreenReaderService.Say(Loc.Get(Dd2Accessibility.Constants.TorchCountDataUnavailable));
		}
	}
}
