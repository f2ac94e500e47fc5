using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using App.Text;

namespace Dd2Accessibility.Licensing
{
    /// <summary>
    /// Signature verification and the licence decision.
    /// </summary>
    internal static class LicenseChecks
    {
        /// <summary>
        /// The publisher's RSA public key (DER SubjectPublicKeyInfo). It is not in the source, so
        /// this is empty and every signature is refused.
        /// </summary>
        private static readonly byte[] PublicKey = Array.Empty<byte>();

        /// <summary>
        /// RSA, SHA-256, PKCS#1 v1.5. Without a public key no signature can be checked, so the
        /// answer is false.
        /// </summary>
        internal static bool VerifySignature(byte[] payload, byte[] signature)
        {
            if (PublicKey.Length == 0)
            {
                return false;
            }

            using (RSA rsa = RSA.Create())
            {
                rsa.ImportSubjectPublicKeyInfo(PublicKey, out _);
                return rsa.VerifyData(payload, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
        }

        /// <summary>
        /// Checks, in this order: a licence is present (else Corrupt), it names this machine (else
        /// MachineChanged), it expires after now (else Expired), its signature over the machine
        /// code and the round-trip UTC expiry on two lines verifies (else InvalidSignature).
        /// Only a licence that passes all four is Valid.
        /// </summary>
        internal static LicenseValidationResult EvaluateLicense(SignedLicense license, string machineCode, DateTimeOffset now)
        {
            if (license == null)
            {
                return new LicenseValidationResult(LicenseMode.Corrupt, machineCode, StringTable.LicenseFileCouldNotBeReadUnlicensed());
            }

            if (license.MachineCode != machineCode)
            {
                return new LicenseValidationResult(LicenseMode.MachineChanged, machineCode, "license.machine_changed");
            }

            if (license.ExpiresUtc <= now)
            {
                return new LicenseValidationResult(LicenseMode.Expired, machineCode, "license.expired");
            }

            string payload = license.MachineCode + "\n" + license.ExpiresUtc.UtcDateTime.ToString("O", CultureInfo.InvariantCulture);
            byte[] signature;
            try
            {
                signature = Convert.FromBase64String(license.Signature);
            }
            catch (Exception exception) when (exception is FormatException || exception is ArgumentNullException)
            {
                signature = Array.Empty<byte>();
            }

            if (!VerifySignature(Encoding.UTF8.GetBytes(payload), signature))
            {
                return new LicenseValidationResult(LicenseMode.InvalidSignature, machineCode, "license.invalid_signature");
            }

            return new LicenseValidationResult(LicenseMode.Valid, machineCode, "license.valid");
        }
    }
}
