// Stand-in for TextMesh Pro (text rendering): text components holding text, colour, size and font, with a preferred
// size estimated from the text length and font size (no glyphs are rendered).
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject { }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected TMP_FontAsset m_fontAsset;

        public string text { get => m_text; set => m_text = value ?? ""; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }

        public float alpha
        {
            get => color.a;
            set { var c = color; c.a = value; color = c; }
        }

        public void SetText(string sourceText) => text = sourceText;
        public void SetText(StringBuilder sourceText) => text = sourceText?.ToString();

        // Half an em per character on the longest line, one em per line.
        public Vector2 GetPreferredValues()
        {
            var lines = m_text.Split('\n');
            int longest = 0;
            foreach (var l in lines) if (l.Length > longest) longest = l.Length;
            return new Vector2(longest * m_fontSize * 0.5f, lines.Length * m_fontSize);
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }
}
