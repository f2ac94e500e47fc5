// Stand-in for the game's Assets.Code.UI.HeroSelect types, written from the add-on's callers.
using System.Runtime.CompilerServices;
using UnityEngine;
using Assets.Code.Actor;

namespace Assets.Code.UI.HeroSelect
{
    /// <summary>
    /// Stand-in for the game's HeroSelectActorUIBhv.
    /// </summary>
    public class HeroSelectActorUIBhv : MonoBehaviour
    {
        public bool m_isLocked;

        public uint ActorGuid { get; set; }
        public ActorInstance ActorInstance { get; set; }
        public bool IsRosterSlot { get; set; }

        public bool IsLocked()
        {
            return m_isLocked;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSelect()
        {
        }
    }
}
