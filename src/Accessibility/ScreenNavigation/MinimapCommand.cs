namespace Accessibility.ScreenNavigation
{
    /// <summary>
    /// One of the minimap's four browse states that MinimapReflectionPatch switches to.
    /// </summary>
    internal enum MinimapCommand
    {
        First,
        Second,
        Third,
        Fourth
    }
}
