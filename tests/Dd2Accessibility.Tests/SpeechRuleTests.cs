/*
 * Checks the repeat filter, which refuses a second identical text for the same id until Reset, and
 * the log sanitizer.
 */
using AccessibilityAnnouncements;
using Dd2Accessibility.Text;
using Xunit;

namespace Dd2Accessibility.Tests
{
    public sealed class SpeechRuleTests
    {
        [Fact]
        public void RepeatFilterRefusesOnlyTheSameObjectWithTheSameText()
        {
            RepeatedTextFilter filter = new RepeatedTextFilter();

            Assert.True(filter.TryAccept(1, "Sword"));
            Assert.False(filter.TryAccept(1, "Sword"));
            Assert.True(filter.TryAccept(2, "Sword"));
            Assert.True(filter.TryAccept(2, "Shield"));
            filter.Reset();
            Assert.True(filter.TryAccept(2, "Shield"));
        }

        [Fact]
        public void ForLogStripsTagsFoldsWhitespaceAndTurnsNullToEmpty()
        {
            // The br tag leaves a space between the slash and 30, while the color tags leave
            // nothing; the tab and edge spaces are folded or trimmed.
            Assert.Equal("Hp 12 / 30", TextSanitizer.ForLog("  <color=#f00>Hp</color>\t12 /<br>30 "));
            Assert.Equal(string.Empty, TextSanitizer.ForLog(null));
        }
    }
}
