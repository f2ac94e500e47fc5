// Stand-in for the game's Assets.Code.Gang types, written from the add-on's callers.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;
using Assets.Code.Library;

namespace Assets.Code.Gang
{
    /// <summary>
    /// Stand-in for the game's KingdomGangDisclaimerStep.
    /// </summary>
    public class KingdomGangDisclaimerStep : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnEnterComplete()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnReturnComplete()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's KingdomSelectGangItem.
    /// </summary>
    public class KingdomSelectGangItem : Selectable
    {
        public ResourceGang Gang { get; set; }
        public string GangId { get; set; }
    }

    /// <summary>
    /// Stand-in for the game's ResourceGang.
    /// </summary>
    public class ResourceGang : SerializedLibraryElement<ResourceGang>
    {
    }
}
