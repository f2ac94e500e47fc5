/*
 * Turns DrivingRouteChoice values into localized speech for arrival, focus and selection at an
 * intersection, and maps an option index to a direction. Titles and descriptions are cleaned
 * before formatting. A choice whose cleaned title is blank yields an empty string, which callers
 * use to skip it.
 */
using System;
using System.Collections.Generic;
using Dd2Accessibility.Localization;
using Dd2Accessibility.Text;

namespace Dd2Accessibility.UI
{
    /// <summary>
    /// Immutable direction, title and description of one route option.
    /// </summary>
    public sealed class DrivingRouteChoice
    {
        private readonly DrivingRouteDirection routeDirection;
        private readonly string routeTitle;
        private readonly string routeDescription;

        public DrivingRouteChoice(DrivingRouteDirection direction, string title, string description)
        {
            routeDirection = direction;
            routeTitle = title;
            routeDescription = description;
        }

        public DrivingRouteDirection Direction => routeDirection;

        public string Title => routeTitle;

        public string Description => routeDescription;
    }

    public static class DrivingRouteChoiceSpeech
    {
        public static string FormatArrival(IReadOnlyList<DrivingRouteChoice> choices)
        {
            // The fallback message is used for a null or empty list and for one where no choice
            // has a readable title.
            if (!HasReadableArrival(choices))
            {
                return Loc.Get(App.Text.StringTable.Pt());
            }

            var parts = new List<string>();
            for (var i = 0; i < choices.Count; i++)
            {
                var part = FormatChoice(choices[i]);
                if (!string.IsNullOrWhiteSpace(part))
                {
                    parts.Add(part);
                }
            }

            // The formatted parts are joined with nothing between them, so any spacing comes from
            // the per-choice format string.
            return Loc.Get(
                App.Text.StringTable.PU(),
                string.Join(string.Empty, parts));
        }

        /// <summary>
        /// True as soon as one choice formats to non-blank text; null entries format to empty and
        /// do not count.
        /// </summary>
        public static bool HasReadableArrival(IReadOnlyList<DrivingRouteChoice> choices)
        {
            if (choices == null || choices.Count == 0)
            {
                return false;
            }

            for (var i = 0; i < choices.Count; i++)
            {
                if (!string.IsNullOrWhiteSpace(FormatChoice(choices[i])))
                {
                    return true;
                }
            }

            return false;
        }

        public static string FormatSelection(DrivingRouteChoice choice)
        {
            if (choice == null)
            {
                return string.Empty;
            }

            var title = Clean(choice.Title);
            if (string.IsNullOrWhiteSpace(title))
            {
                return string.Empty;
            }

            // Selection speaks only the direction and title, never the description.
            return Loc.Get(App.Text.StringTable.Pu(), FormatDirection(choice.Direction), title);
        }

        public static string FormatFocusedChoice(DrivingRouteChoice choice)
        {
            return FormatChoice(choice);
        }

        private static string FormatChoice(DrivingRouteChoice choice)
        {
            if (choice == null)
            {
                return string.Empty;
            }

            var title = Clean(choice.Title);
            if (string.IsNullOrWhiteSpace(title))
            {
                return string.Empty;
            }

            var description = Clean(choice.Description);
            var direction = FormatDirection(choice.Direction);
            // The description is added only when it is non-blank and differs from the title after
            // cleaning, so an identical title and description are read once.
            if (!string.IsNullOrWhiteSpace(description)
                && !string.Equals(
                    title,
                    description,
                    StringComparison.Ordinal))
            {
                return Loc.Get(
                    App.Text.StringTable.PV(),
                    direction,
                    title,
                    description);
            }

            return Loc.Get(
                App.Text.StringTable.Pv(),
                direction,
                title);
        }

        private static string FormatDirection(DrivingRouteDirection direction)
        {
            switch (direction)
            {
                case DrivingRouteDirection.Left:
                    return Loc.Get(App.Text.StringTable.PW());

                case DrivingRouteDirection.Forward:
                    return Loc.Get(App.Text.StringTable.Pw());

                case DrivingRouteDirection.Right:
                    return Loc.Get(App.Text.StringTable.PX());

                // Direction values other than the three handled here format to an empty string.
                default:
                    return string.Empty;
            }
        }

        private static string Clean(string text)
        {
            // After sanitizing, trailing sentence punctuation in ASCII and full-width forms is
            // trimmed, for example "Town!" becomes "Town", so the format strings control the final
            // punctuation.
            return TextSanitizer.ForLog(text).TrimEnd('.', '。', '!', '！', '?', '？');
        }
    }

    public static class DrivingRouteOptionIndex
    {
        /// <summary>
        /// Three options map index 0, 1, 2 to left, forward, right, and two options map 0, 1 to
        /// left, right. Any other count, or an index outside the count, returns false with the out
        /// value left at Left.
        /// </summary>
        public static bool TryGetDirection(int optionCount, int optionIndex, out DrivingRouteDirection direction)
        {
            direction = DrivingRouteDirection.Left;

            if (optionCount == 3)
            {
                if (optionIndex == 0)
                {
                    direction = DrivingRouteDirection.Left;
                    return true;
                }

                if (optionIndex == 1)
                {
                    direction = DrivingRouteDirection.Forward;
                    return true;
                }

                if (optionIndex == 2)
                {
                    direction = DrivingRouteDirection.Right;
                    return true;
                }

                return false;
            }

            if (optionCount == 2)
            {
                if (optionIndex == 0)
                {
                    direction = DrivingRouteDirection.Left;
                    return true;
                }

                if (optionIndex == 1)
                {
                    direction = DrivingRouteDirection.Right;
                    return true;
                }

                return false;
            }

            return false;
        }
    }
}
