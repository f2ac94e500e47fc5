namespace Accessibility
{
    /// <summary>
    /// Which native hospital operation button HospitalScreenControl presses.
    /// </summary>
    internal enum OperationTargetKind
    {
        Remove,
        Change
    }
}
