namespace Dd2Accessibility.Licensing
{
    /// <summary>
    /// Matches a signed message against the message key and the running assembly's hash, and
    /// builds the text its signature covers.
    /// </summary>
    internal static class MessageKeyResolver
    {
        /// <summary>
        /// Current when MessageKey and AssemblyHash equal the given ones, Legacy when Message
        /// equals them joined by a colon, otherwise None (also for a file holding null).
        /// </summary>
        internal static MessageFileVersion FindVersion(SignedMessage message, string messageKey, string assemblyHash)
        {
            if (message == null)
            {
                return MessageFileVersion.None;
            }

            if (message.MessageKey == messageKey && message.AssemblyHash == assemblyHash)
            {
                return MessageFileVersion.Current;
            }

            return message.Message == messageKey + ":" + assemblyHash
                ? MessageFileVersion.Legacy
                : MessageFileVersion.None;
        }

        /// <summary>
        /// The current form signs the key and the hash on two lines; the legacy form signs Message.
        /// </summary>
        internal static string BuildSignedPayload(SignedMessage message, MessageFileVersion version)
        {
            return version == MessageFileVersion.Current
                ? message.MessageKey + "\n" + message.AssemblyHash
                : message.Message;
        }
    }
}
