// Stand-in for TextMeshPro: TMP_Text (text, color, richText, preferredHeight, rectTransform), TextMeshProUGUI,
// TextMeshPro and TMP_InputField (text, onEndEdit, focus: ActivateInputField, DeactivateInputField, isFocused).
using UnityEngine;
using UnityEngine.Events;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
        public Color color = Color.white;
        public bool richText = true;

        /// <summary>
        /// Here the height is 20 per line of text, whereas TextMeshPro measures the laid-out
        /// glyphs.
        /// </summary>
        public float preferredHeight => (text ?? "").Split('\n').Length * 20f;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TMP_InputField : MonoBehaviour
    {
        public class SubmitEvent : UnityEvent<string>
        {
        }

        public string text = "";
        public SubmitEvent onEndEdit = new SubmitEvent();

        public bool isFocused { get; private set; }

        public void ActivateInputField() => isFocused = true;

        public void DeactivateInputField() => isFocused = false;
    }
}
