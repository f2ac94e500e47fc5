/*
 * Speaks the choices at a road intersection for a screen reader and tracks them across arrival,
 * focus and selection. AnnounceRoute rebuilds shared state from the indicator widgets. It reads
 * each indicator's option index, option count and node through reflection, maps the index to a
 * left, forward or right direction, and stores a DrivingRouteChoice by option index and by node.
 * AnnounceFocus and AnnounceSelection then look choices up in that state, and AnnounceSelection
 * clears it after speaking. The state is static, so only one intersection is held at a time, and
 * each AnnounceRoute call discards the previous one.
 */
using System.Collections.Generic;
using System.Reflection;
using Assets.Code.Game;
using Assets.Code.Map.Generation;
using Assets.Code.UI;
using Assets.Code.Utils;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Dd2Accessibility.UI;

namespace Accessibility
{
    internal static class DrivingRouteAccessibility
    {
        /// <summary>
        /// Private instance fields of the indicator widget, looked up once by names taken from the
        /// string table. Any of them is null if the lookup finds nothing, which TryReadIndicator
        /// checks before every read.
        /// </summary>
        private static readonly FieldInfo intersectionOptionIndexField = typeof(RoadIndicatorUIBhv).GetField(App.Text.StringTable.PS(), BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly FieldInfo numOptionsField = typeof(RoadIndicatorUIBhv).GetField(App.Text.StringTable.Ps(), BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly FieldInfo indicatorNodeField = typeof(RoadIndicatorUIBhv).GetField(App.Text.StringTable.PT(), BindingFlags.Instance | BindingFlags.NonPublic);
        /// <summary>
        /// Choices indexed by intersection option index. Slots stay null for options whose
        /// indicator could not be read or described, so every reader has to handle null entries.
        /// </summary>
        private static readonly List<DrivingRouteChoice> routeChoices = new List<DrivingRouteChoice>();
        /// <summary>
        /// Second lookup for the same choices, keyed by the indicator's map node; when two
        /// indicators share a node, the first one added is kept.
        /// </summary>
        private static readonly Dictionary<MapObjectNode, DrivingRouteChoice> choicesByNode = new Dictionary<MapObjectNode, DrivingRouteChoice>();
        /// <summary>
        /// Option index last spoken by AnnounceFocus, or -1 when there is none, so that repeated
        /// focus events on the same option are not read again.
        /// </summary>
        private static int focusedOptionIndex = -1;

        public static void AnnounceRoute(IReadOnlyList<RoadIndicatorUIBhv> indicators)
        {
            // Clearing first means a failed or partial read never leaves choices from an earlier
            // intersection behind.
            Reset();
            if (indicators == null || indicators.Count == 0)
            {
                Diagnostics.ModLog.LogWarning2(App.Text.StringTable.Ph());
                // FormatArrival treats a null list as having nothing readable and returns its
                // fallback message, so the user still hears something.
                ScreenReaderService.Say(DrivingRouteChoiceSpeech.FormatArrival(null));
                return;
            }

            for (int i = 0; i < indicators.Count; i++)
            {
                RoadIndicatorUIBhv indicator = indicators[i];
                if (!TryReadIndicator(indicator, out RoadIndicatorInfo info))
                {
                    continue;
                }

                // Only counts of 2 and 3 give a direction, and only for indexes inside that count,
                // which keeps the list indexing below in range.
                if (!DrivingRouteOptionIndex.TryGetDirection(info.NumOptions, info.IntersectionOptionIndex, out DrivingRouteDirection direction))
                {
                    Diagnostics.ModLog.LogWarning2(string.Format(App.Text.StringTable.PI(), info.NumOptions, info.IntersectionOptionIndex));
                    continue;
                }

                // Grows the list to the largest option count seen so far; for example, a 3-option
                // indicator with index 2 makes the list [null, null, null] before slot 2 is
                // filled.
                EnsureChoiceCount(info.NumOptions);
                DrivingRouteChoice choice = CreateChoice(indicator, direction);
                if (choice != null)
                {
                    // If two indicators report the same option index, the first one read keeps the
                    // slot.
                    if (routeChoices[info.IntersectionOptionIndex] == null)
                    {
                        routeChoices[info.IntersectionOptionIndex] = choice;
                    }

                    if (info.IndicatorNode != null && !choicesByNode.ContainsKey(info.IndicatorNode))
                    {
                        choicesByNode.Add(info.IndicatorNode, choice);
                    }
                }
            }

            // Null slots and choices without a readable title drop out during formatting, so the
            // arrival message lists only the options that can be described.
            string announcement = DrivingRouteChoiceSpeech.FormatArrival(routeChoices);
            Diagnostics.ModLog.LogNotice(string.Format(App.Text.StringTable.Pi(), routeChoices.Count, DrivingRouteChoiceSpeech.HasReadableArrival(routeChoices)));
            ScreenReaderService.Say(announcement);
        }

        public static void AnnounceSelection(int optionIndex, MapObjectNode node)
        {
            // The node lookup is tried first because it identifies the chosen indicator directly;
            // the option index is used only when the node is null or not in the map.
            DrivingRouteChoice choice = null;
            if (node != null && choicesByNode.TryGetValue(node, out DrivingRouteChoice nodeChoice))
            {
                choice = nodeChoice;
            }
            else if (optionIndex >= 0 && optionIndex < routeChoices.Count)
            {
                choice = routeChoices[optionIndex];
            }

            if (choice == null)
            {
                Diagnostics.ModLog.LogNotice(string.Format(App.Text.StringTable.PJ(), optionIndex, routeChoices.Count, node == null ? App.Text.StringTable.CachedText289() : node.GetHashCode().ToString()));
                // Selection ends the intersection, so state is cleared on both the found and the
                // not-found path.
                Reset();
                return;
            }

            // The announcement is built before Reset because Reset empties both collections; the
            // choice object already held here stays usable.
            string announcement = DrivingRouteChoiceSpeech.FormatSelection(choice);
            Reset();
            if (!string.IsNullOrWhiteSpace(announcement))
            {
                ScreenReaderService.Say(announcement);
            }
        }

        public static void AnnounceFocus(RoadIndicatorUIBhv indicator)
        {
            if (indicator == null)
            {
                Diagnostics.ModLog.LogWarning2(App.Text.StringTable.Pj());
                return;
            }

            // Only a held indicator produces speech; other focus events are ignored without a log
            // entry.
            if (!indicator.IsHeld)
            {
                return;
            }

            if (!TryReadIndicator(indicator, out RoadIndicatorInfo info))
            {
                return;
            }

            // The choice list is filled only by AnnounceRoute, so focusing before an arrival
            // announcement, or after a selection has cleared it, ends here.
            if (info.IntersectionOptionIndex < 0 || info.IntersectionOptionIndex >= routeChoices.Count)
            {
                Diagnostics.ModLog.LogNotice(string.Format(App.Text.StringTable.PK(), info.IntersectionOptionIndex, routeChoices.Count));
                return;
            }

            DrivingRouteChoice choice = routeChoices[info.IntersectionOptionIndex];
            if (choice == null)
            {
                Diagnostics.ModLog.LogNotice(string.Format(App.Text.StringTable.Pk(), info.IntersectionOptionIndex, routeChoices.Count));
                return;
            }

            // Repeated focus on the option already announced stays silent; ClearFocus or Reset
            // sets the index back to -1 so the same option can be spoken again later.
            if (focusedOptionIndex == info.IntersectionOptionIndex)
            {
                return;
            }

            string announcement = DrivingRouteChoiceSpeech.FormatFocusedChoice(choice);
            if (string.IsNullOrWhiteSpace(announcement))
            {
                Diagnostics.ModLog.LogNotice(string.Format(App.Text.StringTable.PL(), info.IntersectionOptionIndex));
                return;
            }

            // Focus is recorded only after a non-blank announcement, so an option that formatted
            // to nothing is tried again on its next focus.
            focusedOptionIndex = info.IntersectionOptionIndex;
            Diagnostics.ModLog.LogNotice(string.Format(App.Text.StringTable.Pl(), info.IntersectionOptionIndex, choice.Direction));
            ScreenReaderService.Say(announcement);
        }

        /// <summary>
        /// Clears the remembered focus on every path; the indicator read only adds a log entry when
        /// it fails.
        /// </summary>
        public static void ClearFocus(RoadIndicatorUIBhv indicator)
        {
            if (indicator == null)
            {
                Diagnostics.ModLog.LogWarning2(App.Text.StringTable.PM());
                focusedOptionIndex = -1;
                return;
            }

            if (!TryReadIndicator(indicator, out _))
            {
                focusedOptionIndex = -1;
                return;
            }

            focusedOptionIndex = -1;
        }

        /// <summary>
        /// Builds the spoken data for one indicator, or returns null when the indicator or its node
        /// type is missing, which leaves that option's slot empty.
        /// </summary>
        private static DrivingRouteChoice CreateChoice(RoadIndicatorUIBhv indicator, DrivingRouteDirection direction)
        {
            if (indicator == null)
            {
                Diagnostics.ModLog.LogWarning2(App.Text.StringTable.Pm());
                return null;
            }

            // Unrevealed indicators get a fixed localized title and description instead of their
            // real node data.
            if (!indicator.IsRevealed())
            {
                return new DrivingRouteChoice(
                    direction,
                    Localize(App.Text.StringTable.PN()),
                    Localize(App.Text.StringTable.Pn()));
            }

            NodeType nodeType = indicator.GetNodeType();
            if (nodeType == null)
            {
                Diagnostics.ModLog.LogWarning2(App.Text.StringTable.PO());
                return null;
            }

            string title = Localize(nodeType.m_roadIndicatorNameKey);
            string descriptionKey = nodeType.m_roadIndicatorDescKey;
            string subType = indicator.GetNodeSubType();
            // The subtype is appended to the description key with a fixed separator only when both
            // are non-empty; indicators without a subtype use the base key unchanged.
            if (!string.IsNullOrEmpty(subType) && !string.IsNullOrEmpty(descriptionKey))
            {
                descriptionKey = descriptionKey + App.Text.StringTable.Po() + subType;
            }

            return new DrivingRouteChoice(direction, title, Localize(descriptionKey));
        }

        /// <summary>
        /// Reads the three reflected fields into one snapshot. It returns false with a warning on a
        /// null indicator, a missing field, a value of the wrong type or one of the caught
        /// reflection exceptions; any other exception propagates to the caller.
        /// </summary>
        private static bool TryReadIndicator(RoadIndicatorUIBhv indicator, out RoadIndicatorInfo info)
        {
            info = default(RoadIndicatorInfo);
            if (indicator == null)
            {
                Diagnostics.ModLog.LogWarning2(App.Text.StringTable.PP());
                return false;
            }

            if (intersectionOptionIndexField == null || numOptionsField == null || indicatorNodeField == null)
            {
                Diagnostics.ModLog.LogWarning2(App.Text.StringTable.Pp());
                return false;
            }

            try
            {
                object optionIndexValue = intersectionOptionIndexField.GetValue(indicator);
                object optionCountValue = numOptionsField.GetValue(indicator);
                object nodeValue = indicatorNodeField.GetValue(indicator);
                // The boxed values must be exactly int; a boxed value of any other type, including
                // other numeric types, fails the match and is rejected.
                if (!(optionIndexValue is int optionIndex))
                {
                    Diagnostics.ModLog.LogWarning2(App.Text.StringTable.PQ() + DescribeType(optionIndexValue) + App.Text.StringTable.CachedText128());
                    return false;
                }

                if (!(optionCountValue is int optionCount))
                {
                    Diagnostics.ModLog.LogWarning2(App.Text.StringTable.Pq() + DescribeType(optionCountValue) + App.Text.StringTable.CachedText128());
                    return false;
                }

                // A null node is accepted and stored as null; only a non-null value of another
                // type is rejected.
                if (nodeValue != null && !(nodeValue is MapObjectNode))
                {
                    Diagnostics.ModLog.LogWarning2(App.Text.StringTable.PR() + DescribeType(nodeValue) + App.Text.StringTable.CachedText128());
                    return false;
                }

                info = new RoadIndicatorInfo(optionIndex, optionCount, nodeValue as MapObjectNode);
                return true;
            }
            catch (TargetException e)
            {
                Diagnostics.ModLog.LogWarning2(string.Format(App.Text.StringTable.Pr(), e));
                return false;
            }
            catch (System.FieldAccessException e)
            {
                Diagnostics.ModLog.LogWarning2(string.Format(App.Text.StringTable.Pr(), e));
                return false;
            }
            catch (System.MemberAccessException e)
            {
                Diagnostics.ModLog.LogWarning2(string.Format(App.Text.StringTable.Pr(), e));
                return false;
            }
            catch (System.ArgumentException e)
            {
                Diagnostics.ModLog.LogWarning2(string.Format(App.Text.StringTable.Pr(), e));
                return false;
            }
        }

        /// <summary>
        /// Pads the list with nulls and never shrinks it, so a count of zero or less leaves the
        /// list as it is.
        /// </summary>
        private static void EnsureChoiceCount(int count)
        {
            while (routeChoices.Count < count)
            {
                routeChoices.Add(null);
            }
        }

        private static string Localize(string key)
        {
            // Blank keys return an empty string without a lookup, which FormatChoice later treats
            // as an absent title or description.
            if (string.IsNullOrWhiteSpace(key))
            {
                return string.Empty;
            }

            return Singleton<Assets.Code.Locale.Localization>.Instance.GetString(key, true);
        }

        private static string DescribeType(object value)
        {
            return value == null ? App.Text.StringTable.CachedText289() : value.GetType().FullName;
        }

        private static void Reset()
        {
            routeChoices.Clear();
            choicesByNode.Clear();
            focusedOptionIndex = -1;
        }

        /// <summary>
        /// Immutable snapshot of the three reflected indicator values, so callers work on one
        /// consistent read.
        /// </summary>
        private readonly struct RoadIndicatorInfo
        {
            private readonly int intersectionOptionIndex;
            private readonly int numOptions;
            private readonly MapObjectNode indicatorNode;

            public RoadIndicatorInfo(int intersectionOptionIndex, int numOptions, MapObjectNode indicatorNode)
            {
                this.intersectionOptionIndex = intersectionOptionIndex;
                this.numOptions = numOptions;
                this.indicatorNode = indicatorNode;
            }

            public readonly int IntersectionOptionIndex => intersectionOptionIndex;

            public readonly int NumOptions => numOptions;

            public readonly MapObjectNode IndicatorNode => indicatorNode;
        }
    }
}
