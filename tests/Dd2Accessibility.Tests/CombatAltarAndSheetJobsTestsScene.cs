using Assets.Code.Game;
using Assets.Code.Inputs;
using UnityEngine;
using UnityEngine.UI;

namespace Dd2Accessibility.Tests
{
    /// <summary>
    /// The shared scene as the combat, altar and character sheet jobs' tests build on it: game
    /// components with a button and a label, placed along a row.
    /// </summary>
    internal sealed class CombatSheetScene : TestScene
    {
        public CombatSheetScene(GameModeType mode, InputSystemBhv.InputDevice device)
            : base(mode, device)
        {
        }

        /// <summary>A game component with a Button on its object and a visible label under it, at x.</summary>
        public T Labelled<T>(string label, Component parent = null, float x = 0f) where T : Component
        {
            GameObject placed = Make(label + " " + typeof(T).Name, parent);
            placed.transform.position = new Vector3(x, 0f, 0f);
            T made = placed.AddComponent<T>();
            if (made.GetComponent<Selectable>() == null)
            {
                made.gameObject.AddComponent<Button>();
            }

            Label(label, made);
            return made;
        }
    }
}
