// Stand-in for the game's Assets.Code.UI.Mods types, written from the add-on's callers.
using System.Runtime.CompilerServices;
using UnityEngine;
using Assets.Code.Profile;

namespace Assets.Code.UI.Mods
{
    /// <summary>
    /// Stand-in for the game's ImportModProfileBhv.
    /// </summary>
    public class ImportModProfileBhv : MonoBehaviour
    {
        public ProfileInstance ProfileInstance { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnEditNameButtonPressed()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnEditNameComplete()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's ModItemBhv.
    /// </summary>
    public class ModItemBhv : MonoBehaviour
    {
        public ModData data;

        public bool IsOn { get; set; }
        public string ModName { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnToggle()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnExpandButtonPressed()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's mod description data.
    /// </summary>
    public class ModData
    {
        public string description;
        public string expandedDescription;
        public string metaData;
    }
}
