// Stand-in for the game's Assets.Code.Platform types, written from the add-on's callers.
using Assets.Code.Utils;

namespace Assets.Code.Platform
{
    /// <summary>
    /// Stand-in for the game's PlatformMgr.
    /// </summary>
    public class PlatformMgr : Singleton<PlatformMgr>
    {
        public bool VirtualKeyboardActive { get; set; }
    }
}
