// Stand-in for the Unity engine: UIBehaviour and the UI graphics (Graphic, MaskableGraphic, Image, Text, RawImage): what each would draw, held for the game to read back.
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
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
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        [SerializeField] internal Sprite m_Sprite;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] internal int m_MaxSize = 40;
        [SerializeField] internal TextAnchor m_Alignment;
        [SerializeField] internal string m_Text = "";

        /// <summary>Null sets the empty string, as in Unity.</summary>
        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public int resizeTextMaxSize { get { return m_MaxSize; } set { m_MaxSize = value; } }
        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
    }

    public class RawImage : MaskableGraphic { }
}
