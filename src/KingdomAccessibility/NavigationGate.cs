namespace KingdomAccessibility;

/// <summary>
///     Decides whether keyboard navigation of the map may be turned on.
/// </summary>
internal static class NavigationGate
{
    /// <summary>
    /// All five must hold. A restricted player control is the only input that blocks navigation
    /// when it is true.
    /// </summary>
    internal static bool AllConditionsMet(bool mapOpen, bool mapInteractive, bool keyboardActive, bool controlRestricted, bool hasCells)
    {
        return mapOpen && mapInteractive && keyboardActive && !controlRestricted && hasCells;
    }
}
