// Stand-in for the game's Assets.Code.Options types, written from the add-on's callers.
using System.Collections.Generic;
using Assets.Code.UI.Options;
using Assets.Code.Utils;

namespace Assets.Code.Options
{
    /// <summary>
    /// Stand-in for the game's OptionsGame.
    /// </summary>
    public class OptionsGame : Singleton<OptionsGame>
    {
        public ProfileOptions ProfileOptions { get; set; } = new ProfileOptions();
    }

    /// <summary>
    /// Stand-in for the game's per-profile option values.
    /// </summary>
    public class ProfileOptions
    {
        public readonly Dictionary<OptionsValue, bool> m_boolValues = new Dictionary<OptionsValue, bool>();

        public bool GetBoolValue(OptionsValue option)
        {
            return option != null && m_boolValues.TryGetValue(option, out bool value) && value;
        }
    }
}
