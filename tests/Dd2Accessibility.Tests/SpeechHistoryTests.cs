/*
 * Checks the speech history kept by ScreenReaderService: stepping back and forth through spoken
 * lines, what is said when there is no history, and the cap on stored entries. Each test
 * initializes the service and clears ScreenReader's captured output first, so the assertions see
 * only what the history readback speaks.
 */
using Dd2Accessibility.Localization;
using Dd2Accessibility.Services;
using Xunit;

namespace Dd2Accessibility.Tests
{
    [Collection("Plugin")]
    public sealed class SpeechHistoryTests
    {
        [Fact]
        public void HistoryStepsBackAndForthAndStopsAtBothEnds()
        {
            ScreenReaderService.Initialize();
            ScreenReader.Clear();
            ScreenReaderService.ReadPreviousHistory();
            ScreenReaderService.Say("one");
            ScreenReaderService.Say("two");
            // The repeated "two" and the blank string are expected not to become entries, so the
            // history holds one, two, three.
            ScreenReaderService.Say("two");
            ScreenReaderService.Say("  ");
            ScreenReaderService.Say("three");
            ScreenReader.Clear();

            ScreenReaderService.ReadPreviousHistory();
            ScreenReaderService.ReadPreviousHistory();
            ScreenReaderService.ReadPreviousHistory();
            ScreenReaderService.ReadNextHistory();
            ScreenReaderService.ReadNextHistory();
            ScreenReaderService.ReadNextHistory();

            // Trace: starting from the newest entry, stepping back gives two and one, then one
            // again at the oldest end; stepping forward gives two and three, then three again at
            // the newest end.
            Assert.Equal(new[] { "two", "one", "one", "two", "three", "three" }, ScreenReader.Spoken);
            ScreenReader.Clear();
        }

        [Fact]
        public void EmptyHistorySaysSoAndTheLimitDropsTheOldest()
        {
            ScreenReaderService.Initialize();
            ScreenReader.Clear();
            ScreenReaderService.ReadNextHistory();
            Assert.Equal(new[] { Loc.Get(LocKeys.NoMessageHistory) }, ScreenReader.Spoken);

            // One entry more than the limit pushes out entry 0. Stepping back limit+1 times
            // reaches entry 1, the oldest one left, and the extra steps repeat it.
            for (int i = 0; i < ModConfig.SpeechHistoryMaxEntries + 1; i++)
            {
                ScreenReaderService.Say("entry " + i);
            }

            ScreenReader.Clear();
            for (int i = 0; i < ModConfig.SpeechHistoryMaxEntries + 1; i++)
            {
                ScreenReaderService.ReadPreviousHistory();
            }

            Assert.Equal("entry 1", ScreenReader.Spoken[ScreenReader.Spoken.Count - 1]);
            ScreenReader.Clear();
        }
    }
}
