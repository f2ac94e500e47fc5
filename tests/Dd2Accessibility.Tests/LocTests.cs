/*
 * Checks that Loc.Get fills a format entry with its arguments and returns an unknown key
 * unchanged, even when arguments are passed.
 */
using Dd2Accessibility.Localization;
using Xunit;

namespace Dd2Accessibility.Tests
{
    [Collection("Plugin")]
    public sealed class LocTests
    {
        [Fact]
        public void GetFormatsTheTableTextAndGivesBackAnUnknownKey()
        {
            Assert.Contains("Ann", Loc.Get(LocKeys.CreditsLineFormat, 2, 5, "Ann"));
            Assert.Contains("5", Loc.Get(LocKeys.CreditsLineFormat, 2, 5, "Ann"));
            Assert.Equal("no.such.key", Loc.Get("no.such.key", 1));
        }
    }
}
