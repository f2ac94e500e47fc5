namespace Dd2Accessibility.UI
{
    /// <summary>
    /// Step of the inn sub-screen cycle; None is a key that selects no step.
    /// </summary>
    public enum InnSubScreenCycleDirection
    {
        None,
        Previous,
        Next
    }
}
