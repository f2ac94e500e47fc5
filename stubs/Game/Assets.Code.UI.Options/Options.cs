// Stand-in for the game's Assets.Code.UI.Options types, written from the add-on's callers.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Assets.Code.UI.Options
{
    /// <summary>
    /// Stand-in for the game's OptionsItemBhv.
    /// </summary>
    public class OptionsItemBhv : MonoBehaviour
    {
        public OptionsValue OptionValue { get; set; }

        public float m_profileValue;

        public float GetProfileValue(GameObject target)
        {
            return m_profileValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSliderValueChanged()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnOptionsToggle()
        {
        }
    }

    /// <summary>
    /// Stand-in for the game's OptionsValue.
    /// </summary>
    public class OptionsValue
    {
        public static readonly OptionsValue CONTROLLER_TOGGLE_TOOLTIP = new OptionsValue { m_locKey = "CONTROLLER_TOGGLE_TOOLTIP", m_optionGroup = OptionGroup.Controls, m_optionType = OptionType.Toggle };

        /// <summary>
        /// Option groups the add-on reads.
        /// </summary>
        public enum OptionGroup
        {
            Controls,
            Game,
            Gameplay,
            Graphics,
            INPUT,
            Setting
        }

        /// <summary>
        /// Option kinds the add-on reads.
        /// </summary>
        public enum OptionType
        {
            Bool,
            Float,
            Toggle
        }

        public string m_locKey;
        public OptionGroup m_optionGroup;
        public OptionType m_optionType;
    }

    /// <summary>
    /// Stand-in for the game's RebindInputActionBhv.
    /// </summary>
    public class RebindInputActionBhv : MonoBehaviour
    {
        private InputActionRebindingExtensions.RebindingOperation m_currentRebindingOperation;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RefreshLabels()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ResetBinding()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearBinding()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnInputActionSelected(int index)
        {
        }
    }
}
