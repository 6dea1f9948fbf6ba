// Stand-in for TextMeshPro (TMPro): text components, input field and dropdown that hold their
// state and raise their events; textInfo parses the <link> tags of the text so the link table is
// real; nothing is laid out or drawn, so no pointer position falls on a link.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264, Left = 513, Center = 514, Right = 516, Justified = 520,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BaselineLeft = 2049, Baseline = 2050, MidlineLeft = 4097, Midline = 4098,
        CaplineLeft = 8193, Capline = 8194, Converted = 65535
    }
    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }
    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }
    public enum TextWrappingModes { NoWrap = 0, Normal = 1, PreserveWhitespace = 2, PreserveWhitespaceNoWrap = 3 }

    public struct TMP_LinkInfo
    {
        public TMP_Text textComponent;
        public int hashCode;
        public int linkIdFirstCharacterIndex;
        public int linkIdLength;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
        internal string m_Id, m_Text;
        public string GetLinkID() => m_Id ?? "";
    }
    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public int lineNumber;
        public bool isVisible;
        public Vector3 bottomLeft, topLeft, topRight, bottomRight;
        public Color32 color;
    }
    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount, linkCount, lineCount, wordCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] private float m_fontSize = 36f;
        [SerializeField] private FontStyles m_fontStyle;
        [SerializeField] private TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] private bool m_isRichText = true;
        [SerializeField] private TextWrappingModes m_TextWrappingMode = TextWrappingModes.Normal;
        [SerializeField] private TextOverflowModes m_overflowMode;
        private TMP_TextInfo m_TextInfo;
        private string m_InfoFor;

        public virtual string text { get => m_text; set { m_text = value ?? ""; havePropertiesChanged = true; } }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        /// <summary>
        /// The stored auto-sizing flag and the minimum and maximum sizes have no effect here:
        /// fontSize is never adjusted.
        /// </summary>
        public bool enableAutoSizing { get; set; }
        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }
        public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }
        public bool richText { get => m_isRichText; set => m_isRichText = value; }
        public TextWrappingModes textWrappingMode { get => m_TextWrappingMode; set => m_TextWrappingMode = value; }
        public bool enableWordWrapping { get => m_TextWrappingMode != TextWrappingModes.NoWrap; set => m_TextWrappingMode = value ? TextWrappingModes.Normal : TextWrappingModes.NoWrap; }
        public TextOverflowModes overflowMode { get => m_overflowMode; set => m_overflowMode = value; }
        public bool havePropertiesChanged { get; set; }
        /// <summary>
        /// Every span between angle brackets is stripped, even when richText is off or the tag is
        /// unknown. TextMeshPro keeps such text as characters.
        /// </summary>
        public string GetParsedText() => Regex.Replace(m_text ?? "", "<[^>]*>", "");
        /// <summary>
        /// The height is the line count times the font size times 1.2, with no font metrics,
        /// margins or wrapping. TextMeshPro measures its laid-out text.
        /// </summary>
        public float preferredHeight => textInfo.lineCount * m_fontSize * 1.2f;

        public void SetText(string t) => text = t;

        public void ForceMeshUpdate() => ForceMeshUpdate(false, false);
        public void ForceMeshUpdate(bool ignoreActiveState) => ForceMeshUpdate(ignoreActiveState, false);
        /// <summary>
        /// This only drops the cached textInfo so that it is rebuilt on next access. No mesh or
        /// layout is generated.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState, bool forceTextReparsing) { m_InfoFor = null; havePropertiesChanged = false; }

        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_TextInfo != null && m_InfoFor == m_text) return m_TextInfo;
                m_InfoFor = m_text;
                return m_TextInfo = Parse(m_text ?? "");
            }
        }

        private TMP_TextInfo Parse(string raw)
        {
            var info = new TMP_TextInfo { textComponent = this };
            var chars = new List<TMP_CharacterInfo>();
            var links = new List<TMP_LinkInfo>();
            var open = new Stack<(string id, int start)>();
            int line = 0;
            for (int i = 0; i < raw.Length;)
            {
                if (m_isRichText && raw[i] == '<')
                {
                    int close = raw.IndexOf('>', i);
                    if (close > i)
                    {
                        string tag = raw.Substring(i + 1, close - i - 1);
                        var m = Regex.Match(tag, "^link\\s*=\\s*\"?([^\"]*)\"?$", RegexOptions.IgnoreCase);
                        if (m.Success) { open.Push((m.Groups[1].Value, chars.Count)); i = close + 1; continue; }
                        if (tag.Equals("/link", StringComparison.OrdinalIgnoreCase) && open.Count > 0)
                        {
                            var (id, start) = open.Pop();
                            // The link's id index is set to the start of its visible text, and
                            // hashCode uses string.GetHashCode. TextMeshPro points to the id's own
                            // position and uses its own simple hash.
                            links.Add(new TMP_LinkInfo
                            {
                                textComponent = this, hashCode = id.GetHashCode(), m_Id = id,
                                linkIdFirstCharacterIndex = start, linkIdLength = id.Length,
                                linkTextfirstCharacterIndex = start, linkTextLength = chars.Count - start,
                                m_Text = new string(chars.Skip(start).Select(c => c.character).ToArray())
                            });
                            i = close + 1; continue;
                        }
                        if (Regex.IsMatch(tag, "^/?[a-zA-Z#=\"'\\-.,%0-9\\s/]*$")) { i = close + 1; continue; }
                    }
                }
                char ch = raw[i];
                int x = chars.Count(c => c.lineNumber == line);
                var p = new Vector3(x * m_fontSize * 0.55f, -line * m_fontSize * 1.2f, 0);
                chars.Add(new TMP_CharacterInfo
                {
                    character = ch, index = i, lineNumber = line, isVisible = !char.IsWhiteSpace(ch),
                    bottomLeft = p + new Vector3(0, -m_fontSize, 0), topLeft = p, topRight = p + new Vector3(m_fontSize * 0.55f, 0, 0),
                    bottomRight = p + new Vector3(m_fontSize * 0.55f, -m_fontSize, 0), color = color
                });
                if (ch == '\n') line++;
                i++;
            }
            info.characterInfo = chars.ToArray();
            info.characterCount = chars.Count;
            info.linkInfo = links.ToArray();
            info.linkCount = links.Count;
            // Only newline characters add lines, so wrapped text still counts as one line.
            info.lineCount = line + 1;
            info.wordCount = GetParsedText().Split(new[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries).Length;
            return info;
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public static class TMP_TextUtilities
    {
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            if (text == null) return -1;
            var info = text.textInfo;
            // The hit test uses the synthetic boxes from Parse, not rendered glyph positions.
            Vector3 local = text.transform.InverseTransformPoint(camera != null ? camera.ScreenToWorldPoint(position) : position);
            for (int l = 0; l < info.linkCount; l++)
            {
                var link = info.linkInfo[l];
                for (int c = link.linkTextfirstCharacterIndex; c < link.linkTextfirstCharacterIndex + link.linkTextLength && c < info.characterCount; c++)
                {
                    var ch = info.characterInfo[c];
                    if (local.x >= ch.bottomLeft.x && local.x <= ch.topRight.x && local.y >= ch.bottomLeft.y && local.y <= ch.topRight.y) return l;
                }
            }
            return -1;
        }
    }

    public class TMP_InputField : Selectable, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
    {
        public enum ContentType { Standard = 0, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }
        [SerializeField] private string m_Text = "";
        [SerializeField] private TMP_Text m_TextComponent;
        [SerializeField] private Graphic m_Placeholder;
        [SerializeField] private RectTransform m_TextViewport;
        [SerializeField] private ContentType m_ContentType;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SelectionEvent m_OnSelect = new SelectionEvent();
        [SerializeField] private SelectionEvent m_OnDeselect = new SelectionEvent();
        private bool m_Focused;
        public TMP_Text textComponent { get => m_TextComponent; set => m_TextComponent = value; }
        public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }
        public RectTransform textViewport { get => m_TextViewport; set => m_TextViewport = value; }
        public ContentType contentType { get => m_ContentType; set => m_ContentType = value; }
        public int characterLimit { get => m_CharacterLimit; set { m_CharacterLimit = Math.Max(0, value); if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit) text = m_Text.Substring(0, m_CharacterLimit); } }
        public bool readOnly { get; set; }
        public char asteriskChar { get; set; } = '*';
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SelectionEvent onSelect { get => m_OnSelect; set => m_OnSelect = value; }
        public int caretPosition { get; set; }
        public int stringPosition { get; set; }
        public int selectionAnchorPosition { get; set; }
        public int selectionFocusPosition { get; set; }
        public string text { get => m_Text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string v) => SetText(v, false);
        private void SetText(string value, bool notify)
        {
            value = value ?? "";
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            if (m_ContentType == ContentType.IntegerNumber) value = new string(value.Where((c, i) => char.IsDigit(c) || (i == 0 && c == '-')).ToArray());
            if (m_Text == value) return;
            m_Text = value;
            if (m_TextComponent != null) m_TextComponent.text = m_ContentType == ContentType.Password ? new string(asteriskChar, value.Length) : value;
            if (m_Placeholder != null) m_Placeholder.enabled = value.Length == 0;
            caretPosition = stringPosition = value.Length;
            if (notify) m_OnValueChanged.Invoke(value);
        }
        public void ActivateInputField() { if (m_Focused) return; m_Focused = true; Select(); m_OnSelect.Invoke(m_Text); }
        public void DeactivateInputField() => DeactivateInputField(false);
        public void DeactivateInputField(bool clearSelection) { if (!m_Focused) return; m_Focused = false; m_OnEndEdit.Invoke(m_Text); m_OnDeselect.Invoke(m_Text); }
        public override void OnSelect(BaseEventData e) { base.OnSelect(e); if (!m_Focused) { m_Focused = true; m_OnSelect.Invoke(m_Text); } }
        public override void OnDeselect(BaseEventData e) { DeactivateInputField(); base.OnDeselect(e); }
        /// <summary>
        /// Dragging does nothing in this stub, whereas the real input field moves its text
        /// selection.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData e) { }
        public virtual void OnDrag(PointerEventData e) { }
        public virtual void OnEndDrag(PointerEventData e) { }
        public virtual void OnPointerClick(PointerEventData e) { ActivateInputField(); }
    }

    public class TMP_Dropdown : Selectable, IPointerClickHandler
    {
        /// <summary>
        /// A click does nothing here, while TextMeshPro's dropdown opens its option list.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData e) { }
    }
}
