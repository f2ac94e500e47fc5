namespace Accessibility
{
    /// <summary>
    /// Step of the hospital's operation candidate focus.
    /// </summary>
    internal enum CandidateMoveDirection
    {
        Previous,
        Next
    }
}
