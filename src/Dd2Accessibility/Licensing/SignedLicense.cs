using System;

namespace Dd2Accessibility.Licensing
{
    /// <summary>
    /// The licence file's JSON content. The signature covers the machine code and the expiry
    /// (see LicenseChecks.EvaluateLicense).
    /// </summary>
    internal sealed class SignedLicense
    {
        public string MachineCode { get; set; }

        /// <summary>
        /// When absent from the file this stays at DateTimeOffset.MinValue, so the licence counts
        /// as expired.
        /// </summary>
        public DateTimeOffset ExpiresUtc { get; set; }

        /// <summary>Base64 signature.</summary>
        public string Signature { get; set; }
    }
}
