using System.Linq;
using Dd2Accessibility.Services;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

namespace Dd2Accessibility.Tests
{
    [Collection("Plugin")]
    public sealed class GlobalAndMenuJobsTests
    {
        private readonly ITestOutputHelper _out;

        public GlobalAndMenuJobsTests(PluginFixture fixture, ITestOutputHelper output)
        {
            _out = output;
        }

        [Fact]
        public void Probe()
        {
            ScreenReader.Clear();
            EventSystem events = new GameObject("events").AddComponent<EventSystem>();
            GameObject menu = new GameObject("menu");
            Button a = new GameObject("a").AddComponent<Button>();
            a.transform.SetParent(menu.transform);
            a.gameObject.AddComponent<TextMeshProUGUI>().text = "Continue";
            events.SetSelectedGameObject(a.gameObject);
            _out.WriteLine("sel: " + string.Join("|", ScreenReader.Spoken));
            ScreenReader.Clear();
            Keyboard.Press("Ctrl+Shift+H");
            _out.WriteLine("help: " + string.Join("|", ScreenReader.Spoken));
            ScreenReaderService.Say("one");
            ScreenReader.Clear();
            Keyboard.Press("Shift+F2");
            _out.WriteLine("hist: " + string.Join("|", ScreenReader.Spoken.Select(s => s.Replace("\0", "<0>"))));
            foreach (string chord in new[] { "Ctrl+Shift+S", "Alt+Ctrl+Shift+S", "Ctrl+Shift+G", "Ctrl+Shift+Home", "Ctrl+Shift+End", "Ctrl+Shift+Page Up", "Ctrl+Shift+Page Down", "Ctrl+Shift+N", "Ctrl+Shift+M", "Ctrl+Shift+Z", "Shift+F1" })
            {
                ScreenReader.Clear();
                int n = Keyboard.Press(chord);
                _out.WriteLine("P: " + chord + " n=" + n + " -> " + string.Join("|", ScreenReader.Spoken.Select(s => s.Replace("\0", "<0>"))));
            }
            Object.Destroy(menu);
            Object.Destroy(events.gameObject);
        }
    }
}
