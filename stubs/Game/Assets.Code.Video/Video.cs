// Stand-in for the game's Assets.Code.Video types, written from the add-on's callers.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using Assets.Code.Game;

namespace Assets.Code.Video
{
    /// <summary>
    /// Stand-in for the game's MovieScreenBhv.
    /// </summary>
    public class MovieScreenBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetSkipDialogVisible(bool isVisible)
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's VideoPlayerControllerBhv.
    /// </summary>
    public class VideoPlayerControllerBhv : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Play(string videoId, Action onComplete, bool isSkippable, CinematicGameModeChangeType changeType, GameModeType gameModeType)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnPlayCinematic()
        {
        }
    }
}
