// Stand-in for the game's Assets.Code.Subtitles types, written from the add-on's callers.
using System.Runtime.CompilerServices;
using Assets.Code.Data;

namespace Assets.Code.Subtitles
{
    /// <summary>
    /// Stand-in for the game's SubtitlesUtils.
    /// </summary>
    public class SubtitlesUtils
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TryUpdateDisplay(bool isBecomingActive, string locKey, DataContextBhv dataContextBhv)
        {
        }
    }
}
