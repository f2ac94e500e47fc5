namespace AccessibilityAnnouncements
{
    /// <summary>
    /// Step of the profile summary reader: Previous (0) steps back, Next steps forward.
    /// </summary>
    public enum ProfileSummaryStep
    {
        Previous,
        Next
    }

    /// <summary>
    /// Arrow key that asked for the loadout report; it is only written to the log.
    /// </summary>
    public enum LoadoutReportKey
    {
        Up,
        Left,
        Down,
        Right
    }

    /// <summary>
    /// How a NativeTextMarker is read: a Navigable marker speaks its stored native text and takes
    /// left and right moves; a SlotContent marker is read from the slot under it.
    /// </summary>
    public enum ElementKind
    {
        SlotContent,
        Navigable
    }

    /// <summary>
    /// How much of a transform path is written; Full is every name from the root down.
    /// </summary>
    public enum PathDepth
    {
        Full
    }

    /// <summary>
    /// Step of the stage coach tab change.
    /// </summary>
    public enum TabDirection
    {
        Previous,
        Next
    }
}
