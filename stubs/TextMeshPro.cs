// Stand-in for TextMeshPro (TMPro): a text component that holds what it is given and draws nothing.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
        public TMP_FontAsset font;
        public Material fontSharedMaterial;
        public float fontSize = 36f;
        public float fontSizeMax = 72f;
        public bool enableAutoSizing;
        public Color color;
        public TextAlignmentOptions alignment;
        public TextWrappingModes textWrappingMode;
        public TextOverflowModes overflowMode;
        public bool raycastTarget = true;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_FontAsset : ScriptableObject { }

    public enum TextAlignmentOptions { Top }

    public enum TextWrappingModes { NoWrap }

    public enum TextOverflowModes { Overflow }
}
