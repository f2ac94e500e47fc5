// Stand-in for the game's Assets.Code.Audio.Narration types, written from the add-on's callers.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Assets.Code.Audio.Narration
{
    /// <summary>
    /// Stand-in for the game's NarrationType.
    /// </summary>
    public enum NarrationType
    {
        LOATHING_LEVEL
    }

    /// <summary>
    /// Stand-in for the game's NarrationMgr.
    /// </summary>
    public class NarrationMgr
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Queue(NarrationType narrationType, IReadOnlyList<string> queueTags)
        {
        }
    }
}
