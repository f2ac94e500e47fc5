// Stand-in for the game's Assets.Code.CommonLogic.Pooling types, written from the add-on's callers.
using UnityEngine;

namespace Assets.Code.CommonLogic.Pooling
{
    /// <summary>
    /// Stand-in for the game's GameObjectPoolBhv.
    /// </summary>
    public class GameObjectPoolBhv : MonoBehaviour
    {
    }
}
