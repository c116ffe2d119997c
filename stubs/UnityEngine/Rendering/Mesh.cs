// Stand-in for the Unity engine: Mesh (vertex data and bounds), MeshFilter (copying its mesh on first access as Unity does) and Cloth.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        [SerializeField] internal Vector3[] m_Vertices = new Vector3[0];
        [SerializeField] internal Vector2[] m_UV = new Vector2[0];
        [SerializeField] internal int[] m_Triangles = new int[0];
        [SerializeField] internal Bounds m_Bounds;
        /// <summary>The filter that made this copy through MeshFilter.mesh.</summary>
        internal MeshFilter m_owner;

        public Mesh() { }

        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = (Vector2[])value.Clone(); } }
        /// <summary>Setting the triangles recalculates the bounds, as in Unity.</summary>
        public int[] triangles { get { return (int[])m_Triangles.Clone(); } set { m_Triangles = (int[])value.Clone(); RecalculateBounds(); } }
        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

        public void Clear() { Clear(true); }
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0]; m_UV = new Vector2[0]; m_Triangles = new int[0];
            m_Bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = new Bounds(); return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (var v in m_Vertices) b.Encapsulate(v);
            m_Bounds = b;
        }

        /// <summary>The normals are not kept: nothing reads them.</summary>
        public void RecalculateNormals() { }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] internal Mesh m_Mesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
        /// <summary>This filter's own copy of the mesh, made on first access (a new empty mesh when none is set).</summary>
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null) m_Mesh = new Mesh { m_owner = this };
                else if (m_Mesh.m_owner != this)
                {
                    var copy = Instantiate(m_Mesh);
                    copy.name = m_Mesh.name + " Instance";
                    copy.m_owner = this;
                    m_Mesh = copy;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; }
        }
    }

    public sealed class Cloth : Component
    {
        [SerializeField] internal bool m_Enabled = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
    }
}
