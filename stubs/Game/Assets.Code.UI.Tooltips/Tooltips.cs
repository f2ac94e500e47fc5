// Stand-in for the game's Assets.Code.UI.Tooltips types, written from the add-on's callers.
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI.Tooltips
{
    /// <summary>
    /// Stand-in for the game's ItemTooltipBhv.
    /// </summary>
    public class ItemTooltipBhv : MonoBehaviour
    {
    }

    /// <summary>
    /// Stand-in for the game's LocalizedTextTooltipBhv.
    /// </summary>
    public class LocalizedTextTooltipBhv : MonoBehaviour
    {
        public string Text { get; set; }
    }

    /// <summary>
    /// Stand-in for the game's TextTooltipBhv.
    /// </summary>
    public class TextTooltipBhv : MonoBehaviour
    {
        private string m_TextToDisplay;
    }
}
