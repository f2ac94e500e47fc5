/*
 * Checks the licence gate from three sides. It checks what the shared plug-in spoke when Awake
 * found no signed licence, and how LicenseChecks.EvaluateLicense classifies a licence against the
 * host's machine code and a fixed clock. It also checks what the private failure announcer speaks
 * and copies. All three tests join the "Plugin" collection, so they see the one PluginFixture
 * built before them.
 */
using System;
using System.Reflection;
using Dd2Accessibility.Licensing;
using Dd2Accessibility.Localization;
using UnityEngine;
using Xunit;

namespace Dd2Accessibility.Tests
{
    [Collection("Plugin")]
    public sealed class LicenseTests
    {
        private readonly PluginFixture _fixture;

        public LicenseTests(PluginFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void StartWithoutSignedMessageSpeaksRefusalAndStartsNothing()
        {
            // SpokenAtStart was captured during Awake, before the protected features ran, and must
            // hold the refusal line alone.
            Assert.Equal(new[] { Loc.Get("license.error") }, _fixture.SpokenAtStart);
            // Loc.Get hands back an unknown key unchanged, so this proves the refusal came from
            // the text table.
            Assert.NotEqual("license.error", Loc.Get("license.error"));
        }

        [Fact]
        public void LicenceForAnotherMachineExpiredOrBadlySignedIsNotAuthorized()
        {
            Assert.True(MachineCodeProvider.TryGetMachineCode(out string machine));
            // A fixed clock keeps expiry exact: 30 days ahead is still valid, one day back has
            // expired.
            DateTimeOffset now = new DateTimeOffset(2026, 12, 13, 0, 0, 0, TimeSpan.Zero);

            // None of these signatures is a real one, yet the first two must report MachineChanged
            // and Expired, so those outcomes win over a signature failure.
            LicenseValidationResult other = LicenseChecks.EvaluateLicense(
                new SignedLicense { MachineCode = "OTHER", ExpiresUtc = now.AddDays(30), Signature = "AAAA" }, machine, now);
            LicenseValidationResult expired = LicenseChecks.EvaluateLicense(
                new SignedLicense { MachineCode = machine, ExpiresUtc = now.AddDays(-1), Signature = "AAAA" }, machine, now);
            LicenseValidationResult badSignature = LicenseChecks.EvaluateLicense(
                new SignedLicense { MachineCode = machine, ExpiresUtc = now.AddDays(30), Signature = "not base64" }, machine, now);

            // The result carries the host's code, not the licence's "OTHER".
            Assert.Equal((LicenseMode.MachineChanged, false, machine), (other.Decision, other.IsAuthorized, other.MachineCode));
            Assert.Equal((LicenseMode.Expired, false), (expired.Decision, expired.IsAuthorized));
            Assert.Equal((LicenseMode.InvalidSignature, false), (badSignature.Decision, badSignature.IsAuthorized));
            Assert.False(LicenseChecks.VerifySignature(new byte[] { 1, 2, 3 }, new byte[256]));
        }

        [Fact]
        public void MachineChangeCopiesTheCodeAndSpeaksItsMessage()
        {
            MethodInfo announce = typeof(CorePlugin).GetMethod("AnnounceLicenseFailure", BindingFlags.Static | BindingFlags.NonPublic);
            ScreenReader.Clear();
            GUIUtility.systemCopyBuffer = string.Empty;

            // The method is private and static, so it is invoked with a null target and the result
            // as its only argument.
            announce.Invoke(null, new object[] { new LicenseValidationResult(LicenseMode.MachineChanged, "ABC123", "license.machine_changed") });
            announce.Invoke(null, new object[] { new LicenseValidationResult(LicenseMode.Expired, "ABC123", "license.expired") });

            Assert.Equal("ABC123", GUIUtility.systemCopyBuffer);
            Assert.Equal(new[] { Loc.Get("license.machine_changed"), Loc.Get("license.expired") }, ScreenReader.Spoken);
            ScreenReader.Clear();
        }
    }
}
