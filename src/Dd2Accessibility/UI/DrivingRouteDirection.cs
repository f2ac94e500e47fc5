namespace Dd2Accessibility.UI
{
    /// <summary>
    /// Where a road option leads from the driver's view: two options are Left and Right, three
    /// are Left, Forward and Right.
    /// </summary>
    public enum DrivingRouteDirection
    {
        Left,
        Forward,
        Right
    }
}
