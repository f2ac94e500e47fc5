/*
 * Clamps list positions for grid navigation: a count of zero or less returns -1, and any other
 * result falls between 0 and count - 1.
 */
namespace Accessibility.ScreenNavigation
{
    internal static class IndexClamp
    {
        /// <summary>
        /// Example: index 2, count 3 and offset 1 give target 3, which clamps to 2; offset -1 from
        /// index 0 clamps to 0.
        /// </summary>
        internal static int OffsetIndexClamped(int index, int count, int offset)
        {
            if (count <= 0)
            {
                return -1;
            }

            int target = index + offset;
            if (target < 0)
            {
                return 0;
            }

            if (target < count)
            {
                return target;
            }

            return count - 1;
        }

        internal static int ClampIndex(int index, int count)
        {
            if (count <= 0)
            {
                return -1;
            }

            if (index < 0)
            {
                return 0;
            }

            if (index < count)
            {
                return index;
            }

            return count - 1;
        }
    }
}
