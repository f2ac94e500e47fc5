/*
 * Checks that the signed message file next to the executing assembly fits this exact assembly file
 * and a given message key. It hashes the assembly with SHA-256 and lets MessageKeyResolver pick
 * the message version that matches the key and hash. It then rebuilds that version's payload and
 * checks the Base64 signature through LicenseChecks.VerifySignature. A missing directory or file,
 * no matching version, a bad signature or any caught exception returns false with an error logged.
 * It returns true only after the signature passes.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using App.Text;
using Dd2Accessibility.Licensing;
using Diagnostics;
using Newtonsoft.Json;

namespace AccessibilityAnnouncements;

internal static class LicenseVerifier
{
  internal static bool Verify(string messageKey)
  {
    string currentFilePath = Assembly.GetExecutingAssembly().Location;
    string applicationDirectory = Path.GetDirectoryName(currentFilePath);
    if (string.IsNullOrWhiteSpace(applicationDirectory))
    {
      ModLog.LogError2(StringTable.CouldNotResolveAssemblyDirectory());
      return false;
    }

    string messageFilePath = Path.Combine(applicationDirectory, StringTable.SignedMessageFileName());
    if (!File.Exists(messageFilePath))
    {
      ModLog.LogError2(StringTable.SignedMessageFileMissing());
      return false;
    }

    try
    {
      SignedMessage signedMessage = JsonConvert.DeserializeObject<SignedMessage>(
        File.ReadAllText(messageFilePath, Encoding.UTF8));

      string pathHash;
      // The hash is taken over the assembly file's bytes, so any change to the built file changes
      // the value MessageKeyResolver compares.
      using (FileStream stream = File.OpenRead(currentFilePath))
      using (SHA256 sha256 = SHA256.Create())
      {
        pathHash = BitConverter.ToString(sha256.ComputeHash(stream)).Replace(StringTable.Dash(), string.Empty);
      }

      // MessageFileVersion.None means neither version matched the key and hash, and this is
      // rejected before any signature work.
      MessageFileVersion version = MessageKeyResolver.FindVersion(signedMessage, messageKey, pathHash);
      if (version == MessageFileVersion.None)
      {
        ModLog.LogError2(StringTable.SignedMessageProtectionFailed());
        return false;
      }

      // The payload is rebuilt from the message for the matched version rather than read verbatim.
      // The signature therefore has to fit that rebuilt text.
      byte[] payloadBytes = Encoding.UTF8.GetBytes(MessageKeyResolver.BuildSignedPayload(signedMessage, version));
      // A Signature that is not valid Base64 throws FormatException, which the catch below turns
      // into false.
      byte[] signature = Convert.FromBase64String(signedMessage.Signature);
      bool isSignatureValid = LicenseChecks.VerifySignature(payloadBytes, signature);
      if (!isSignatureValid)
      {
        ModLog.LogError2(StringTable.SignedMessageSignatureVerificationFailed());
        return false;
      }

      // Current and legacy versions are both accepted; only the logged notice differs.
      if (version == MessageFileVersion.Current)
      {
        ModLog.LogNotice(StringTable.SignedMessageCurrentVersion());
      }
      else
      {
        ModLog.LogNotice(StringTable.SignedMessageLegacyVersion());
      }

      return true;
    }
    catch (Exception exception) when (
      exception is IOException ||
      exception is UnauthorizedAccessException ||
      exception is JsonException ||
      exception is FormatException ||
      exception is CryptographicException)
    {
      ModLog.LogError2(String.Format(StringTable.SignedMessageVerificationFailedFormat(), exception));
      return false;
    }
  }
}
