// Part of the stand-in for Unity's uGUI / TextMeshPro / EventSystems.
// TextMeshPro's text components. They keep their text and settings and find the <link> tags in it; no
// glyphs are laid out, so sizes are taken plainly from the text length and the font size and no point on
// screen is over a link.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic, ILayoutElement
    {
        private static readonly Regex LinkTag = new Regex("<link(?:=\"([^\"]*)\"|=([^>]*))?>(.*?)</link>", RegexOptions.Singleline);
        private static readonly Regex AnyTag = new Regex("<[^>]*>");

        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected bool m_isRichText = true;
        [SerializeField] protected Vector4 m_margin;

        [NonSerialized] private TMP_TextInfo m_TextInfo;
        [NonSerialized] private string m_TextInfoSource;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        public virtual Vector4 margin
        {
            get { return m_margin; }
            set { m_margin = value; }
        }

        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_TextInfo == null || m_TextInfoSource != m_text)
                {
                    ForceMeshUpdate();
                }
                return m_TextInfo;
            }
        }

        // Reads the text again for its links.
        public virtual void ForceMeshUpdate()
        {
            TMP_TextInfo info = new TMP_TextInfo();
            List<TMP_LinkInfo> links = new List<TMP_LinkInfo>();
            if (m_isRichText)
            {
                foreach (Match match in LinkTag.Matches(m_text))
                {
                    Group id = match.Groups[1].Success ? match.Groups[1] : match.Groups[2];
                    TMP_LinkInfo link = new TMP_LinkInfo();
                    link.linkID = id.Value;
                    links.Add(link);
                }
            }
            info.linkInfo = links.ToArray();
            m_TextInfo = info;
            m_TextInfoSource = m_text;
        }

        // No font is laid out: a glyph is taken as half the font size wide and a line as the font size high.
        private Vector2 GetPreferredValues()
        {
            string shown = m_isRichText ? AnyTag.Replace(m_text, string.Empty) : m_text;
            float widest = 0f;
            string[] lines = shown.Split('\n');
            foreach (string line in lines)
            {
                widest = Mathf.Max(widest, line.Length * m_fontSize * 0.5f);
            }
            float height = shown.Length == 0 ? 0f : lines.Length * m_fontSize;
            return new Vector2(widest + m_margin.x + m_margin.z, height + m_margin.y + m_margin.w);
        }

        public float preferredWidth
        {
            get { return GetPreferredValues().x; }
        }

        public float preferredHeight
        {
            get { return GetPreferredValues().y; }
        }

        public float minWidth { get { return 0f; } }
        public float minHeight { get { return 0f; } }
        public float flexibleWidth { get { return -1f; } }
        public float flexibleHeight { get { return -1f; } }
        public int layoutPriority { get { return 0; } }

        public void CalculateLayoutInputHorizontal()
        {
        }

        public void CalculateLayoutInputVertical()
        {
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    public struct TMP_LinkInfo
    {
        internal string linkID;

        public string GetLinkID()
        {
            return linkID ?? string.Empty;
        }
    }

    public static class TMP_TextUtilities
    {
        // Without laid-out glyphs no screen point is over a link: -1, as TextMeshPro answers off the links.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            return -1;
        }
    }
}
