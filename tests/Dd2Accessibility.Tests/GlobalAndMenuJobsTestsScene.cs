using Assets.Code.Game;
using Assets.Code.UI.Screens;
using UnityEngine;

namespace Dd2Accessibility.Tests
{
    /// <summary>
    /// The shared scene as the global and menu jobs' tests see it: the main menu by default, with
    /// helpers that build screens and select without the focus speech counting.
    /// </summary>
    internal sealed class MenuScene : TestScene
    {
        public MenuScene(GameModeType mode = GameModeType.MAIN_MENU)
            : base(mode)
        {
        }

        /// <summary>
        /// A new object carrying T (and a UiScreenBhv), put on top of the screen stack.
        /// </summary>
        public T Screen<T>(string name) where T : Component
        {
            GameObject screen = Make(name);
            T widget = typeof(T) == typeof(UiScreenBhv) ? null : screen.AddComponent<T>();
            UiScreenBhv ui = screen.AddComponent<UiScreenBhv>();
            Push(ui);
            return widget ?? (T)(Component)ui;
        }

        /// <summary>
        /// Selects without the focus speech counting: the spoken list is cleared afterwards.
        /// </summary>
        public void Select(Component target)
        {
            Events.SetSelectedGameObject(target == null ? null : target.gameObject);
            ScreenReader.Clear();
        }
    }
}
