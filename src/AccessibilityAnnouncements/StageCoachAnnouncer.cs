/*
 * Speaks the stage coach's cargo, armor and wheel stats. A config screen registers through Attach,
 * which at once speaks a short armor-and-wheels summary, and clears itself through Detach.
 * TryAnnounceStageCoach then speaks a fuller focused summary while that screen is visible, or the
 * short summary while driving with no other UI up. Both summaries come from BuildStatSnapshot. It
 * prefers values read by reflection from the screen's data context and falls back to run values
 * from GameTypeMgr and localized format strings. A blank required value makes the summary empty;
 * the caller then logs a warning and speaks a generic message instead of partial speech.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using App.Text;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Locale;
using Assets.Code.Math;
using Assets.Code.Rules;
using Assets.Code.Run;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using AltarAccessibility;
using Diagnostics;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using HarmonyLib;

namespace AccessibilityAnnouncements
{
    internal static class StageCoachAnnouncer
    {
        /// <summary>
        /// Holds only the most recently attached screen, and a newer Attach replaces it. Detach
        /// clears it only for that same instance, so a late detach from an older screen leaves the
        /// newer one registered.
        /// </summary>
        private static StageCoachConfigUiBhv? _ui;
        private static readonly FieldInfo DataContextField = AccessTools.Field(typeof(StageCoachConfigUiBhv), StringTable.CachedText134());
        /// <summary>
        /// This is the private list inside DataContextBhv. FindData scans it because values are
        /// looked up by key.
        /// </summary>
        private static readonly FieldInfo DataContextValueListField = AccessTools.Field(typeof(DataContextBhv), StringTable.CachedText246());

        public static void Attach(StageCoachConfigUiBhv? instance)
        {
            if (instance == null)
            {
                return;
            }

            _ui = instance;
            AnnounceCurrent(instance);
        }

        public static void Detach(StageCoachConfigUiBhv? instance)
        {
            if (_ui == instance)
            {
                _ui = null;
            }
        }

        /// <summary>
        /// Returns true whenever something was spoken, including the fallback message. It returns
        /// false only when no config screen is visible and the game is either not driving or
        /// showing blocking UI, so the caller can route the key elsewhere.
        /// </summary>
        public static bool TryAnnounceStageCoach()
        {
            if (HasVisibleConfig())
            {
                AnnounceFocused(_ui);
                return true;
            }

            if (GameModeMgr.CurrentMode != GameModeType.DRIVING || HasBlockingUi())
            {
                return false;
            }

            // With a null screen, GetDisplayData yields null, so every value here comes from run
            // stats and localized formats.
            string summary = BuildSummary(null);
            if (string.IsNullOrWhiteSpace(summary))
            {
                ModLog.LogWarning2(StringTable.Text3537());
                ScreenReaderService.Say(Loc.Get(StringTable.Text3538()));
                return true;
            }

            ModLog.LogNotice(StringTable.Text3539() + TextSanitizer.ForLog(summary) + StringTable.CachedText252());
            ScreenReaderService.Say(summary);
            return true;
        }

        private static void AnnounceCurrent(StageCoachConfigUiBhv instance)
        {
            string summary = BuildSummary(instance);
            if (string.IsNullOrWhiteSpace(summary))
            {
                ModLog.LogWarning2(StringTable.Text3540());
                ScreenReaderService.Say(Loc.Get(StringTable.Text3538()));
                return;
            }

            // The screen's transform path is logged with the summary, so the log shows which
            // instance was announced.
            ModLog.LogNotice(StringTable.Text3541() + TransformPaths.GetPath(instance.transform) + StringTable.CachedText251() + TextSanitizer.ForLog(summary) + StringTable.CachedText252());
            ScreenReaderService.Say(summary);
        }

        private static void AnnounceFocused(StageCoachConfigUiBhv? instance)
        {
            string summary = BuildFocusedSummary(instance);
            if (string.IsNullOrWhiteSpace(summary))
            {
                ModLog.LogWarning2(StringTable.Text3542());
                ScreenReaderService.Say(Loc.Get(StringTable.Text3538()));
                return;
            }

            ModLog.LogNotice(StringTable.Text3543() + TextSanitizer.ForLog(summary) + StringTable.CachedText252());
            ScreenReaderService.Say(summary);
        }

        /// <summary>
        /// Requires only armor and wheels. Cargo and the two descriptions are ignored, so a failed
        /// cargo fallback does not silence this summary.
        /// </summary>
        private static string BuildSummary(StageCoachConfigUiBhv? ui)
        {
            StageCoachDescriptionSet stats = BuildStatSnapshot(ui);
            if (string.IsNullOrWhiteSpace(stats.Armor) || string.IsNullOrWhiteSpace(stats.Wheels))
            {
                return string.Empty;
            }

            return Loc.Get(StringTable.Text3544(), stats.Armor, stats.Wheels);
        }

        /// <summary>
        /// Cargo, armor and wheels must all be non-blank. The two descriptions are passed even when
        /// empty, because BuildCategoryDescription can return empty text.
        /// </summary>
        private static string BuildFocusedSummary(StageCoachConfigUiBhv? ui)
        {
            StageCoachDescriptionSet stats = BuildStatSnapshot(ui);
            if (string.IsNullOrWhiteSpace(stats.Cargo) ||
                string.IsNullOrWhiteSpace(stats.Armor) ||
                string.IsNullOrWhiteSpace(stats.Wheels))
            {
                return string.Empty;
            }

            return Loc.Get(
                StringTable.Text3545(),
                stats.Cargo,
                stats.Armor,
                stats.Wheels,
                stats.ArmorDescription,
                stats.WheelDescription);
        }

        /// <summary>
        /// Cargo, armor and wheels are each taken from the screen's data context first, and are
        /// rebuilt only when that lookup gives blank text. The descriptions are always built from
        /// run stats. GetRunStats is therefore called even when armor and wheels both came from the
        /// screen.
        /// </summary>
        private static StageCoachDescriptionSet BuildStatSnapshot(StageCoachConfigUiBhv? ui)
        {
            DataContextBhv? displayData = GetDisplayData(ui);
            string cargo = GetDisplayValue(displayData, StringTable.Text3546());
            string armor = GetDisplayValue(displayData, StringTable.Text3529());
            string wheels = GetDisplayValue(displayData, StringTable.Text3530());

            if (string.IsNullOrWhiteSpace(cargo))
            {
                cargo = GetBaseCargoText();
            }

            StageCoachStats runStats = GetRunStats();

            if (string.IsNullOrWhiteSpace(armor))
            {
                armor = BuildStatText(StringTable.Text3547(), runStats.Armor, runStats.ArmorMax);
            }

            if (string.IsNullOrWhiteSpace(wheels))
            {
                wheels = BuildStatText(StringTable.Text3548(), runStats.Wheels, runStats.WheelsMax);
            }

            string armorDescription = BuildCategoryDescription(StringTable.Text3549(), runStats.Armor, runStats.ArmorMax);
            string wheelDescription = BuildCategoryDescription(StringTable.Text3550(), runStats.Wheels, runStats.WheelsMax);
            return new StageCoachDescriptionSet(cargo, armor, wheels, armorDescription, wheelDescription);
        }

        /// <summary>
        /// Returns Zero when no game type exists or none has started. Zero's maxima are 0, so
        /// BuildStatText gives empty text and the summaries end up empty. Current values come from
        /// RunValues and maxima from base stat values, each rounded to int.
        /// </summary>
        private static StageCoachStats GetRunStats()
        {
            if (!Singleton<GameTypeMgr>.HasInstance() || !Singleton<GameTypeMgr>.Instance.IsGameTypeStarted)
            {
                ModLog.LogWarning2(StringTable.Text3551());
                return StageCoachStats.Zero;
            }

            return new StageCoachStats(
                MathUtils.RoundToInt(Singleton<GameTypeMgr>.Instance.RunValues.GetValue(RunValueType.STAGE_COACH_ARMOR)),
                MathUtils.RoundToInt(Singleton<GameTypeMgr>.Instance.RunDataManager.GetBaseStatValue(RunStatType.STAGE_COACH_ARMOR_MAX_VALUE)),
                MathUtils.RoundToInt(Singleton<GameTypeMgr>.Instance.RunValues.GetValue(RunValueType.STAGE_COACH_WHEELS)),
                MathUtils.RoundToInt(Singleton<GameTypeMgr>.Instance.RunDataManager.GetBaseStatValue(RunStatType.STAGE_COACH_WHEELS_MAX_VALUE)));
        }

        private static string GetBaseCargoText()
        {
            if (!SingletonMonoBehaviour<RulesManager>.HasInstance())
            {
                ModLog.LogWarning2(StringTable.Text3552());
                return string.Empty;
            }

            string format = GetLocalizedText(StringTable.Text3553());
            if (string.IsNullOrWhiteSpace(format))
            {
                return string.Empty;
            }

            // The format receives one argument, the inventory rules' default size.
            var rules = RulesManager.GetRules<InventoryRules>();
            return TextSanitizer.ForLog(string.Format(CultureInfo.CurrentCulture, format, rules.m_defaultSize));
        }

        /// <summary>
        /// Example: value 3 and max 5 fill the localized template with 3 and 5, in that order. A
        /// max of 0 or less, as in StageCoachStats.Zero, returns empty text, which the summaries
        /// treat as missing.
        /// </summary>
        private static string BuildStatText(string labelId, int value, int max)
        {
            if (max <= 0)
            {
                return string.Empty;
            }

            string? format = GetLocalizedText(labelId);
            if (string.IsNullOrWhiteSpace(format))
            {
                return string.Empty;
            }

            return TextSanitizer.ForLog(string.Format(CultureInfo.CurrentCulture, format, value, max));
        }

        /// <summary>
        /// Chooses a string id by appending a suffix to the category id. Example with max 5: value
        /// 5 or more takes the first suffix, value 0 takes the second, value 2 keeps the bare id.
        /// With max 0 and value 0, the first test fails, so the second suffix is used.
        /// </summary>
        private static string BuildCategoryDescription(string categoryLabelId, int value, int max)
        {
            string categoryText = categoryLabelId;

            if (max > 0 && value >= max)
            {
                categoryText = categoryText + StringTable.Text3554();
            }
            else if (value == 0)
            {
                categoryText = categoryText + StringTable.Text3555();
            }

            return GetLocalizedText(categoryText);
        }

        private static string GetLocalizedText(string stringId)
        {
            // With no localization instance, every id resolves to empty text, and that empties the
            // summaries.
            if (!Singleton<Assets.Code.Locale.Localization>.TryGetInstance(out var localization))
            {
                ModLog.LogWarning2(StringTable.Text3556() + stringId);
                return string.Empty;
            }

            return TextSanitizer.ForLog(localization.TryGetString(stringId));
        }

        private static DataContextBhv? GetDisplayData(StageCoachConfigUiBhv? ui)
        {
            return GetFieldValue(DataContextField, ui, StringTable.Text3515()) as DataContextBhv;
        }

        /// <summary>
        /// Integers are formatted in the current culture, so 1234 may read as "1,234". Floats use a
        /// format string from the table. Any other type falls back to the sanitized string value.
        /// </summary>
        private static string GetDisplayValue(DataContextBhv? data, string key)
        {
            IReadDataContextValue? value = FindData(data, key);
            if (value == null)
            {
                return string.Empty;
            }

            if (value.CurrentDataType == DataContextValue.DataType.INTEGER)
            {
                return value.IntValue.ToString(CultureInfo.CurrentCulture);
            }

            if (value.CurrentDataType == DataContextValue.DataType.FLOAT)
            {
                return value.FloatValue.ToString(StringTable.Text466(), CultureInfo.CurrentCulture);
            }

            return TextSanitizer.ForLog(value.StringValue);
        }

        /// <summary>
        /// Linear scan in list order: the first entry with a matching key wins, so duplicate keys
        /// after it are never read. Returns null for null data, an unreadable list or no match.
        /// </summary>
        private static IReadDataContextValue? FindData(DataContextBhv? data, string key)
        {
            if (data == null)
            {
                return null;
            }

            if (!(GetFieldValue(DataContextValueListField, data, StringTable.CachedText224()) is IEnumerable values))
            {
                ModLog.LogWarning2(StringTable.Text3557() + key + StringTable.CachedText128());
                return null;
            }

            foreach (object? item in values)
            {
                if (item is IReadDataContextValue value && value.Key == key)
                {
                    return value;
                }
            }

            return null;
        }

        /// <summary>
        /// Every reflection read in this class goes through here. A missing field logs a warning
        /// with the label, a null instance returns null silently, and an exception is logged as an
        /// error and returns null. Callers only ever see null.
        /// </summary>
        private static object? GetFieldValue(FieldInfo? field, object? instance, string label)
        {
            if (field == null)
            {
                ModLog.LogWarning2(StringTable.Text3558() + label);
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
                ModLog.LogError2(string.Format(StringTable.Text3559(), label, ex));
                return null;
            }
        }

        /// <summary>
        /// Requires all four conditions: a screen is attached, it is active in the hierarchy,
        /// CommonUiBhv exists, and that instance reports the stage coach sheet as active.
        /// </summary>
        private static bool HasVisibleConfig()
        {
            return _ui != null &&
                   _ui.gameObject.activeInHierarchy &&
                   SingletonMonoBehaviour<CommonUiBhv>.HasInstance() &&
                   SingletonMonoBehaviour<CommonUiBhv>.Instance.IsStageCoachSheetActive;
        }

        /// <summary>
        /// Any flagged overlay blocks announcements. Otherwise, any screen at all on the stack
        /// blocks them, so the driving summary is spoken only when the stack is empty. When
        /// CommonUiBhv is missing, this returns false at once and skips the stack check.
        /// </summary>
        private static bool HasBlockingUi()
        {
            if (!SingletonMonoBehaviour<CommonUiBhv>.HasInstance())
            {
                return false;
            }

            CommonUiBhv common = SingletonMonoBehaviour<CommonUiBhv>.Instance;
            if (common.IsConfirmationDialogActive ||
                common.IsPauseOverlayActive ||
                common.IsMinimapActive ||
                common.IsInventoryActive ||
                common.IsStoryScreenActive ||
                common.IsAnyStoreActive ||
                common.IsEnterNodeScreenActive ||
                common.IsTokenReferenceViewActive)
            {
                return true;
            }

            if (!SingletonMonoBehaviour<ScreenStackBhv>.HasInstance())
            {
                return false;
            }

            ScreenStackBhv screenStack = SingletonMonoBehaviour<ScreenStackBhv>.Instance;
            ScreenStackBhv.ScreenOrderItem topScreen = screenStack.GetTopMostScreenInstance();
            return topScreen != null;
        }

        /// <summary>
        /// Immutable snapshot of current and maximum armor and wheels. Zero is the snapshot used
        /// when no run is active.
        /// </summary>
        private readonly struct StageCoachStats
        {
            private readonly int _armor;
            private readonly int _armorMax;
            private readonly int _wheels;
            private readonly int _wheelsMax;
            public readonly static StageCoachStats Zero = new StageCoachStats(0, 0, 0, 0);

            public StageCoachStats(int armor, int armorMax, int wheels, int wheelsMax)
            {
                _armor = armor;
                _armorMax = armorMax;
                _wheels = wheels;
                _wheelsMax = wheelsMax;
            }

            public int Armor
            {
                get { return _armor; }
            }

            public int ArmorMax
            {
                get { return _armorMax; }
            }

            public int Wheels
            {
                get { return _wheels; }
            }

            public int WheelsMax
            {
                get { return _wheelsMax; }
            }
        }

        /// <summary>
        /// Immutable set of the display strings that BuildStatSnapshot produces. Any member may be
        /// empty, and the summary builders decide which ones are required.
        /// </summary>
        private readonly struct StageCoachDescriptionSet
        {
            private readonly string _cargo;
            private readonly string _armor;
            private readonly string _wheels;
            private readonly string _armorDescription;
            private readonly string _wheelDescription;

            public StageCoachDescriptionSet(string cargo, string armor, string wheels, string armorDescription, string wheelDescription)
            {
                _cargo = cargo;
                _armor = armor;
                _wheels = wheels;
                _armorDescription = armorDescription;
                _wheelDescription = wheelDescription;
            }

            public string Cargo
            {
                get { return _cargo; }
            }

            public string Armor
            {
                get { return _armor; }
            }

            public string Wheels
            {
                get { return _wheels; }
            }

            public string ArmorDescription
            {
                get { return _armorDescription; }
            }

            public string WheelDescription
            {
                get { return _wheelDescription; }
            }
        }
    }
}
