// Stand-in for the Unity engine: UIBehaviour and the UI graphics (Graphic, MaskableGraphic, Image, Text, RawImage) with Font: what each would draw, held for the game to read back.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
    public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        public virtual bool IsActive() { return isActiveAndEnabled; }
        public bool IsDestroyed() { return this == null; }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        static Material s_defaultGraphicMaterial;

        [SerializeField] internal Material m_Material;
        [SerializeField] internal Color m_Color = Color.white;
        [SerializeField] internal bool m_RaycastTarget = true;

        static Graphic() { EngineHost.s_onReset += () => s_defaultGraphicMaterial = null; }

        /// <summary>The material UI graphics share when none is set.</summary>
        public static Material defaultGraphicMaterial
        {
            get
            {
                if (s_defaultGraphicMaterial == null) s_defaultGraphicMaterial = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
                return s_defaultGraphicMaterial;
            }
        }
        public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }
        /// <summary>The material set on the graphic, else the shared default (not a copy, as in Unity).</summary>
        public virtual Material material { get { return m_Material != null ? m_Material : defaultMaterial; } set { m_Material = value; } }
        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        /// <summary>The nearest Canvas in the parents.</summary>
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
    }

    public abstract class MaskableGraphic : Graphic
    {
        [SerializeField] internal bool m_Maskable = true;

        public bool maskable { get { return m_Maskable; } set { m_Maskable = value; } }
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
        public enum FillMethod { Horizontal = 0, Vertical = 1, Radial90 = 2, Radial180 = 3, Radial360 = 4 }

        [SerializeField] internal Sprite m_Sprite;
        internal Sprite m_OverrideSprite;
        [SerializeField] internal Type m_Type;
        [SerializeField] internal bool m_PreserveAspect;
        [SerializeField] internal bool m_FillCenter = true;
        [SerializeField] internal FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] internal float m_FillAmount = 1f;
        [SerializeField] internal bool m_FillClockwise = true;
        [SerializeField] internal int m_FillOrigin;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        /// <summary>The sprite shown: the override when set, else sprite.</summary>
        public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; } set { m_OverrideSprite = value; } }
        public Type type { get { return m_Type; } set { m_Type = value; } }
        public bool preserveAspect { get { return m_PreserveAspect; } set { m_PreserveAspect = value; } }
        public bool fillCenter { get { return m_FillCenter; } set { m_FillCenter = value; } }
        public FillMethod fillMethod { get { return m_FillMethod; } set { m_FillMethod = value; } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
        public bool fillClockwise { get { return m_FillClockwise; } set { m_FillClockwise = value; } }
        public int fillOrigin { get { return m_FillOrigin; } set { m_FillOrigin = value; } }
        /// <summary>The sprite's pixels per unit over the canvas's reference pixels per unit.</summary>
        public float pixelsPerUnit
        {
            get
            {
                float spritePpu = overrideSprite != null ? overrideSprite.pixelsPerUnit : 100f;
                var c = canvas;
                return spritePpu / (c != null ? c.referencePixelsPerUnit : 100f);
            }
        }

        /// <summary>Sizes the rect to the sprite's pixel size (scaled by pixelsPerUnit), with the anchors together.</summary>
        public void SetNativeSize()
        {
            var s = overrideSprite;
            if (s == null) return;
            var rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(s.rect.width / pixelsPerUnit, s.rect.height / pixelsPerUnit);
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] internal Font m_Font;
        [SerializeField] internal int m_FontSize = 14;
        [SerializeField] internal FontStyle m_FontStyle;
        [SerializeField] internal bool m_BestFit;
        [SerializeField] internal int m_MinSize = 10;
        [SerializeField] internal int m_MaxSize = 40;
        [SerializeField] internal TextAnchor m_Alignment;
        [SerializeField] internal bool m_RichText = true;
        [SerializeField] internal HorizontalWrapMode m_HorizontalOverflow;
        [SerializeField] internal VerticalWrapMode m_VerticalOverflow;
        [SerializeField] internal float m_LineSpacing = 1f;
        [SerializeField] internal string m_Text = "";

        /// <summary>Null sets the empty string, as in Unity.</summary>
        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public Font font { get { return m_Font; } set { m_Font = value; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
        public FontStyle fontStyle { get { return m_FontStyle; } set { m_FontStyle = value; } }
        public bool resizeTextForBestFit { get { return m_BestFit; } set { m_BestFit = value; } }
        public int resizeTextMinSize { get { return m_MinSize; } set { m_MinSize = value; } }
        public int resizeTextMaxSize { get { return m_MaxSize; } set { m_MaxSize = value; } }
        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
        public bool supportRichText { get { return m_RichText; } set { m_RichText = value; } }
        public HorizontalWrapMode horizontalOverflow { get { return m_HorizontalOverflow; } set { m_HorizontalOverflow = value; } }
        public VerticalWrapMode verticalOverflow { get { return m_VerticalOverflow; } set { m_VerticalOverflow = value; } }
        public float lineSpacing { get { return m_LineSpacing; } set { m_LineSpacing = value; } }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] internal Texture m_Texture;
        [SerializeField] internal Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
        public Rect uvRect { get { return m_UVRect; } set { m_UVRect = value; } }
    }
}
