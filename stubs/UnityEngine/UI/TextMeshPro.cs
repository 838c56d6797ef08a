// Stand-in for the TextMesh Pro package (TMPro): texts, input field and dropdown as data and events.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        private string m_text = "";
        private TMP_TextInfo m_textInfo;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value; m_textInfo = null; }
        }

        /// <summary>
        /// Built lazily from the current text and dropped by the text setter. TMP instead fills
        /// textInfo when it generates the text's mesh, with per-character data that this stub does
        /// not keep.
        /// </summary>
        public TMP_TextInfo textInfo => m_textInfo ??= new TMP_TextInfo(m_text);
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    // The text without its rich-text tags, and the <link="id">...</link> spans in it.
    public class TMP_TextInfo
    {
        private static readonly Regex tag = new Regex("<([^<>]*)>");

        /// <summary>
        /// Holds exactly the links that were closed. TMP's array can be longer than that and is
        /// read only up to textInfo.linkCount, which this stub lacks.
        /// </summary>
        public TMP_LinkInfo[] linkInfo;
        internal readonly string visibleText;

        internal TMP_TextInfo(string text)
        {
            StringBuilder visible = new StringBuilder();
            List<TMP_LinkInfo> links = new List<TMP_LinkInfo>();
            string openId = null;
            int openStart = 0;
            int last = 0;
            foreach (Match m in tag.Matches(text ?? ""))
            {
                visible.Append(text, last, m.Index - last);
                last = m.Index + m.Length;
                string content = m.Groups[1].Value.Trim();
                if (content.StartsWith("link=", StringComparison.OrdinalIgnoreCase))
                {
                    openId = content.Substring(5).Trim('"', '\'');
                    openStart = visible.Length;
                }
                else if (content.Equals("/link", StringComparison.OrdinalIgnoreCase) && openId != null)
                {
                    links.Add(new TMP_LinkInfo(openId, visible.ToString(openStart, visible.Length - openStart), openStart));
                    openId = null;
                }
            }
            if (text != null)
            {
                visible.Append(text, last, text.Length - last);
            }
            visibleText = visible.ToString();
            linkInfo = links.ToArray();
        }
    }

    public struct TMP_LinkInfo
    {
        private readonly string id;
        private readonly string linkText;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;

        /// <summary>
        /// Stores the id and the link text as strings. TMP's link info instead records index ranges
        /// into the text, including one for the id, and builds both strings from the text
        /// component.
        /// </summary>
        internal TMP_LinkInfo(string id, string linkText, int first)
        {
            this.id = id;
            this.linkText = linkText;
            linkTextfirstCharacterIndex = first;
            linkTextLength = linkText.Length;
        }

        public string GetLinkID()
        {
            return id;
        }

        public string GetLinkText()
        {
            return linkText;
        }
    }

    public static class TMP_TextUtilities
    {
        // Nothing is drawn, so the text is laid out as a grid filling its rectangle: one row per line,
        // one column per character of the longest line. The canvas is an overlay, so position is in its space
        // and the camera is not needed.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            RectTransform rt = text.rectTransform;
            TMP_TextInfo info = text.textInfo;
            if (rt == null || info.linkInfo.Length == 0)
            {
                return -1;
            }
            Rect r = rt.rect;
            string[] lines = info.visibleText.Split('\n');
            int columns = 0;
            foreach (string l in lines)
            {
                columns = Math.Max(columns, l.Length);
            }
            if (r.width <= 0 || r.height <= 0 || columns == 0)
            {
                return -1;
            }
            Vector3 origin = rt.position;
            float col = (position.x - (origin.x + r.xMin)) / (r.width / columns);
            float row = (origin.y + r.yMax - position.y) / (r.height / lines.Length);
            if (col < 0 || row < 0 || row >= lines.Length || (int)col >= lines[(int)row].Length)
            {
                return -1;
            }
            int index = (int)col;
            for (int i = 0; i < (int)row; i++)
            {
                index += lines[i].Length + 1;
            }
            for (int k = 0; k < info.linkInfo.Length; k++)
            {
                TMP_LinkInfo link = info.linkInfo[k];
                if (index >= link.linkTextfirstCharacterIndex && index < link.linkTextfirstCharacterIndex + link.linkTextLength)
                {
                    return k;
                }
            }
            return -1;
        }
    }

    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        public OnChangeEvent onValueChanged = new OnChangeEvent();

        /// <summary>
        /// Has only two content types, while TMP's enum also has integer, decimal, email, PIN and
        /// other types.
        /// </summary>
        public enum ContentType { Standard, Password }

        // The label that shows the text (masked for a password).
        public TMP_Text textComponent;
        public ContentType contentType;

        private string m_Text = "";

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        private void SetText(string value, bool sendCallback)
        {
            if (m_Text == value)
            {
                return;
            }
            m_Text = value ?? "";
            if (textComponent != null)
            {
                textComponent.text = contentType == ContentType.Password ? new string('*', m_Text.Length) : m_Text;
            }
            if (sendCallback)
            {
                onValueChanged.Invoke(m_Text);
            }
        }
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        public DropdownEvent onValueChanged = new DropdownEvent();

        // The label that shows the chosen option.
        public TMP_Text captionText;

        public List<OptionData> options = new List<OptionData>();

        private int m_Value;

        // As in Unity, the value cannot change while there are no options; it is kept within them.
        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || options.Count == 0)
                {
                    return;
                }
                m_Value = Math.Clamp(value, 0, options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(m_Value);
            }
        }

        public void RefreshShownValue()
        {
            if (captionText != null)
            {
                captionText.text = options.Count > 0 && m_Value >= 0 ? options[Math.Min(m_Value, options.Count - 1)].text ?? "" : "";
            }
        }
    }
}
