// Stand-in for the Unity engine: Renderer, SpriteRenderer, MeshRenderer, ParticleSystemRenderer, SortingLayer and SortingGroup: what a renderer would draw with (materials, sorting, sprite, colour), and its world bounds.
namespace UnityEngine
{
    /// <summary>
    /// Unity's VisibleInsideMask (1) has no member in this stub, so only None and
    /// VisibleOutsideMask can be named.
    /// </summary>
    public enum SpriteMaskInteraction { None = 0, VisibleOutsideMask = 2 }
    /// <summary>
    /// Unity also has Tiled (2), which this stub lacks; LocalBounds lays out any mode other than
    /// Simple as Sliced.
    /// </summary>
    public enum SpriteDrawMode { Simple = 0, Sliced = 1 }

    public class Renderer : Component
    {
        [SerializeField] internal bool m_Enabled = true;
        [SerializeField] internal Material[] m_Materials = new Material[0];
        [SerializeField] internal int m_SortingLayerID;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }
        public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = (Material[])value.Clone(); } }
        /// <summary>The first material, copied for this renderer on first access as Unity does.</summary>
        public Material material { get { return m_Materials.Length > 0 ? Instanced(0) : null; } set { sharedMaterial = value; } }
        public Material[] materials
        {
            get { for (int i = 0; i < m_Materials.Length; i++) Instanced(i); return (Material[])m_Materials.Clone(); }
            set { sharedMaterials = value; }
        }
        Material Instanced(int index)
        {
            var m = m_Materials[index];
            if (m != null && m.m_owner != this)
            {
                m = new Material(m) { name = m.name + " (Instance)" };
                m.m_owner = this;
                m_Materials[index] = m;
            }
            return m;
        }

        public int sortingLayerID { get { return m_SortingLayerID; } set { m_SortingLayerID = value; } }
        public string sortingLayerName { get { return SortingLayer.IDToName(m_SortingLayerID); } set { m_SortingLayerID = SortingLayer.NameToID(value); } }

        /// <summary>World-space box around the drawn shape: the local bounds carried through the transform.</summary>
        public Bounds bounds
        {
            get
            {
                var lb = LocalBounds();
                var m = transform.localToWorldMatrix;
                var e = lb.extents;
                var ext = new Vector3(
                    Mathf.Abs(m.m00) * e.x + Mathf.Abs(m.m01) * e.y + Mathf.Abs(m.m02) * e.z,
                    Mathf.Abs(m.m10) * e.x + Mathf.Abs(m.m11) * e.y + Mathf.Abs(m.m12) * e.z,
                    Mathf.Abs(m.m20) * e.x + Mathf.Abs(m.m21) * e.y + Mathf.Abs(m.m22) * e.z);
                return new Bounds(m.MultiplyPoint3x4(lb.center), ext * 2f);
            }
        }
        internal virtual Bounds LocalBounds() { return new Bounds(Vector3.zero, Vector3.zero); }
    }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] internal Sprite m_Sprite;
        [SerializeField] internal Color m_Color = Color.white;
        [SerializeField] internal SpriteDrawMode m_DrawMode;
        [SerializeField] internal Vector2 m_Size = Vector2.one;
        [SerializeField] internal SpriteMaskInteraction m_MaskInteraction;

        public SpriteRenderer() { m_Materials = new[] { Material.SpritesDefault }; }

        /// <summary>In Simple mode the size follows the sprite, as Unity keeps it.</summary>
        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; if (m_DrawMode == SpriteDrawMode.Simple && value != null) m_Size = value.bounds.size; }
        }
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public SpriteDrawMode drawMode { get { return m_DrawMode; } set { m_DrawMode = value; } }
        /// <summary>The size drawn in Sliced mode.</summary>
        public Vector2 size { get { return m_Size; } set { m_Size = value; } }
        public SpriteMaskInteraction maskInteraction { get { return m_MaskInteraction; } set { m_MaskInteraction = value; } }

        internal override Bounds LocalBounds()
        {
            if (m_Sprite == null) return new Bounds(Vector3.zero, Vector3.zero);
            var b = m_Sprite.bounds;
            if (m_DrawMode != SpriteDrawMode.Simple)
            {
                var r = m_Sprite.rect;
                var p = new Vector2(m_Sprite.pivot.x / r.width, m_Sprite.pivot.y / r.height);
                b = new Bounds(new Vector3((0.5f - p.x) * m_Size.x, (0.5f - p.y) * m_Size.y, 0f), new Vector3(m_Size.x, m_Size.y, b.size.z));
            }
            return b;
        }
    }

    public sealed class MeshRenderer : Renderer
    {
        internal override Bounds LocalBounds()
        {
            var f = GetComponent<MeshFilter>();
            return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : base.LocalBounds();
        }
    }

    /// <summary>
    /// Gives no local bounds of its own here, so its bounds is a zero-size box at the transform's
    /// position, unlike Unity, which bounds the particles drawn.
    /// </summary>
    public sealed class ParticleSystemRenderer : Renderer { }

    /// <summary>The project's sorting layers, back to front; "Default" has id 0.</summary>
    public struct SortingLayer
    {
        static readonly string[] s_names = { "CloseFar4", "CloseFar3", "CloseFar2", "Default", "CloseNear4", "UI" };
        static readonly int[] s_ids = { 1, 2, 3, 0, 4, 5 };

        /// <summary>The id of a layer by name; 0 (Default) for an unknown name.</summary>
        public static int NameToID(string name)
        {
            int i = System.Array.IndexOf(s_names, name);
            return i < 0 ? 0 : s_ids[i];
        }
        public static string IDToName(int id)
        {
            int i = System.Array.IndexOf(s_ids, id);
            return i < 0 ? "<unknown layer>" : s_names[i];
        }
    }
}

namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
        [SerializeField] internal int m_SortingOrder;

        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
    }
}
