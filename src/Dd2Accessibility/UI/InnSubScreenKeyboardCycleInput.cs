using System;

namespace Dd2Accessibility.UI
{
    /// <summary>
    /// Pure classification of the two fixed keys the Inn's keyboard sub-screen
    /// cycle is allowed to use.
    ///
    ///   ;  (semicolon) -> Previous
    ///   '  (quote)     -> Next
    /// </summary>
    public static class InnSubScreenKeyboardCycleInput
    {
        /// <summary>The <c>;</c> key in the game's <c>&lt;Device&gt;/control</c> grammar.</summary>
        public const string DefaultPreviousBinding = "<Keyboard>/semicolon";

        /// <summary>The <c>'</c> key in the game's <c>&lt;Device&gt;/control</c> grammar.</summary>
        public const string DefaultNextBinding = "<Keyboard>/quote";

        /// <summary>
        /// Which cycle direction, if any, a given keyboard binding selects.
        ///
        /// Compared case-insensitively, ignoring surrounding whitespace,
        /// against the given bindings.
        /// </summary>
        public static InnSubScreenCycleDirection ResolveDirection(
            string binding,
            string previousBinding = DefaultPreviousBinding,
            string nextBinding = DefaultNextBinding)
        {
            // Null or blank input never matches, even if a configured binding is also blank.
            if (string.IsNullOrWhiteSpace(binding))
            {
                return InnSubScreenCycleDirection.None;
            }

            string normalized = NormalizeForComparison(binding);
            // Previous is tested first, so when both bindings are the same, that binding always
            // resolves to Previous.
            if (string.Equals(
                normalized,
                NormalizeForComparison(previousBinding),
                StringComparison.OrdinalIgnoreCase))
            {
                return InnSubScreenCycleDirection.Previous;
            }

            if (string.Equals(
                normalized,
                NormalizeForComparison(nextBinding),
                StringComparison.OrdinalIgnoreCase))
            {
                return InnSubScreenCycleDirection.Next;
            }

            return InnSubScreenCycleDirection.None;
        }

        private static string NormalizeForComparison(string value)
        {
            // Null becomes empty, so a null configured binding never matches a real key.
            return value == null ? string.Empty : value.Trim();
        }
    }
}
