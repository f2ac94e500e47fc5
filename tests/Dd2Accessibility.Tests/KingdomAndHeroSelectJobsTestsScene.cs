using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Kingdom;

namespace Dd2Accessibility.Tests
{
    /// <summary>
    /// The shared scene as the kingdom and hero select jobs' tests see it: the game mode is left as
    /// it is (the tests set it where it matters), and the kingdom is dropped again on Dispose.
    /// </summary>
    internal sealed class KingdomAndHeroSelectJobsScene : TestScene
    {
        public KingdomAndHeroSelectJobsScene(InputSystemBhv.InputDevice device = InputSystemBhv.InputDevice.KEYBOARD)
            : base(GameModeMgr.CurrentMode, device)
        {
            OnDispose(() => KingdomBhv.Instance = null);
        }
    }
}
