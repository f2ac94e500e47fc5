// Stand-in for the game's Code.Kingdom.UI types, written from the add-on's callers.
using UnityEngine;

namespace Code.Kingdom.UI
{
    /// <summary>
    /// Stand-in for the game's KingdomStorageButtonSelectHelper.
    /// </summary>
    public class KingdomStorageButtonSelectHelper : MonoBehaviour
    {
    }
}
