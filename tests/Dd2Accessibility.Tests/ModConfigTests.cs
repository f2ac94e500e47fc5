/*
 * Checks that ModConfig reads its settings through the ConfigFile it was last initialized with.
 * Binding strings come back normalized: outer spaces go, and blank or bare values turn into full
 * chords such as Shift+F2 and Shift+F3. The speech history limit is clamped on every read. Each
 * test swaps in a fresh ConfigFile and restores the plug-in's own config in finally, because
 * ModConfig keeps it statically for the later tests.
 */
using App.Text;
using BepInEx.Configuration;
using Xunit;

namespace Dd2Accessibility.Tests
{
    [Collection("Plugin")]
    public sealed class ModConfigTests
    {
        private readonly PluginFixture _fixture;

        public ModConfigTests(PluginFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void KeyBindingsAreNormalizedAsRead()
        {
            ConfigFile config = new ConfigFile();
            // Bound before Initialize so ModConfig finds these values; an entry never bound here,
            // such as the combat status binding, keeps its default.
            config.Bind("General", "SpeechHistoryPreviousBinding", "", "").Value = "  ";
            config.Bind("General", "SpeechHistoryNextBinding", "", "").Value = "F3";
            config.Bind("General", "CombatNextActorBinding", "", "").Value = " Ctrl+Alt+N ";
            try
            {
                ModConfig.Initialize(config);

                Assert.Equal("Shift+F2", ModConfig.SpeechHistoryPreviousBinding);
                Assert.Equal("Shift+F3", ModConfig.SpeechHistoryNextBinding);
                Assert.Equal("Ctrl+Alt+N", ModConfig.CombatNextActorBinding);
                Assert.Equal("Ctrl+Shift+S", ModConfig.CombatCurrentActorStatusBinding);
            }
            finally
            {
                ModConfig.Initialize(_fixture.Plugin.Config);
            }
        }

        [Fact]
        public void SpeechHistoryLimitIsClampedOnRead()
        {
            ConfigFile config = new ConfigFile();
            ConfigEntry<int> limit = config.Bind(StringTable.CachedText33(), "SpeechHistoryMaxEntries", 100, "");
            try
            {
                ModConfig.Initialize(config);
                // The limit is read live, so values set after Initialize still apply, clamped to
                // 10..500: 5 gives 10, 1000 gives 500 and 100 stays.
                limit.Value = 5;
                Assert.Equal(10, ModConfig.SpeechHistoryMaxEntries);
                limit.Value = 1000;
                Assert.Equal(500, ModConfig.SpeechHistoryMaxEntries);
                limit.Value = 100;
                Assert.Equal(100, ModConfig.SpeechHistoryMaxEntries);
            }
            finally
            {
                ModConfig.Initialize(_fixture.Plugin.Config);
            }
        }
    }
}
