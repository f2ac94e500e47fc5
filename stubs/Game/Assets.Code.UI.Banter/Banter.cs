// Stand-in for the game's Assets.Code.UI.Banter types, written from the add-on's callers.
using System.Runtime.CompilerServices;
using UnityEngine;
using Assets.Code.Inputs;

namespace Assets.Code.UI.Banter
{
    /// <summary>
    /// Stand-in for the game's HeroRibbonContainerBhv.
    /// </summary>
    public class HeroRibbonContainerBhv : MonoBehaviour
    {
        public bool AreRibbonsActive { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleNextActor(string actionname, InputActionDelegateValues values)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandlePrevActor(string actionname, InputActionDelegateValues values)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddListeners()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveListeners()
        {
        }
    }
}
