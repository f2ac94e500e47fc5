namespace Dd2Accessibility.Licensing
{
    /// <summary>
    /// Outcome of the licence load: the decision, this machine's code (null when it could not be
    /// produced) and the message key that is logged and, on failure, spoken.
    /// </summary>
    internal sealed class LicenseValidationResult
    {
        public LicenseValidationResult(LicenseMode mode, string machineCode, string messageKey)
        {
            Decision = mode;
            MachineCode = machineCode;
            MessageKey = messageKey;
        }

        public LicenseMode Decision { get; }

        public string MachineCode { get; }

        public string MessageKey { get; }

        public bool IsAuthorized => Decision == LicenseMode.Valid;
    }
}
