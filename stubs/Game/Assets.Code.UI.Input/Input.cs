// Stand-in for the game's Assets.Code.UI.Input types, written from the add-on's callers.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Assets.Code.UI.Input
{
    /// <summary>
    /// Stand-in for the game's ButtonHoverBhv.
    /// </summary>
    public class ButtonHoverBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSelect()
        {
        }
    }
}
