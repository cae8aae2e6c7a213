// Plain stand-in for TextMeshPro: text components that hold what the scripts set and read, an input
// field with limit, read-only and change events, and a dropdown value. No text is laid out.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { Left, Center, Right }

    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2 }

    public enum TextWrappingModes { NoWrap, Normal }

    public class TMP_FontAsset : ScriptableObject { }

    public static class TMP_Settings
    {
        /// <summary>
        /// Always null in this stub, unlike TextMeshPro, which returns the default font asset from
        /// its settings.
        /// </summary>
        public static TMP_FontAsset defaultFontAsset => null;
    }

    public class TMP_Text : Graphic
    {
        public string text = "";
        public float fontSize = 36f;
        public TextAlignmentOptions alignment;
        public FontStyles fontStyle;
        public TMP_FontAsset font;
        public TextWrappingModes textWrappingMode = TextWrappingModes.Normal;

        public bool enableWordWrapping
        {
            get => textWrappingMode == TextWrappingModes.Normal;
            set => textWrappingMode = value ? TextWrappingModes.Normal : TextWrappingModes.NoWrap;
        }

        /// <summary>A plain estimate: half the font size a character, on the longest line.</summary>
        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in (text ?? "").Split('\n')) longest = Math.Max(longest, line.Length);
                return longest * fontSize * 0.5f;
            }
        }

        public float preferredHeight => (text ?? "").Split('\n').Length * fontSize * 1.2f;

        public void ForceMeshUpdate() { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public TMP_Text textComponent;
        public bool readOnly;
        public int caretPosition;
        private int limit;
        private string current = "";

        public int characterLimit
        {
            get => limit;
            set
            {
                limit = Math.Max(0, value);
                text = current;
            }
        }

        public string text
        {
            get => current;
            set
            {
                string next = value ?? "";
                if (limit > 0 && next.Length > limit) next = next.Substring(0, limit);
                if (next == current) return;
                current = next;
                if (textComponent != null) textComponent.text = current;
                onValueChanged.Invoke(current);
            }
        }

        public void ActivateInputField() { }
    }

    public class TMP_Dropdown : Selectable
    {
        /// <summary>
        /// A plain field in this stub, so setting it sends no change event. TextMeshPro's
        /// TMP_Dropdown.value setter invokes onValueChanged.
        /// </summary>
        public int value;

        public void SetValueWithoutNotify(int input) => value = input;
    }
}
