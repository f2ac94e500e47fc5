/*
 * Reports whether a string equals either of two table strings, using ordinal comparison, so
 * neither case nor culture is folded.
 */
using System;
using App.Text;

namespace Accessibility.ScreenNavigation
{
    internal static class MatchesSpecialValue
    {
        internal static bool MatchesSpecialValue2(string value)
        {
            return string.Equals(value, StringTable.aed(), StringComparison.Ordinal) ||
                   string.Equals(value, StringTable.aeE(), StringComparison.Ordinal);
        }
    }
}
