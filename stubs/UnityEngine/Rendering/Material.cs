// Stand-in for the Unity engine: Shader (named placeholders, property ids) and Material (the shader properties set on it, read back by name or id).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        static readonly List<string> s_propertyNames = new List<string>();
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

        Shader() { }

        /// <summary>A named placeholder for any shader name; the same object for the same name.</summary>
        public static Shader Find(string name)
        {
            // Unity's Shader.Find gives null for a name it cannot find. This stub creates a
            // placeholder for any non-null name, so a lookup never fails, and the shader's
            // renderQueue then comes only from its name prefix.
            if (name == null) return null;
            Shader s;
            if (!s_shaders.TryGetValue(name, out s) || s == null) s_shaders[name] = s = new Shader { name = name };
            return s;
        }

        /// <summary>A stable id per property name, kept for the whole run (scripts cache them in static fields).</summary>
        public static int PropertyToID(string name)
        {
            int id;
            if (!s_ids.TryGetValue(name, out id))
            {
                s_ids[name] = id = s_propertyNames.Count + 1;
                s_propertyNames.Add(name);
            }
            return id;
        }
        internal static string IDToPropertyName(int id) { return id > 0 && id <= s_propertyNames.Count ? s_propertyNames[id - 1] : null; }

        /// <summary>Transparent (3000) for the sprite and UI shaders, Geometry (2000) for the rest.</summary>
        public int renderQueue { get { return name.StartsWith("Sprites/") || name.StartsWith("UI/") ? 3000 : 2000; } }
    }

    public class Material : Object
    {
        /// <summary>Property names the game's shaders declare; HasProperty answers true for these and for any property set.</summary>
        static readonly string[] s_declared = { "_Color", "_AddColor", "_EmissionColor", "_EmissionMap", "_OColor", "_WColor", "_Tint", "_Val", "_Threshold", "_Alpha", "_Grayscale", "_On", "_SwingWidth", "_MainTex", "_MotionAmount" };
        static Material s_spritesDefault;

        const int kFloat = 0, kVector = 1, kTexture = 2;

        [Serializable]
        internal class Property
        {
            public int m_Kind;
            public string m_Name;
            public Vector4 m_Value;
            public Texture m_Texture;
            public Vector4 m_ScaleOffset = new Vector4(1f, 1f, 0f, 0f);
        }

        [SerializeField] internal Shader m_Shader;
        [SerializeField] internal List<Property> m_Properties = new List<Property>();
        [SerializeField] internal int m_CustomRenderQueue = -1;
        /// <summary>The renderer that made this copy through Renderer.material.</summary>
        internal Renderer m_owner;

        static Material() { EngineHost.s_onReset += () => s_spritesDefault = null; }
        Material() { }
        public Material(Shader shader) { m_Shader = shader; }
        public Material(Material source)
        {
            name = source.name;
            m_Shader = source.m_Shader;
            m_CustomRenderQueue = source.m_CustomRenderQueue;
            foreach (var p in source.m_Properties)
                m_Properties.Add(new Property { m_Kind = p.m_Kind, m_Name = p.m_Name, m_Value = p.m_Value, m_Texture = p.m_Texture, m_ScaleOffset = p.m_ScaleOffset });
        }

        /// <summary>The material a new SpriteRenderer comes with.</summary>
        internal static Material SpritesDefault
        {
            get
            {
                if (s_spritesDefault == null) s_spritesDefault = new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" };
                return s_spritesDefault;
            }
        }

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public int renderQueue
        {
            get { return m_CustomRenderQueue >= 0 ? m_CustomRenderQueue : m_Shader != null ? m_Shader.renderQueue : 2000; }
            set { m_CustomRenderQueue = value; }
        }

        Property Find(string name, int kind, bool create)
        {
            foreach (var p in m_Properties) if (p.m_Kind == kind && p.m_Name == name) return p;
            if (!create) return null;
            var added = new Property { m_Kind = kind, m_Name = name };
            m_Properties.Add(added);
            return added;
        }
        static string Name(int nameID) { return Shader.IDToPropertyName(nameID); }

        /// <summary>
        /// The answer does not depend on m_Shader. Every material answers true for the listed
        /// names, whatever its shader, whereas Unity checks the properties the material's own
        /// shader declares.
        /// </summary>
        public bool HasProperty(string name) { return Array.IndexOf(s_declared, name) >= 0 || m_Properties.Exists(p => p.m_Name == name); }

        public void SetColor(string name, Color value) { Find(name, kVector, true).m_Value = value; }
        public void SetColor(int nameID, Color value) { SetColor(Name(nameID), value); }
        /// <summary>An unset "_Color" reads white, as the shaders declare it; other unset colours read clear.</summary>
        public Color GetColor(string name) { var p = Find(name, kVector, false); return p != null ? (Color)p.m_Value : name == "_Color" ? Color.white : Color.clear; }
        public Color GetColor(int nameID) { return GetColor(Name(nameID)); }
        public void SetVector(string name, Vector4 value) { Find(name, kVector, true).m_Value = value; }
        public void SetFloat(string name, float value) { Find(name, kFloat, true).m_Value.x = value; }
        public void SetFloat(int nameID, float value) { SetFloat(Name(nameID), value); }
        /// <summary>
        /// An unset float reads 0 here, whereas Unity returns the default value the shader declares
        /// for that property.
        /// </summary>
        public float GetFloat(string name) { var p = Find(name, kFloat, false); return p != null ? p.m_Value.x : 0f; }
        public void SetTexture(string name, Texture value) { Find(name, kTexture, true).m_Texture = value; }
        public Texture GetTexture(string name) { var p = Find(name, kTexture, false); return p != null ? p.m_Texture : null; }
        public void SetTextureOffset(string name, Vector2 value) { var p = Find(name, kTexture, true); p.m_ScaleOffset.z = value.x; p.m_ScaleOffset.w = value.y; }
        public Vector2 GetTextureOffset(string name) { var p = Find(name, kTexture, false); return p != null ? new Vector2(p.m_ScaleOffset.z, p.m_ScaleOffset.w) : Vector2.zero; }
    }
}
