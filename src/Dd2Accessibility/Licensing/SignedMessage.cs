namespace Dd2Accessibility.Licensing
{
    /// <summary>
    /// The signed-message file's JSON content. The current form holds the message key and the
    /// assembly hash in their own fields; the legacy form holds both in Message.
    /// </summary>
    internal sealed class SignedMessage
    {
        public string MessageKey { get; set; }

        /// <summary>Uppercase hex SHA-256 of the add-on assembly the file was signed for.</summary>
        public string AssemblyHash { get; set; }

        /// <summary>Legacy form: the message key and the assembly hash joined by a colon.</summary>
        public string Message { get; set; }

        /// <summary>Base64 signature over MessageKeyResolver.BuildSignedPayload.</summary>
        public string Signature { get; set; }
    }
}
