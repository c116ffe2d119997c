// Stand-in for the Unity engine: Texture, Texture2D and RenderTexture (named placeholders with a size), and Sprite (a rectangle of a texture with its pivot and pixels per unit).
namespace UnityEngine
{
    public class Texture : Object
    {
        [SerializeField] internal int m_Width, m_Height;

        protected Texture() { }

        public virtual int width { get { return m_Width; } }
        public virtual int height { get { return m_Height; } }
    }

    public sealed class Texture2D : Texture
    {
        Texture2D() { }
        public Texture2D(int width, int height) { m_Width = width; m_Height = height; }
    }

    public class RenderTexture : Texture
    {
        RenderTexture() { }
        public RenderTexture(int width, int height, int depth) { m_Width = width; m_Height = height; }
    }

    public sealed class Sprite : Object
    {
        [SerializeField] internal Rect m_Rect;
        [SerializeField] internal Vector2 m_Pivot;
        [SerializeField] internal float m_PixelsToUnits = 100f;

        Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
        /// <summary>A sprite over rect of the texture; pivot is given normalized (0..1) as in Unity.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { m_Rect = rect, m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), m_PixelsToUnits = pixelsPerUnit };
        }

        public Rect rect { get { return m_Rect; } }
        /// <summary>The pivot in pixels from the bottom left of rect.</summary>
        public Vector2 pivot { get { return m_Pivot; } }
        /// <summary>Local bounds in units around the pivot; 0.2 deep, as Unity gives sprites.</summary>
        public Bounds bounds
        {
            get
            {
                var size = new Vector3(m_Rect.width / m_PixelsToUnits, m_Rect.height / m_PixelsToUnits, 0.2f);
                var center = new Vector3((m_Rect.width * 0.5f - m_Pivot.x) / m_PixelsToUnits, (m_Rect.height * 0.5f - m_Pivot.y) / m_PixelsToUnits, 0f);
                return new Bounds(center, size);
            }
        }
    }
}
