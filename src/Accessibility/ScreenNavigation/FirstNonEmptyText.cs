/*
 * Returns the first of three strings that is not null, empty or whitespace, or an empty string
 * when all three are blank.
 */
namespace Accessibility.ScreenNavigation
{
    internal static class FirstNonEmptyText
    {
        internal static string FirstNonEmptyText2(string first, string second, string third)
        {
            if (!string.IsNullOrWhiteSpace(first))
            {
                return first;
            }

            if (!string.IsNullOrWhiteSpace(second))
            {
                return second;
            }

            if (!string.IsNullOrWhiteSpace(third))
            {
                return third;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the last non-blank value that is not equal to excluded, searching from the end
        /// of values.
        /// </summary>
        internal static string FirstNonBlankFromArray(string[] values, string excluded)
        {
            return TextFallbackPicker.LastNonBlankExcluding(values, excluded);
        }
    }
}
