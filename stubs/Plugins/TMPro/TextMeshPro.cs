// Stand-in for TextMeshPro (TMPro): text components holding their text and colour; nothing is rendered.
namespace TMPro
{
    using UnityEngine;

    /// <summary>What both text components share: the text and its colour.</summary>
    public class TMP_Text : MonoBehaviour
    {
        public string text = string.Empty;
        public Color color = Color.white;

        /// <summary>The colour's alpha, as TextMeshPro exposes it on its own.</summary>
        public float alpha
        {
            get { return color.a; }
            set { color.a = value; }
        }
    }

    /// <summary>Text on a UI canvas.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>Text placed in the world (banners, height signs, pickup scores).</summary>
    public class TextMeshPro : TMP_Text
    {
    }

    public class TMP_InputField : MonoBehaviour
    {
        public string text = string.Empty;
    }
}
