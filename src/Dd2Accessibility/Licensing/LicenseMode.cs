namespace Dd2Accessibility.Licensing
{
    /// <summary>
    /// The licence decision. Only Valid is authorized; every other mode keeps the features off.
    /// </summary>
    internal enum LicenseMode
    {
        /// <summary>No machine code or no assembly directory, so nothing was looked up.</summary>
        Unavailable,
        /// <summary>No licence file: a trial was started and the machine id file written.</summary>
        Created,
        /// <summary>The licence file could not be read as a licence.</summary>
        Corrupt,
        /// <summary>The licence names another machine code than this machine's.</summary>
        MachineChanged,
        /// <summary>The licence expired at or before the evaluation time.</summary>
        Expired,
        /// <summary>The licence signature is missing, malformed or does not verify.</summary>
        InvalidSignature,
        /// <summary>A licence for this machine, not expired, with a verified signature.</summary>
        Valid
    }
}
