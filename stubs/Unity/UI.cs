// Stand-in for Unity UI: RectTransform with real anchor layout, Canvas, and UnityEngine.UI's
// graphics and controls, which keep the values set on them and draw nothing. Button.onClick and the
// other UnityEvents invoke their listeners for real.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
    public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    [Flags] public enum AdditionalCanvasShaderChannels { None = 0, TexCoord1 = 1, TexCoord2 = 2, TexCoord3 = 4, Normal = 8, Tangent = 16 }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }
        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f), m_Pivot = new Vector2(0.5f, 0.5f);
        Vector2 m_SizeDelta = new Vector2(100f, 100f), m_Anchored;
        RectTransform() { }

        internal void CopyRect(RectTransform o) { m_AnchorMin = o.m_AnchorMin; m_AnchorMax = o.m_AnchorMax; m_Pivot = o.m_Pivot; m_SizeDelta = o.m_SizeDelta; m_Anchored = o.m_Anchored; }
        public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
        public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
        public Vector2 anchoredPosition { get => m_Anchored; set => m_Anchored = value; }
        public Vector3 anchoredPosition3D { get => new Vector3(m_Anchored.x, m_Anchored.y, __localPosition.z); set { m_Anchored = new Vector2(value.x, value.y); __localPosition.z = value.z; } }
        public Vector2 offsetMin
        {
            get => m_Anchored - Vector2.Scale(m_SizeDelta, m_Pivot);
            set { var off = value - offsetMin; m_SizeDelta -= off; m_Anchored += Vector2.Scale(off, Vector2.one - m_Pivot); }
        }
        public Vector2 offsetMax
        {
            get => m_Anchored + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set { var off = value - offsetMax; m_SizeDelta += off; m_Anchored += Vector2.Scale(off, m_Pivot); }
        }
        Rect ParentRect(out bool has)
        {
            if (__parent is RectTransform p) { has = true; return p.rect; }
            has = false; return default;
        }
        Vector2 Size
        {
            get
            {
                var pr = ParentRect(out bool has);
                if (!has)
                {
                    var canvas = gameObject != null ? gameObject.GetComponent<Canvas>() : null;
                    if (canvas != null && canvas.renderMode != RenderMode.WorldSpace) return new Vector2(Screen.width, Screen.height) / Math.Max(1e-6f, canvas.scaleFactor);
                    return m_SizeDelta;
                }
                return Vector2.Scale(pr.size, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
            }
        }
        public Rect rect { get { var s = Size; return new Rect(-m_Pivot.x * s.x, -m_Pivot.y * s.y, s.x, s.y); } }
        internal override Vector3 EffLocalPos
        {
            get
            {
                var pr = ParentRect(out bool has);
                if (!has) return new Vector3(m_Anchored.x, m_Anchored.y, __localPosition.z);
                var a = m_AnchorMin + Vector2.Scale(m_AnchorMax - m_AnchorMin, m_Pivot);
                var refPt = pr.position + Vector2.Scale(pr.size, a);
                return new Vector3(refPt.x + m_Anchored.x, refPt.y + m_Anchored.y, __localPosition.z);
            }
        }
        internal override void SetEffLocalPos(Vector3 v)
        {
            var cur = EffLocalPos;
            m_Anchored += new Vector2(v.x - cur.x, v.y - cur.y);
            __localPosition.z = v.z;
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var pr = ParentRect(out bool has); int i = (int)axis;
            var sd = m_SizeDelta; sd[i] = size - (has ? pr.size[i] * (m_AnchorMax[i] - m_AnchorMin[i]) : 0f); m_SizeDelta = sd;
        }
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0; bool end = edge == Edge.Top || edge == Edge.Right;
            float a = end ? 1 : 0;
            var amin = m_AnchorMin; amin[axis] = a; m_AnchorMin = amin;
            var amax = m_AnchorMax; amax[axis] = a; m_AnchorMax = amax;
            var sd = m_SizeDelta; sd[axis] = size; m_SizeDelta = sd;
            var ap = m_Anchored; ap[axis] = end ? -inset - size * (1 - m_Pivot[axis]) : inset + size * m_Pivot[axis]; m_Anchored = ap;
        }
        public void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin); corners[1] = new Vector3(r.xMin, r.yMax); corners[2] = new Vector3(r.xMax, r.yMax); corners[3] = new Vector3(r.xMax, r.yMin);
        }
        public void GetWorldCorners(Vector3[] corners) { GetLocalCorners(corners); for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]); }
        /// <summary>
        /// Empty in this stub, because rect and position are worked out anew on every read.
        /// </summary>
        public void ForceUpdateRectTransforms() { }
#pragma warning disable CS0067
        /// <summary>
        /// Never raised in this stub; Unity raises it when driven properties need to be reapplied.
        /// </summary>
        public static event Action<RectTransform> reapplyDrivenProperties;
#pragma warning restore CS0067
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
        /// <summary>
        /// The camera is ignored here and the screen point is compared straight against the world
        /// corners. Unity casts the screen point through the camera when one is given.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        { var c = new Vector3[4]; rect.GetWorldCorners(c); return screenPoint.x >= c[0].x && screenPoint.x <= c[2].x && screenPoint.y >= c[0].y && screenPoint.y <= c[2].y; }
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        { var p = rect.InverseTransformPoint(screenPoint); localPoint = new Vector2(p.x, p.y); return true; }
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public bool overrideSorting { get; set; }
        public bool pixelPerfect { get; set; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public int targetDisplay { get; set; }
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }
        float m_Scale = 1f;
        public float scaleFactor
        {
            get { var s = GetComponent<UI.CanvasScaler>(); return s != null && s.enabled ? s.ComputeScale() : m_Scale; }
            set => m_Scale = value;
        }
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
        public Canvas rootCanvas { get { Canvas c = this; for (var t = transform.parent; t != null; t = t.parent) { var p = t.GetComponent<Canvas>(); if (p != null) c = p; } return c; } }
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
        /// <summary>
        /// Empty in this stub, where nothing is laid out or drawn; Unity runs pending canvas
        /// rebuilds here.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
    public class CanvasRenderer : Component
    {
        public Color color { get; set; } = Color.white;
        public float alpha { get => color.a; set { var c = color; c.a = value; color = c; } }
        public bool cull { get; set; }
        public void SetColor(Color c) => color = c;
        public Color GetColor() => color;
        public void SetAlpha(float a) => alpha = a;
        public float GetAlpha() => alpha;
        public void Clear() { }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public enum PersistentListenerMode { EventDefined = 0, Void = 1, Object = 2, Int = 3, Float = 4, String = 5, Bool = 6 }
    public abstract class UnityEventBase
    {
        /// <summary>
        /// Always 0 in this stub, which holds runtime listeners only; Unity counts listeners set in
        /// the editor.
        /// </summary>
        public int GetPersistentEventCount() => 0;
        public abstract int ListenerCount { get; }
    }
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> m_Calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { if (call != null) m_Calls.Add(call); }
        public void RemoveListener(UnityAction call) => m_Calls.Remove(call);
        public void RemoveAllListeners() => m_Calls.Clear();
        public void Invoke() { foreach (var c in m_Calls.ToArray()) c(); }
        public override int ListenerCount => m_Calls.Count;
    }
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> m_Calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { if (call != null) m_Calls.Add(call); }
        public void RemoveListener(UnityAction<T0> call) => m_Calls.Remove(call);
        public void RemoveAllListeners() => m_Calls.Clear();
        public void Invoke(T0 arg0) { foreach (var c in m_Calls.ToArray()) c(arg0); }
        public override int ListenerCount => m_Calls.Count;
    }
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        readonly List<UnityAction<T0, T1>> m_Calls = new List<UnityAction<T0, T1>>();
        public void AddListener(UnityAction<T0, T1> call) { if (call != null) m_Calls.Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) => m_Calls.Remove(call);
        public void RemoveAllListeners() => m_Calls.Clear();
        public void Invoke(T0 a, T1 b) { foreach (var c in m_Calls.ToArray()) c(a, b); }
        public override int ListenerCount => m_Calls.Count;
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }
    public enum PointerEventButton { Left = 0, Right = 1, Middle = 2 }
    /// <summary>
    /// currentInputModule gives the EventSystem here, whereas Unity's returns the active
    /// BaseInputModule.
    /// </summary>
    public class BaseEventData { public EventSystem currentInputModule => EventSystem.current; public GameObject selectedObject { get; set; } public bool used { get; private set; } public void Use() => used = true; }
    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public InputButton button { get; set; }
        public int clickCount { get; set; } = 1;
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
    }
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }
        public GameObject firstSelectedGameObject { get; set; }
        public bool sendNavigationEvents { get; set; } = true;
        /// <summary>
        /// Only stores the object; Unity also sends deselect and select events to the old and new
        /// selections.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) => currentSelectedGameObject = selected;
        /// <summary>
        /// Always false in this stub, unlike Unity, which checks whether the pointer is over a UI
        /// object.
        /// </summary>
        public bool IsPointerOverGameObject() => false;
        void OnEnable() { if (current == null) current = this; }
    }
    public abstract class BaseInputModule : UIBehaviour { }
    public class StandaloneInputModule : BaseInputModule { }
    public abstract class BaseRaycaster : UIBehaviour { }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    public abstract class Graphic : UIBehaviour
    {
        Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual bool raycastTarget { get; set; } = true;
        public Vector4 raycastPadding { get; set; }
        public virtual Material material { get; set; }
        public virtual Material materialForRendering => material;
        public virtual Material defaultMaterial => null;
        public virtual Texture mainTexture => null;
        public RectTransform rectTransform => transform as RectTransform ?? (RectTransform)gameObject.AddComponent(typeof(RectTransform));
        public Canvas canvas => GetComponentInParent<Canvas>();
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();
        public int depth => -1;
        public virtual void SetAllDirty() { }
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        public virtual void SetNativeSize() { }
        /// <summary>
        /// Sets color at once and ignores duration and ignoreTimeScale. Unity instead tweens the
        /// CanvasRenderer's color and leaves Graphic.color unchanged.
        /// </summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => color = useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, color.a);
        /// <summary>
        /// As with CrossFadeColor, the alpha lands on color at once rather than being tweened on
        /// the CanvasRenderer.
        /// </summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { var c = color; c.a = alpha; color = c; }
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) => raycastTarget;
        protected Graphic() { }
        void Awake() { if (!(transform is RectTransform)) gameObject.AddComponent(typeof(RectTransform)); if (GetComponent<CanvasRenderer>() == null) gameObject.AddComponent<CanvasRenderer>(); }
    }
    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
        public bool isMaskingGraphic { get; set; }
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
        public enum FillMethod { Horizontal = 0, Vertical = 1, Radial90 = 2, Radial180 = 3, Radial360 = 4 }
        public enum OriginHorizontal { Left = 0, Right = 1 }
        public enum OriginVertical { Bottom = 0, Top = 1 }
        public enum Origin90 { BottomLeft = 0, TopLeft = 1, TopRight = 2, BottomRight = 3 }
        public enum Origin180 { Bottom = 0, Left = 1, Top = 2, Right = 3 }
        public enum Origin360 { Bottom = 0, Right = 1, Top = 2, Left = 3 }
        public Sprite sprite { get; set; }
        public Sprite overrideSprite { get => m_Override ?? sprite; set => m_Override = value; }
        Sprite m_Override;
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public bool fillCenter { get; set; } = true;
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        float m_Fill = 1f;
        public float fillAmount { get => m_Fill; set => m_Fill = Mathf.Clamp01(value); }
        public bool fillClockwise { get; set; } = true;
        public int fillOrigin { get; set; }
        public float alphaHitTestMinimumThreshold { get; set; }
        public bool useSpriteMesh { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
        public override Texture mainTexture => overrideSprite != null ? overrideSprite.texture : null;
        public bool hasBorder => sprite != null && sprite.border.sqrMagnitude > 0f;
        /// <summary>
        /// Uses the sprite's pixel size as is; Unity divides it by the ratio of the sprite's pixels
        /// per unit to the canvas reference pixels per unit.
        /// </summary>
        public override void SetNativeSize() { if (overrideSprite != null) rectTransform.sizeDelta = new Vector2(overrideSprite.rect.width, overrideSprite.rect.height); }
    }
    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
        public override Texture mainTexture => texture;
        public override void SetNativeSize() { if (texture != null) rectTransform.sizeDelta = new Vector2(texture.width, texture.height); }
    }
    public class Text : MaskableGraphic
    {
        string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool alignByGeometry { get; set; }
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public float lineSpacing { get; set; } = 1f;
        /// <summary>
        /// Estimates width from the longest line's character count and ignores font, style and rich
        /// text, unlike Unity, which measures glyphs. A longest line of 4 characters at fontSize 14
        /// gives 4 * 14 * 0.5 = 28.
        /// </summary>
        public float preferredWidth => m_Text.Split('\n').Max(l => l.Length) * fontSize * 0.5f;
        /// <summary>
        /// Height is the line count times fontSize, lineSpacing and 1.15, so one line at size 14
        /// with spacing 1 gives 16.1; Unity measures the laid-out text.
        /// </summary>
        public float preferredHeight => m_Text.Split('\n').Length * fontSize * lineSpacing * 1.15f;
    }

    public abstract class BaseMeshEffect : UIBehaviour { public Graphic graphic => GetComponent<Graphic>(); }
    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
        public bool useGraphicAlpha { get; set; } = true;
    }
    public class Outline : Shadow { }
    public class PositionAsUV1 : BaseMeshEffect { }

    public struct Navigation
    {
        [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; } public Selectable selectOnDown { get; set; } public Selectable selectOnLeft { get; set; } public Selectable selectOnRight { get; set; }
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }
    public struct ColorBlock
    {
        public Color normalColor { get; set; } public Color highlightedColor { get; set; } public Color pressedColor { get; set; } public Color selectedColor { get; set; } public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; } public float fadeDuration { get; set; }
        public static ColorBlock defaultColorBlock => new ColorBlock { normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f), selectedColor = new Color(0.96f, 0.96f, 0.96f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1f, fadeDuration = 0.1f };
    }
    public struct SpriteState { public Sprite highlightedSprite { get; set; } public Sprite pressedSprite { get; set; } public Sprite selectedSprite { get; set; } public Sprite disabledSprite { get; set; } }
    public class Selectable : UIBehaviour
    {
        public enum Transition { None = 0, ColorTint = 1, SpriteSwap = 2, Animation = 3 }
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
        public Transition transition { get; set; } = Transition.ColorTint;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public SpriteState spriteState { get; set; }
        public Navigation navigation { get; set; } = Navigation.defaultNavigation;
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
        public virtual void Select() { if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject); }
        public virtual bool IsInteractable() => interactable;
        void Awake() { if (targetGraphic == null) targetGraphic = GetComponent<Graphic>(); }
    }
    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        void Press() { if (IsActive() && IsInteractable()) onClick.Invoke(); }
        /// <summary>
        /// A null eventData counts as a left click here, whereas Unity reads eventData.button
        /// unconditionally and so fails on null.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData == null || eventData.button == PointerEventData.InputButton.Left) Press(); }
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }
    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public enum ToggleTransition { None = 0, Fade = 1 }
        bool m_IsOn;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public Graphic graphic { get; set; }
        /// <summary>
        /// The group is only stored: turning this toggle on does not turn others off, unlike with
        /// Unity's ToggleGroup.
        /// </summary>
        public ToggleGroup group { get; set; }
        public ToggleTransition toggleTransition { get; set; } = ToggleTransition.Fade;
        public bool isOn { get => m_IsOn; set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); } }
        public void SetIsOnWithoutNotify(bool value) => m_IsOn = value;
        /// <summary>
        /// Any button toggles in this stub; Unity ignores clicks other than the left button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) isOn = !isOn; }
    }
    public class ToggleGroup : UIBehaviour { public bool allowSwitchOff { get; set; } }
    public class Slider : Selectable
    {
        public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }
        public class SliderEvent : UnityEvent<float> { }
        float m_Value;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        /// <summary>
        /// Changing minValue or maxValue does not re-clamp the current value here, unlike Unity,
        /// which reapplies it.
        /// </summary>
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public bool wholeNumbers { get; set; }
        public Direction direction { get; set; }
        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }
        public float value { get => m_Value; set { var v = Mathf.Clamp(value, minValue, maxValue); if (wholeNumbers) v = Mathf.Round(v); if (v == m_Value) return; m_Value = v; onValueChanged.Invoke(v); } }
        public float normalizedValue { get => Mathf.Approximately(minValue, maxValue) ? 0 : Mathf.InverseLerp(minValue, maxValue, value); set => this.value = Mathf.Lerp(minValue, maxValue, value); }
        /// <summary>
        /// wholeNumbers is not applied here, unlike Unity, which rounds in SetValueWithoutNotify
        /// too. With wholeNumbers on, 2.4 is stored as 2.4 rather than 2.
        /// </summary>
        public void SetValueWithoutNotify(float input) => m_Value = Mathf.Clamp(input, minValue, maxValue);
    }
    /// <summary>
    /// value is neither clamped to 0..1 nor announced here; Unity clamps it and raises
    /// onValueChanged.
    /// </summary>
    public class Scrollbar : Selectable { public float value { get; set; } public float size { get; set; } = 0.2f; }
    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }
        string m_Text = "";
        /// <summary>
        /// Raises onValueChanged even when the text is unchanged and ignores characterLimit. Unity
        /// returns early on equal text and truncates to the limit.
        /// </summary>
        public string text { get => m_Text; set { m_Text = value ?? ""; onValueChanged.Invoke(m_Text); } }
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public int characterLimit { get; set; }
        public bool isFocused => false;
    }
    public class Dropdown : Selectable { public int value { get; set; } }
    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        /// <summary>
        /// These three positions are kept apart here, whereas Unity's normalizedPosition reads and
        /// writes the horizontal and vertical ones and moves the content.
        /// </summary>
        public Vector2 normalizedPosition { get; set; }
        public float verticalNormalizedPosition { get; set; } = 1f;
        public float horizontalNormalizedPosition { get; set; }
        public float scrollSensitivity { get; set; } = 1f;
        public Scrollbar verticalScrollbar { get; set; }
        public Scrollbar horizontalScrollbar { get; set; }
    }
    public class Mask : UIBehaviour { public bool showMaskGraphic { get; set; } = true; }
    public class RectMask2D : UIBehaviour { public Vector4 padding { get; set; } public Vector2Int softness { get; set; } }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1, ConstantPhysicalSize = 2 }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }
        public enum Unit { Centimeters = 0, Millimeters = 1, Inches = 2, Points = 3, Picas = 4 }
        public ScaleMode uiScaleMode { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public ScreenMatchMode screenMatchMode { get; set; }
        public float matchWidthOrHeight { get; set; }
        public Unit physicalUnit { get; set; } = Unit.Points;
        public float fallbackScreenDPI { get; set; } = 96f;
        public float defaultSpriteDPI { get; set; } = 96f;
        public float dynamicPixelsPerUnit { get; set; } = 1f;
        internal float ComputeScale()
        {
            // ConstantPhysicalSize returns scaleFactor unchanged in this stub, unlike Unity, which
            // derives the scale from the screen DPI and physicalUnit.
            if (uiScaleMode != ScaleMode.ScaleWithScreenSize) return scaleFactor;
            float w = Screen.width / Math.Max(1f, referenceResolution.x), h = Screen.height / Math.Max(1f, referenceResolution.y);
            switch (screenMatchMode)
            {
                case ScreenMatchMode.Expand: return Math.Min(w, h);
                case ScreenMatchMode.Shrink: return Math.Max(w, h);
                default: return (float)Math.Pow(2, Mathf.Lerp((float)Math.Log(w, 2), (float)Math.Log(h, 2), matchWidthOrHeight));
            }
        }
    }
    public class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects { None = 0, TwoD = 1, ThreeD = 2, All = 3 }
        public bool ignoreReversedGraphics { get; set; } = true;
        public BlockingObjects blockingObjects { get; set; }
    }

    public interface ILayoutElement { float minWidth { get; } float preferredWidth { get; } float flexibleWidth { get; } float minHeight { get; } float preferredHeight { get; } float flexibleHeight { get; } }
    public class LayoutElement : UIBehaviour, ILayoutElement
    {
        public bool ignoreLayout { get; set; }
        public float minWidth { get; set; } = -1; public float minHeight { get; set; } = -1;
        public float preferredWidth { get; set; } = -1; public float preferredHeight { get; set; } = -1;
        public float flexibleWidth { get; set; } = -1; public float flexibleHeight { get; set; } = -1;
        public int layoutPriority { get; set; } = 1;
    }
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public TextAnchor childAlignment { get; set; }
    }
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
        public bool childScaleWidth { get; set; }
        public bool childScaleHeight { get; set; }
        public bool reverseArrangement { get; set; }
    }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; }
        public Corner startCorner { get; set; }
        public Axis startAxis { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get; set; } = 2;
    }
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained = 0, MinSize = 1, PreferredSize = 2 }
        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { None = 0, WidthControlsHeight = 1, HeightControlsWidth = 2, FitInParent = 3, EnvelopeParent = 4 }
        public AspectMode aspectMode { get; set; }
        public float aspectRatio { get; set; } = 1f;
    }
    public static class LayoutRebuilder
    {
        /// <summary>
        /// Both are empty: no layout group or fitter in this stub ever moves or resizes children.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        public int left { get; set; } public int right { get; set; } public int top { get; set; } public int bottom { get; set; }
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }
}
