// Stand-in for the Unity engine: Camera (its settings and Unity's screen/viewport/world conversions from its transform) and Screen (1920x1080).
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        [SerializeField] internal bool m_Orthographic;
        [SerializeField] internal float m_OrthographicSize = 5f;
        [SerializeField] internal float m_FieldOfView = 60f;
        [SerializeField] internal Rect m_NormalizedViewPortRect = new Rect(0f, 0f, 1f, 1f);
        [SerializeField] internal RenderTexture m_TargetTexture;
        float m_aspect = -1f;

        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }

        /// <summary>The viewport in pixels: rect over the target texture, or over the screen.</summary>
        public Rect pixelRect
        {
            get
            {
                float w = m_TargetTexture != null ? m_TargetTexture.width : Screen.width, h = m_TargetTexture != null ? m_TargetTexture.height : Screen.height;
                var r = m_NormalizedViewPortRect;
                return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
            }
        }
        /// <summary>Width over height of the viewport (16:9 on the default screen) unless set.</summary>
        public float aspect
        {
            get { if (m_aspect > 0f) return m_aspect; var r = pixelRect; return r.height > 0f ? r.width / r.height : 1f; }
            set { m_aspect = value; }
        }

        /// <summary>Half the view height at distance z in front of the camera.</summary>
        float HalfHeight(float z) { return m_Orthographic ? m_OrthographicSize : z * Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad); }

        /// <summary>x, y in 0..1 across the view; z the distance in front of the camera.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float h = HalfHeight(position.z);
            var local = new Vector3((position.x - 0.5f) * 2f * h * aspect, (position.y - 0.5f) * 2f * h, position.z);
            var t = transform;
            return t.position + t.rotation * local;
        }
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var t = transform;
            var local = Quaternion.Inverse(t.rotation) * (position - t.position);
            float h = HalfHeight(local.z);
            return new Vector3(local.x / (2f * h * aspect) + 0.5f, local.y / (2f * h) + 0.5f, local.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }
        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
    }

    public static class Screen
    {
        static Screen() { EngineHost.s_onReset += Reset; Reset(); }
        static void Reset() { width = 1920; height = 1080; fullScreen = true; }

        public static int width { get; private set; }
        public static int height { get; private set; }
        public static bool fullScreen { get; set; }
    }
}
