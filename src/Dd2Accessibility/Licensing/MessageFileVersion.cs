namespace Dd2Accessibility.Licensing
{
    /// <summary>
    /// Which form of the signed-message file matched the message key and the assembly hash.
    /// </summary>
    internal enum MessageFileVersion
    {
        None,
        Current,
        Legacy
    }
}
