// Stand-in for the game's Assets.Code.UI.DataContext types, written from the add-on's callers.
using System.Runtime.CompilerServices;
using UnityEngine;
using Assets.Code.Data;

namespace Assets.Code.UI.DataContext
{
    /// <summary>
    /// Stand-in for the game's UiDisplayTextBhv.
    /// </summary>
    public class UiDisplayTextBhv : MonoBehaviour
    {
        public DataContextBhv DataContext { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnChange(IReadDataContextValue value)
        {
        }
    }
}
