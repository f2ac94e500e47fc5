// Stand-in for the game's Assets.Code.Inn.Presentation types, written from the add-on's callers.
using System.Runtime.CompilerServices;
using UnityEngine;
using Assets.Code.Game;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;

namespace Assets.Code.Inn.Presentation
{
    /// <summary>
    /// Stand-in for the game's BiomeChoiceBhv.
    /// </summary>
    public class BiomeChoiceBhv : MonoBehaviour
    {
    }

    /// <summary>
    /// Stand-in for the game's InnPresentationBhv.
    /// </summary>
    public class InnPresentationBhv : SingletonMonoBehaviour<InnPresentationBhv>
    {
        public bool m_hasSubScreensActive;

        public bool HasSubScreensActive()
        {
            return m_hasSubScreensActive;
        }

        public void OnDisabledEmbarkClick()
        {
        }

        public void OnEmbark()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSubScreenPop(ISubscreenContent subScreen)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
        }
    }
}
