// Stand-in for the game's Assets.Code.Bark types, written from the add-on's callers.
using System.Runtime.CompilerServices;
using UnityEngine;
using Assets.Code.Data;
using Assets.Code.Source;

namespace Assets.Code.Bark
{
    /// <summary>
    /// Stand-in for the game's BarkDisplayType.
    /// </summary>
    public class BarkDisplayType
    {
        public string m_name;

        public string GetName()
        {
            return m_name;
        }
    }

    /// <summary>
    /// Stand-in for the game's BarkInstanceBhv.
    /// </summary>
    public class BarkInstanceBhv : MonoBehaviour
    {
        public DataContextBhv DataContext { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Populate(uint actorGuid, string barkId, BarkDisplayType barkDisplayType, SourceType sourceType, string sourceId)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Populate(Transform followTransform, bool followOffscreen, string barkId, BarkDisplayType barkDisplayType, SourceType sourceType, string sourceId)
        {
        }
    }
}
