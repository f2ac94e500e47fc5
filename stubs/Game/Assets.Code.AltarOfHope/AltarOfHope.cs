// Stand-in for the game's Assets.Code.AltarOfHope types, written from the add-on's callers.
using UnityEngine;
using Assets.Code.Utils;

namespace Assets.Code.AltarOfHope
{
    /// <summary>
    /// Stand-in for the game's AltarOfHopeBhv.
    /// </summary>
    public class AltarOfHopeBhv : SingletonMonoBehaviour<AltarOfHopeBhv>
    {
        public bool IsIntro { get; set; }
    }

    /// <summary>
    /// Stand-in for the game's AltarRegionTag.
    /// </summary>
    public class AltarRegionTag
    {
        public string RegionKey { get; set; }
        public GameObject SubScreenPrefab { get; set; }
    }
}
