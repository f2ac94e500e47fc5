/*
 * Works out the license state at startup. It gets a machine code, finds the folder holding the
 * executing assembly, and then does one of two things: if no license file is there it starts a
 * trial, otherwise it reads the file as a SignedLicense and passes it to
 * LicenseChecks.EvaluateLicense with the current UTC time. Each early exit returns a
 * LicenseValidationResult with a mode (Unavailable, Created or Corrupt) and a message key. The
 * machine code is included whenever it was obtained. It is needed both for the trial file and for
 * evaluation, so it must come first.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using App.Text;
using Dd2Accessibility.Licensing;
using Diagnostics;
using Newtonsoft.Json;

namespace AccessibilityAnnouncements;

internal static class LicenseLoader
{
  internal static LicenseValidationResult LoadLicense()
  {
    ModLog.LogNotice(StringTable.StartingLicenseValidation());

    string machineCode;
    // Without a machine code no check can be made, so the result is Unavailable and its machine
    // code is null.
    if (!MachineCodeProvider.TryGetMachineCode(out machineCode))
    {
      return new LicenseValidationResult(
        LicenseMode.Unavailable,
        null,
        StringTable.CouldNotGenerateMachineCodeUnlicensed());
    }

    ModLog.LogNotice(StringTable.MachineCodeGenerated());

    // The license file is looked up beside the mod's own assembly, not in the process's working
    // directory.
    string assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
    if (string.IsNullOrWhiteSpace(assemblyPath))
    {
      ModLog.LogError2(StringTable.CouldNotResolveLicenseDirectory());
      return new LicenseValidationResult(
        LicenseMode.Unavailable,
        machineCode,
        StringTable.AssemblyDirectoryUnavailableUnlicensed());
    }

    string licensePath = Path.Combine(assemblyPath, StringTable.LicenseFileName());
    // A missing file counts as a first run: the trial is bootstrapped and Created is returned at
    // once, so no evaluation happens on this call.
    if (!File.Exists(licensePath))
    {
      ModLog.LogNotice(StringTable.NoLicenseFileFoundStartingTrial());
      BootstrapTrial(assemblyPath, machineCode);
      ModLog.LogNotice(StringTable.CreatedTrialLicenseFile());
      return new LicenseValidationResult(
        LicenseMode.Created,
        machineCode,
        StringTable.NoLicenseFileFoundStartedTrial());
    }

    SignedLicense license;
    // Only I/O, access and JSON errors are turned into a Corrupt result. Any other exception from
    // reading or parsing propagates to the caller.
    try
    {
      license = JsonConvert.DeserializeObject<SignedLicense>(File.ReadAllText(licensePath, Encoding.UTF8));
    }
    catch (Exception exception) when (
      exception is IOException ||
      exception is UnauthorizedAccessException ||
      exception is JsonException)
    {
      ModLog.LogError2(String.Format(StringTable.CouldNotReadLicenseFileContentUnlicensed(), exception));
      return new LicenseValidationResult(
        LicenseMode.Corrupt,
        machineCode,
        StringTable.LicenseFileCouldNotBeReadUnlicensed());
    }

    // UtcNow is read once here and passed in, so the evaluation uses a single point in time.
    // Whatever mode it chooses is returned unchanged after logging.
    LicenseValidationResult result = LicenseChecks.EvaluateLicense(license, machineCode, DateTimeOffset.UtcNow);
    ModLog.LogNotice(StringTable.LicenseStatePrefix() + result.MessageKey);
    return result;
  }

  /// <summary>
  /// Writes the machine code plus a newline, in UTF-8, to the trial machine id file beside the
  /// assembly, replacing any existing one. A failed write is only logged, so LoadLicense still
  /// reports Created.
  /// </summary>
  private static void BootstrapTrial(string assemblyPath, string machineCode)
  {
    try
    {
      File.WriteAllText(Path.Combine(assemblyPath, StringTable.TrialMachineIdFileName()), machineCode + Environment.NewLine, Encoding.UTF8);
    }
    catch (Exception exception) when (
      exception is IOException ||
      exception is UnauthorizedAccessException)
    {
      ModLog.LogError2(String.Format(StringTable.CouldNotWriteTrialMachineIdFileErrorFormat(), exception));
    }
  }
}
