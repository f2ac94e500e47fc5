// Stand-in for the TextMesh Pro text components (TMPro): text, drop-down, input field, sprite asset.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        public string text { get; set; } = string.Empty;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    /// <summary>A drop-down; setting value to a new index raises onValueChanged.</summary>
    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }

        private int index;

        public List<OptionData> options { get; set; } = new List<OptionData>();

        public TMP_Text captionText { get; set; }

        public TMP_Text itemText { get; set; }

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public int value
        {
            get => index;
            // Stores any index exactly as given, unlike TMP_Dropdown, which clamps the value to
            // the option range and refreshes the caption.
            set
            {
                if (index != value)
                {
                    index = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }

    /// <summary>A text field; setting text to a new string raises onValueChanged.</summary>
    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public class SubmitEvent : UnityEvent<string>
        {
        }

        private string current = string.Empty;

        public string text
        {
            get => current;
            set
            {
                value ??= string.Empty;
                if (current != value)
                {
                    current = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        public bool isFocused { get; set; }

        public bool shouldActivateOnSelect { get; set; } = true;

        public Graphic placeholder { get; set; }

        public TMP_Text textComponent { get; set; }

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
    }

    public class TMP_SpriteCharacter
    {
        public string name { get; set; }
    }

    public class TMP_SpriteAsset : Object
    {
        public List<TMP_SpriteCharacter> spriteCharacterTable { get; set; } = new List<TMP_SpriteCharacter>();
    }
}
