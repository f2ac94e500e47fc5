/*
 * Builds the spoken text for a selected object that sits inside a purchase button on an active
 * Stage Coach panel. BuildSpeech finds the nearest button and panel above the object and reads
 * three values from their DataContextBhv components through reflected fields. It passes them in
 * order to CharacterSheetTargetSpeech.Build: the panel's purchase status, the panel value for the
 * button's upgrade kind, and the button's own status. A missing piece becomes an empty string
 * rather than an error. A null object, or one outside such a button, yields an empty result.
 */
using App.Text;
using Assets.Code.Data;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.UI;
using Assets.Code.UI.Screens;
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using Diagnostics;
using Dd2Accessibility.Text;
using Dd2Accessibility.UI;
using HarmonyLib;
using UnityEngine;

namespace AccessibilityAnnouncements
{
    internal static class StageCoachSpeech
    {
        /// <summary>
        /// Reflection handles are resolved once. A null handle makes GetField log a warning and
        /// return null on every read.
        /// </summary>
        private static readonly FieldInfo _buttonSourceField = AccessTools.Field(
            typeof(RunValueTransactionButtonBhv), StringTable.SourceFieldName());
        private static readonly FieldInfo _buttonDataContextField = AccessTools.Field(
            typeof(RunValueTransactionButtonBhv), StringTable.CachedText134());
        private static readonly FieldInfo _panelDataContextField = AccessTools.Field(
            typeof(StageCoachConfigUiBhv), StringTable.CachedText134());
        private static readonly FieldInfo _dataValuesField = AccessTools.Field(typeof(DataContextBhv), StringTable.CachedText246());

        public static string BuildSpeech(GameObject gameObject)
        {
            if (gameObject == null)
            {
                return string.Empty;
            }

            // Both lookups include inactive parents, which is why the panel's activeInHierarchy is
            // checked separately below.
            RunValueTransactionButtonBhv button = gameObject.GetComponentInParent<RunValueTransactionButtonBhv>(true);
            StageCoachConfigUiBhv panel = gameObject.GetComponentInParent<StageCoachConfigUiBhv>(true);

            if (button == null || panel == null || !panel.gameObject.activeInHierarchy)
            {
                return string.Empty;
            }

            DataContextBhv panelContext = GetPanelDataContext(panel);
            DataContextBhv buttonContext = GetButtonDataContext(button);

            // The order is fixed as purchase status, upgrade value, button status. Each missing
            // value is passed as an empty string in its own position.
            return CharacterSheetTargetSpeech.Build(new string[]
            {
                GetPanelValue(panelContext, StringTable.PurchaseStatusKey()),
                GetPanelValue(panelContext, GetUpgradeKey(button)),
                GetPanelValue(buttonContext, StringTable.ButtonStatusKey())
            });
        }

        /// <summary>
        /// Maps the button's run value type to a panel key: STAGE_COACH_ARMOR and
        /// STAGE_COACH_WHEELS each get their own key. Any other type, or a missing source or
        /// definition, gives an empty key, which GetPanelValue turns into an empty value without a
        /// lookup.
        /// </summary>
        private static string GetUpgradeKey(RunValueTransactionButtonBhv button)
        {
            SourceDefinition<RunValueTransactionDefinition> source = GetButtonSource(button);

            if (source == null || source.Definition == null)
            {
                return string.Empty;
            }

            if (source.Definition.m_RunValueType == RunValueType.STAGE_COACH_ARMOR)
            {
                return StringTable.ArmorUpgradeKey();
            }

            if (source.Definition.m_RunValueType == RunValueType.STAGE_COACH_WHEELS)
            {
                return StringTable.WheelsUpgradeKey();
            }

            return string.Empty;
        }

        private static SourceDefinition<RunValueTransactionDefinition> GetButtonSource(
            RunValueTransactionButtonBhv button)
        {
            // The field value is cast with as, so a value of another type becomes null, just as a
            // missing field does.
            return GetField(_buttonSourceField, button, StringTable.SourceFieldLabel())
                as SourceDefinition<RunValueTransactionDefinition>;
        }

        private static DataContextBhv GetButtonDataContext(RunValueTransactionButtonBhv button)
        {
            return GetField(_buttonDataContextField, button, StringTable.ButtonDataContextFieldLabel())
                as DataContextBhv;
        }

        private static DataContextBhv GetPanelDataContext(StageCoachConfigUiBhv panel)
        {
            return GetField(_panelDataContextField, panel, StringTable.DataContextFieldLabel())
                as DataContextBhv;
        }

        /// <summary>
        /// Serves both the panel and the button contexts despite its name. A whitespace key returns
        /// at once; otherwise INT values use the current culture, FLOAT values the format string
        /// from StringTable, and everything else the sanitized string value.
        /// </summary>
        private static string GetPanelValue(DataContextBhv dataContext, string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return string.Empty;
            }

            IReadDataContextValue value = GetValue(dataContext, key);

            if (value == null)
            {
                return string.Empty;
            }

            if (value.CurrentDataType == DataContextValue.DataType.INT)
            {
                return value.IntValue.ToString(CultureInfo.CurrentCulture);
            }

            if (value.CurrentDataType == DataContextValue.DataType.FLOAT)
            {
                return value.FloatValue.ToString(StringTable.Text466(), CultureInfo.CurrentCulture);
            }

            return TextSanitizer.ForLog(value.StringValue);
        }

        private static IReadDataContextValue GetValue(DataContextBhv dataContext, string key)
        {
            if (dataContext == null)
            {
                return null;
            }

            // Values are enumerated as a plain IEnumerable. Entries of other types are skipped,
            // the first key match wins, and no match returns null.
            IEnumerable values = GetField(_dataValuesField, dataContext, StringTable.CachedText224()) as IEnumerable;

            if (values == null)
            {
                ModLog.LogWarning2(StringTable.SpeechDataValuesMissingText() + key + StringTable.CachedText128());

                return null;
            }

            foreach (object rawValue in values)
            {
                if (rawValue is IReadDataContextValue value && value.Key == key)
                {
                    return value;
                }
            }

            return null;
        }

        /// <summary>
        /// Has the same contract as the field reader in StageCoachFocusHelper: a missing FieldInfo
        /// warns, a null instance returns null quietly, and read exceptions are logged. Callers
        /// therefore only check for null.
        /// </summary>
        private static object GetField(FieldInfo field, object instance, string fieldName)
        {
            if (field == null)
            {
                ModLog.LogWarning2(StringTable.SpeechFieldMissingText() + fieldName);

                return null;
            }

            if (instance == null)
            {
                return null;
            }

            try
            {
                return field.GetValue(instance);
            }
            catch (Exception ex)
            {
                ModLog.LogError2(string.Format(StringTable.SpeechFieldReadFailedFormat(), fieldName, ex));

                return null;
            }
        }
    }
}
