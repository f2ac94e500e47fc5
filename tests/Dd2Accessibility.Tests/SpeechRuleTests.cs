using AccessibilityAnnouncements;
using Dd2Accessibility.Text;
using Dd2Accessibility.UI;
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
        public void SubtitleIsSpokenSanitizedOnceUntilReset()
        {
            SubtitleSpeechDecision decision = new SubtitleSpeechDecision();

            Assert.True(decision.ShouldSpeak("<b>Run</b>,\n  fool", out string speech));
            Assert.Equal("Run, fool", speech);
            Assert.False(decision.ShouldSpeak("Run,   fool", out _));
            Assert.False(decision.ShouldSpeak("<i> </i>", out _));
            decision.Reset();
            Assert.True(decision.ShouldSpeak("Run, fool", out _));
        }

        [Fact]
        public void ForLogStripsTagsFoldsWhitespaceAndTurnsNullToEmpty()
        {
            Assert.Equal("Hp 12 / 30", TextSanitizer.ForLog("  <color=#f00>Hp</color>\t12 /<br>30 "));
            Assert.Equal(string.Empty, TextSanitizer.ForLog(null));
        }
    }
}
