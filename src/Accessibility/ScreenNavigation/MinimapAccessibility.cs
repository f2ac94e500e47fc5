/*
 * Speaks minimap information to the screen reader and blocks vehicle driving while the minimap is
 * up. MinimapSpeech reads the minimap manager's private biome-label context and current tooltip
 * icon by reflection. It turns the icon into a name through a chain of localization fallbacks and
 * remembers the last icon, so node announcements fire only when the marker changes.
 * VehicleDriveGuard attaches one shared can-drive delegate to the map's vehicle while the minimap
 * is showing. That delegate refuses driving whenever the common UI reports the minimap active, and
 * Release detaches it.
 */
using System;
using System.Reflection;
using Assets.Code.Data;
using Assets.Code.Map.Generation;
using Assets.Code.Map.Minimap;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils;
using Dd2Accessibility;
using Dd2Accessibility.Services;
using Dd2Accessibility.Text;
using Dd2Accessibility.UI;
using Diagnostics;
using HarmonyLib;
using UnityEngine;

namespace Accessibility.ScreenNavigation
{
    /// <summary>
    /// Both announce methods share lastTooltip, so opening the minimap sets the baseline that
    /// AnnounceCurrentNode compares against.
    /// </summary>
    internal static class MinimapSpeech
    {
        private const string MinimapLabelObjectName = "biome_label";
        private static readonly FieldInfo BiomeLabelField =
            AccessTools.Field(typeof(MinimapMgrBhv), Strings.MinimapAccessibility.FieldBiomeLabel);

        private static readonly FieldInfo CurrentTooltipField =
            AccessTools.Field(typeof(MinimapMgrBhv), Strings.MinimapAccessibility.FieldCurrentTooltip);

        /// <summary>
        /// The last marker icon seen, compared by reference, so two null reads in a row also count
        /// as unchanged.
        /// </summary>
        private static MinimapIcon? lastTooltip;

        /// <summary>
        /// Speaks the biome label together with the marker name; a hidden minimap is only logged.
        /// When the name came from a fallback it is the biome label again, so it is left out of the
        /// speech to avoid saying it twice. Empty speech becomes the generic unavailable message.
        /// </summary>
        public static void AnnounceOpened(MinimapMgrBhv? minimap)
        {
            if (minimap == null)
            {
                ModLog.LogWarning2(Strings.MinimapAccessibility.FormatMissing);
                ScreenReaderService.Say(MinimapSpeechContent.FormatUnavailable());
                return;
            }

            if (!minimap.IsShowing)
            {
                ModLog.LogNotice(Strings.MinimapAccessibility.FormatNotShowing);
                return;
            }

            string biomeLabel = ReadBiomeLabel(minimap);
            string markerName = GetMarkerName(minimap, out MinimapIcon? marker, out bool usedFallback);
            string spokenName = usedFallback ? string.Empty : markerName;
            string speech = MinimapSpeechContent.FormatOpened(biomeLabel, spokenName);

            // Stored before speaking, so the first AnnounceCurrentNode after opening stays silent
            // for the same marker.
            lastTooltip = marker;

            if (string.IsNullOrWhiteSpace(speech))
            {
                speech = MinimapSpeechContent.FormatUnavailable();
            }

            ModLog.LogNotice(
                string.Format(
                    Strings.MinimapAccessibility.FormatOpenedDetail,
                    TextSanitizer.ForLog(biomeLabel),
                    TextSanitizer.ForLog(markerName),
                    usedFallback,
                    TextSanitizer.ForLog(speech)));
            ScreenReaderService.Say(speech);
        }

        /// <summary>
        /// Speaks the marker only when it differs from the last one seen. Unlike AnnounceOpened, a
        /// fallback name is spoken as it is.
        /// </summary>
        public static void AnnounceCurrentNode(MinimapMgrBhv? minimap)
        {
            if (minimap == null)
            {
                ModLog.LogWarning2(Strings.MinimapAccessibility.NodeFormatMissing);
                return;
            }

            if (!minimap.IsShowing)
            {
                ModLog.LogNotice(Strings.MinimapAccessibility.NodeFormatNotShowing);
                return;
            }

            string markerName = GetMarkerName(minimap, out MinimapIcon? marker, out bool usedFallback);
            if (ReferenceEquals(marker, lastTooltip))
            {
                ModLog.LogNotice(Strings.MinimapAccessibility.NodeFormatUnchanged);
                return;
            }

            // Updated before the empty-name checks, so a marker that yields no speech is not
            // retried until the marker changes.
            lastTooltip = marker;

            string spokenName = TextSanitizer.ForLog(markerName).Trim();
            if (string.IsNullOrWhiteSpace(spokenName))
            {
                ModLog.LogWarning2(Strings.MinimapAccessibility.NodeFormatNoTokens);
                return;
            }

            string speech = MinimapSpeechContent.FormatCurrentNode(spokenName);
            if (string.IsNullOrWhiteSpace(speech))
            {
                ModLog.LogWarning2(Strings.MinimapAccessibility.NodeFormatNoSpeech);
                return;
            }

            ModLog.LogNotice(
                string.Format(
                    Strings.MinimapAccessibility.NodeFormatAnnounce,
                    spokenName,
                    usedFallback,
                    TextSanitizer.ForLog(speech)));
            ScreenReaderService.Say(speech);
        }

        /// <summary>
        /// Reads the location-data string from the label's data context. Returns empty when the
        /// field, the minimap object or the context is unavailable.
        /// </summary>
        private static string ReadBiomeLabel(MinimapMgrBhv minimap)
        {
            DataContextBhv? context = GetField<DataContextBhv>(
                BiomeLabelField,
                minimap,
                Strings.MinimapAccessibility.FieldBiomeLabel);
            if (context == null)
            {
                return string.Empty;
            }

            return TextSanitizer.ForLog(context.GetStringValue(Strings.MinimapAccessibility.DataContextKeyLocationData));
        }

        /// <summary>
        /// Resolves the marker name through a chain of fallbacks. No icon gives empty with
        /// usedFallback false, and a node type without a tooltip key gives the biome label.
        /// Otherwise the key, extended by the subtype when present, is localized. If that fails,
        /// the road indicator is tried, then the boss name, then the biome label. usedFallback is
        /// true only for the biome-label results.
        /// </summary>
        private static string GetMarkerName(
            MinimapMgrBhv minimap,
            out MinimapIcon? icon,
            out bool usedFallback)
        {
            icon = GetField<MinimapIcon>(
                CurrentTooltipField,
                minimap,
                Strings.MinimapAccessibility.FieldCurrentTooltip);
            usedFallback = false;

            if (icon == null)
            {
                ModLog.LogWarning2(Strings.MinimapAccessibility.MarkerIconUnavailable);
                return string.Empty;
            }

            NodeType nodeType = icon.GetNodeType();
            if (nodeType == null || string.IsNullOrWhiteSpace(nodeType.m_minimapIconTooltipLocKey))
            {
                ModLog.LogWarning2(Strings.MinimapAccessibility.IconMissingNodeKeyFallback);
                usedFallback = true;
                return ReadBiomeLabel(minimap);
            }

            string locKey = nodeType.m_minimapIconTooltipLocKey;
            string subType = icon.GetNodeSubType();
            if (!string.IsNullOrWhiteSpace(subType))
            {
                // The subtype is wrapped in the prefix and suffix strings and appended, so each
                // subtype resolves through its own key.
                locKey += Strings.MinimapAccessibility.LocKeySubTypePrefix + subType + Strings.MinimapAccessibility.LocKeySubTypeSuffix;
            }

            string localized = LocalizeKey(locKey);
            LocalizedTextTooltipBhv tooltip = icon.GetTooltip();
            string tooltipText = TextSanitizer.ForLog(tooltip == null ? string.Empty : tooltip.Text);

            // When the key resolves, the icon's live tooltip text is preferred, unless it is blank
            // or identical to the raw key, which would mean speaking the key itself.
            if (!string.IsNullOrWhiteSpace(localized))
            {
                if (!string.IsNullOrWhiteSpace(tooltipText) &&
                    !string.Equals(tooltipText, locKey, StringComparison.Ordinal))
                {
                    return tooltipText;
                }

                return localized;
            }

            ModLog.LogWarning2(Strings.MinimapAccessibility.LocKeyResolveFailed + locKey);

            string roadIndicator = ReadRoadIndicatorText(nodeType);
            if (!string.IsNullOrWhiteSpace(roadIndicator))
            {
                return roadIndicator;
            }

            string bossIndicator = ReadBossIndicatorText(nodeType);
            if (!string.IsNullOrWhiteSpace(bossIndicator))
            {
                return bossIndicator;
            }

            string biomeLabel = ReadBiomeLabel(minimap);
            usedFallback = true;

            if (string.IsNullOrWhiteSpace(biomeLabel))
            {
                ModLog.LogWarning2(Strings.MinimapAccessibility.NoMinimapNameAvailable + locKey);
            }

            return biomeLabel;
        }

        /// <summary>
        /// Returns the name alone when the description is blank or identical, and the description
        /// alone when the name is blank. Otherwise it joins name, localized separator and
        /// description. LocalizeKey turns an empty key into empty text, so both blank yields empty.
        /// </summary>
        private static string ReadRoadIndicatorText(NodeType nodeType)
        {
            string indicatorName = LocalizeKey(nodeType.m_roadIndicatorNameKey);
            string indicatorDescription = LocalizeKey(nodeType.m_roadIndicatorDescKey);

            if (string.IsNullOrWhiteSpace(indicatorName))
            {
                return indicatorDescription;
            }

            if (string.IsNullOrWhiteSpace(indicatorDescription) ||
                string.Equals(indicatorName, indicatorDescription, StringComparison.Ordinal))
            {
                return indicatorName;
            }

            string separator = LocalizeKey(MinimapSpeechContent.Locale.NameValueSeparatorKey);
            if (string.IsNullOrEmpty(separator))
            {
                ModLog.LogWarning2(Strings.MinimapAccessibility.SeparatorKeyMissing);
                // Without a resolved separator key, a newline joins the two parts.
                separator = Environment.NewLine;
            }

            return indicatorName + separator + indicatorDescription;
        }

        /// <summary>
        /// Only the cathedral node type, matched by reference, names the current run's boss, using
        /// a key built from the boss id between the prefix and suffix. If the run, run manager or
        /// boss is missing, it logs and returns empty.
        /// </summary>
        private static string ReadBossIndicatorText(NodeType nodeType)
        {
            if (!ReferenceEquals(nodeType, NodeType.CATHEDRAL))
            {
                return string.Empty;
            }

            if (!SingletonMonoBehaviour<Assets.Code.Run.RunBhv>.HasInstance(false) ||
                SingletonMonoBehaviour<Assets.Code.Run.RunBhv>.Instance.RunManager == null ||
                SingletonMonoBehaviour<Assets.Code.Run.RunBhv>.Instance.RunManager.Boss == null)
            {
                ModLog.LogWarning2(Strings.MinimapAccessibility.BossUnavailable);
                return string.Empty;
            }

            string bossId = SingletonMonoBehaviour<Assets.Code.Run.RunBhv>.Instance.RunManager.Boss.m_Id;
            return LocalizeKey(Strings.MinimapAccessibility.BossNameKeyPrefix + bossId + Strings.MinimapAccessibility.BossNameKeySuffix);
        }

        /// <summary>
        /// Returns empty for a blank key, a missing localization singleton or a blank result. A
        /// result equal to the key also counts as unresolved and returns empty, which lets callers
        /// move on to the next fallback.
        /// </summary>
        private static string LocalizeKey(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return string.Empty;
            }

            Assets.Code.Locale.Localization? localization;
            if (!Singleton<Assets.Code.Locale.Localization>.TryGetInstance(out localization))
            {
                ModLog.LogWarning2(Strings.MinimapAccessibility.LocalizationUnavailable + key);
                return string.Empty;
            }

            string text = localization.TryGetString(key, false);
            if (string.IsNullOrWhiteSpace(text) || string.Equals(text, key, StringComparison.Ordinal))
            {
                return string.Empty;
            }

            return TextSanitizer.ForLog(text);
        }

        /// <summary>
        /// Reflection read that returns null for a missing field, a null target, a value of the
        /// wrong type (also logged) or any of the four caught exception types. Exceptions of other
        /// types still propagate.
        /// </summary>
        private static T? GetField<T>(FieldInfo? field, object? target, string name)
            where T : class
        {
            if (field == null)
            {
                ModLog.LogWarning2(Strings.MinimapAccessibility.FieldMissing + name);
                return null;
            }

            if (target == null)
            {
                ModLog.LogWarning2(Strings.MinimapAccessibility.ObjectMissing + name + Strings.MinimapAccessibility.ReadPrefix);
                return null;
            }

            try
            {
                object? value = field.GetValue(target);
                T? result = value as T;

                if (value != null && result == null)
                {
                    ModLog.LogWarning2(Strings.MinimapAccessibility.UnexpectedValueType + name + Strings.MinimapAccessibility.ReadTypeSeparator + value.GetType().FullName);
                }

                return result;
            }
            catch (TargetException exception)
            {
                ModLog.LogWarning2(Strings.MinimapAccessibility.ReadFailed + name + Strings.MinimapAccessibility.ReadExceptionSeparator + exception.GetType().Name + Strings.MinimapAccessibility.ReadMessageSeparator + exception.Message);
                return null;
            }
            catch (FieldAccessException exception)
            {
                ModLog.LogWarning2(Strings.MinimapAccessibility.ReadFailed + name + Strings.MinimapAccessibility.ReadExceptionSeparator + exception.GetType().Name + Strings.MinimapAccessibility.ReadMessageSeparator + exception.Message);
                return null;
            }
            catch (MemberAccessException exception)
            {
                ModLog.LogWarning2(Strings.MinimapAccessibility.ReadFailed + name + Strings.MinimapAccessibility.ReadExceptionSeparator + exception.GetType().Name + Strings.MinimapAccessibility.ReadMessageSeparator + exception.Message);
                return null;
            }
            catch (ArgumentException exception)
            {
                ModLog.LogWarning2(Strings.MinimapAccessibility.ReadFailed + name + Strings.MinimapAccessibility.ReadExceptionSeparator + exception.GetType().Name + Strings.MinimapAccessibility.ReadMessageSeparator + exception.Message);
                return null;
            }
        }
    }

    /// <summary>
    /// Blocks driving while the minimap is open by attaching a can-drive delegate to the map's
    /// vehicle.
    /// </summary>
    internal static class VehicleDriveGuard
    {
        private static Assets.Code.Game.AVehicleControl? trackedVehicle;
        /// <summary>
        /// One shared delegate instance, so UnregisterCanDriveDelegate receives the same reference
        /// that was registered.
        /// </summary>
        private static readonly Assets.Code.Game.CanDriveFunc CanDriveAllowed = delegate ()
        {
            return !IsMinimapVisible();
        };

        /// <summary>
        /// Acts only while the minimap is showing. A missing map manager or vehicle is logged and
        /// spoken through Lock, and nothing is registered. Registering the same vehicle again
        /// changes nothing. A new vehicle releases the old one first, so at most one vehicle
        /// carries the delegate.
        /// </summary>
        public static void RegisterVehicle(MinimapMgrBhv? minimap)
        {
            if (minimap == null || !minimap.IsShowing)
            {
                return;
            }

            if (!SingletonMonoBehaviour<Assets.Code.Map.MapMgrBhv>.HasInstance(false))
            {
                Lock(Strings.VehicleDrivingAccessibility.LockMapManagerUnavailable);
                return;
            }

            Assets.Code.Game.AVehicleControl vehicle = SingletonMonoBehaviour<Assets.Code.Map.MapMgrBhv>.Instance.GetVehicleControl();
            if (vehicle == null)
            {
                Lock(Strings.VehicleDrivingAccessibility.LockVehicleControlMissing);
                return;
            }

            if (trackedVehicle == vehicle)
            {
                return;
            }

            Release();

            trackedVehicle = vehicle;
            trackedVehicle.RegisterCanDriveDelegate(CanDriveAllowed);
            ModLog.LogNotice(Strings.VehicleDrivingAccessibility.LockApplied);
        }

        /// <summary>
        /// Releases the vehicle when the minimap is null or hidden; while the minimap shows, the
        /// registration stays.
        /// </summary>
        public static void UpdateVehicleRegistration(MinimapMgrBhv? minimap)
        {
            if (minimap != null && minimap.IsShowing)
            {
                return;
            }

            Release();
        }

        /// <summary>
        /// Reads the common UI's flag rather than the MinimapMgrBhv that the other methods receive.
        /// Returns false when the common UI instance is missing.
        /// </summary>
        public static bool IsMinimapVisible()
        {
            return SingletonMonoBehaviour<Assets.Code.UI.Managers.CommonUiBhv>.Instance != null &&
                SingletonMonoBehaviour<Assets.Code.UI.Managers.CommonUiBhv>.Instance.IsMinimapActive;
        }

        public static void ReleaseVehicle()
        {
            Release();
        }

        /// <summary>
        /// Detaches the delegate from the tracked vehicle and forgets it. With nothing tracked, it
        /// returns without logging.
        /// </summary>
        private static void Release()
        {
            if (trackedVehicle == null)
            {
                trackedVehicle = null;
                return;
            }

            trackedVehicle.UnregisterCanDriveDelegate(CanDriveAllowed);
            trackedVehicle = null;
            ModLog.LogNotice(Strings.VehicleDrivingAccessibility.LockReleased);
        }

        /// <summary>
        /// Logs the reason and speaks the driving-locked message; it registers nothing on any
        /// vehicle.
        /// </summary>
        private static void Lock(string reason)
        {
            ModLog.LogWarning2(Strings.VehicleDrivingAccessibility.LockFailurePrefix + reason);
            ScreenReaderService.Say(Dd2Accessibility.Localization.Loc.Get(Strings.MinimapAccessibility.DrivingLockedSpeech));
        }
    }
}
