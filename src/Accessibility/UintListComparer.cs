/*
 * Compares two uint lists element by element in order; a null list is unequal to every list,
 * including another null.
 */
using System.Collections.Generic;

namespace Accessibility
{
    internal static class UintListComparer
    {
        internal static bool AreUintListsEqual(IReadOnlyList<uint> first, IReadOnlyList<uint> second)
        {
            // Example: [1,2] against [1,2,3] fails the count check, and [1,2] against [2,1] fails
            // at index 0.
            if (first == null || second == null || first.Count != second.Count)
            {
                return false;
            }

            for (int index = 0; index < first.Count; index++)
            {
                if (first[index] != second[index])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
