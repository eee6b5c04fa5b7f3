// Stand-in for TextMesh Pro: text components keep the values set on them and draw nothing.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264, TopFlush = 272, TopGeoAligned = 288,
        Left = 513, Center = 514, Right = 516, Justified = 520, Flush = 528, CenterGeoAligned = 544,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032, BottomFlush = 1040, BottomGeoAligned = 1056,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052, BaselineJustified = 2056, BaselineFlush = 2064, BaselineGeoAligned = 2080,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100, MidlineJustified = 4104, MidlineFlush = 4112, MidlineGeoAligned = 4128,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196, CaplineJustified = 8200, CaplineFlush = 8208, CaplineGeoAligned = 8224,
        Converted = 65535
    }
    public enum HorizontalAlignmentOptions { Left = 1, Center = 2, Right = 4, Justified = 8, Flush = 16, Geometry = 32 }
    public enum VerticalAlignmentOptions { Top = 256, Middle = 512, Bottom = 1024, Baseline = 2048, Geometry = 4096, Capline = 8192 }
    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }
    public enum TextWrappingModes { NoWrap = 0, Normal = 1, PreserveWhitespace = 2, PreserveWhitespaceNoWrap = 3 }
    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }
    public enum FontWeight { Thin = 100, ExtraLight = 200, Light = 300, Regular = 400, Medium = 500, SemiBold = 600, Bold = 700, Heavy = 800, Black = 900 }
    public enum TextRenderFlags { DontRender = 0, Render = 255 }

    public class TMP_Asset : ScriptableObject { public int hashCode; public Material material; }
    public class TMP_FontAsset : TMP_Asset
    {
        public Font sourceFontFile { get; set; }
        public System.Collections.Generic.List<TMP_FontAsset> fallbackFontAssetTable { get; set; } = new System.Collections.Generic.List<TMP_FontAsset>();
        public static TMP_FontAsset CreateFontAsset(Font font) { var f = CreateInstance<TMP_FontAsset>(); f.sourceFontFile = font; f.name = font != null ? font.name : ""; return f; }
        /// <summary>
        /// Always true in this stub. TextMesh Pro checks the font asset's character table.
        /// </summary>
        public bool HasCharacter(char c) => true;
        public bool HasCharacters(string text) => true;
    }
    public class TMP_SpriteAsset : TMP_Asset { }
    public class TMP_StyleSheet : ScriptableObject { }
    public class TMP_Settings : ScriptableObject
    {
        public static TMP_FontAsset defaultFontAsset { get; set; }
        public static TMP_SpriteAsset defaultSpriteAsset { get; set; }
        public static bool enableWordWrapping => true;
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public void SetText(string sourceText) => text = sourceText;
        public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;
        /// <summary>
        /// Only the exact text "{0}" is replaced, using the float's full invariant-culture digits.
        /// A format such as "{0:2}" is left as it is. TextMesh Pro honours the decimal-places form.
        /// </summary>
        public void SetText(string format, float arg0) => text = format.Replace("{0}", arg0.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public void SetText(string format, float arg0, float arg1) => text = format.Replace("{0}", arg0.ToString(System.Globalization.CultureInfo.InvariantCulture)).Replace("{1}", arg1.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public void SetText(System.Text.StringBuilder sb) => text = sb.ToString();
        public void SetCharArray(char[] sourceText) => text = new string(sourceText);
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        public Material fontMaterial { get => fontSharedMaterial; set => fontSharedMaterial = value; }
        public Material[] fontSharedMaterials { get; set; } = new Material[0];
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public FontStyles fontStyle { get; set; }
        public FontWeight fontWeight { get; set; } = FontWeight.Regular;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public HorizontalAlignmentOptions horizontalAlignment { get => (HorizontalAlignmentOptions)((int)alignment & 0xFF); set => alignment = (TextAlignmentOptions)(((int)alignment & 0xFF00) | (int)value); }
        public VerticalAlignmentOptions verticalAlignment { get => (VerticalAlignmentOptions)((int)alignment & 0xFF00); set => alignment = (TextAlignmentOptions)(((int)alignment & 0xFF) | (int)value); }
        public bool enableWordWrapping { get => textWrappingMode == TextWrappingModes.Normal || textWrappingMode == TextWrappingModes.PreserveWhitespace; set => textWrappingMode = value ? TextWrappingModes.Normal : TextWrappingModes.NoWrap; }
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public TextOverflowModes overflowMode { get; set; }
        public bool richText { get; set; } = true;
        public bool isRightToLeftText { get; set; }
        public bool enableKerning { get; set; } = true;
        public bool extraPadding { get; set; }
        public bool autoSizeTextContainer { get; set; }
        /// <summary>
        /// Fixed false in this stub. TextMesh Pro reports whether the text was cut off by the
        /// overflow mode.
        /// </summary>
        public bool isTextTruncated => false;
        public float characterSpacing { get; set; }
        public float wordSpacing { get; set; }
        public float lineSpacing { get; set; }
        public float paragraphSpacing { get; set; }
        public float characterWidthAdjustment { get; set; }
        public Vector4 margin { get; set; }
        public int maxVisibleCharacters { get; set; } = 99999;
        public int maxVisibleWords { get; set; } = 99999;
        public int maxVisibleLines { get; set; } = 99999;
        public int firstVisibleCharacter { get; set; }
        public int pageToDisplay { get; set; } = 1;
        public Color32 faceColor { get; set; } = new Color32(255, 255, 255, 255);
        public Color32 outlineColor { get; set; } = new Color32(0, 0, 0, 255);
        public float outlineWidth { get; set; }
        public bool enableVertexGradient { get; set; }
        public float alpha { get => color.a; set { var c = color; c.a = value; color = c; } }
        public bool havePropertiesChanged { get; set; }
        public TextRenderFlags renderMode { get; set; } = TextRenderFlags.Render;
        public bool isOrthographic { get; set; } = true;
        public bool parseCtrlCharacters { get; set; } = true;
        public int textInfoCharacterCount => StripTags(m_Text).Length;
        public TMP_TextInfo textInfo => new TMP_TextInfo { characterCount = textInfoCharacterCount, lineCount = StripTags(m_Text).Split('\n').Length };
        static string StripTags(string s) => System.Text.RegularExpressions.Regex.Replace(s ?? "", "<[^>]*>", "");
        /// <summary>
        /// These values are estimates from character and line counts after tags are stripped, not
        /// measured glyphs as in TextMesh Pro. With "abc" at size 36, the width is 3 × 36 × 0.55 =
        /// 59.4 and the height is 1 × 36 × 1.2 = 43.2.
        /// </summary>
        public float preferredWidth => StripTags(m_Text).Split('\n').Max(l => l.Length) * fontSize * 0.55f;
        public float preferredHeight => StripTags(m_Text).Split('\n').Length * fontSize * 1.2f;
        public Vector2 GetPreferredValues() => new Vector2(preferredWidth, preferredHeight);
        public Vector2 GetPreferredValues(string t) { var o = m_Text; m_Text = t ?? ""; var r = GetPreferredValues(); m_Text = o; return r; }
        /// <summary>
        /// The width and height arguments are ignored here. TextMesh Pro uses them as the layout
        /// bounds.
        /// </summary>
        public Vector2 GetPreferredValues(float w, float h) => GetPreferredValues();
        public string GetParsedText() => StripTags(m_Text);
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(preferredWidth, preferredHeight, 0));
        public Bounds textBounds => bounds;
        /// <summary>
        /// These mesh methods have empty bodies in this stub, so no geometry is ever built or
        /// updated.
        /// </summary>
        public void ForceMeshUpdate() { }
        public void ForceMeshUpdate(bool ignoreActiveState, bool forceTextReparsing = false) { }
        public void UpdateMeshPadding() { }
        public void ClearMesh() { }
        public void Rebuild(CanvasUpdate update) { }
        public void UpdateVertexData() { }
    }
    public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }
    public class TMP_TextInfo { public int characterCount; public int spriteCount; public int spaceCount; public int wordCount; public int linkCount; public int lineCount; public int pageCount = 1; }
    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public Renderer renderer => GetComponent<MeshRenderer>();
    }
    public class TMP_InputField : Selectable
    {
        public class SubmitEvent : UnityEngine.Events.UnityEvent<string> { }
        public class OnChangeEvent : UnityEngine.Events.UnityEvent<string> { }
        public class SelectionEvent : UnityEngine.Events.UnityEvent<string> { }
        string m_Text = "";
        public string text { get => m_Text; set { m_Text = value ?? ""; onValueChanged.Invoke(m_Text); } }
        public void SetTextWithoutNotify(string input) => m_Text = input ?? "";
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();
        public TMP_Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public int characterLimit { get; set; }
        public int caretPosition { get; set; }
        public bool isFocused { get; private set; }
        public bool readOnly { get; set; }
        public void ActivateInputField() => isFocused = true;
        public void DeactivateInputField(bool clearSelection = false) => isFocused = false;
    }
    public class TMP_Dropdown : Selectable { public int value { get; set; } }
}
