// Stand-in for the game's Assets.Code.UI.Canvases types, written from the add-on's callers.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Assets.Code.UI.Canvases
{
    /// <summary>
    /// Stand-in for the game's AcademicViewUiBhv.
    /// </summary>
    public class AcademicViewUiBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Populate(uint actorGuid, bool transitionToActor)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetInactive()
        {
            gameObject.SetActive(false);
        }
    }
}
