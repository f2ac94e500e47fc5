namespace Diagnostics
{
    /// <summary>
    /// Category written in front of a debug-mode log line by ModLog.LogCategory.
    /// </summary>
    internal enum LogTag
    {
        Trace,
        Labeled,
        Notice,
        Verbose,
        Detailed
    }
}
