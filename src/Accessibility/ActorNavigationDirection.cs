namespace Accessibility
{
    /// <summary>
    /// Direction along the hero ribbon. The hotkeys name it Previous and Next, the ribbon's own
    /// input handlers name it Left and Right; both pairs are the same two values.
    /// </summary>
    internal enum ActorNavigationDirection
    {
        Previous,
        Next,
        Left = Previous,
        Right = Next
    }
}
