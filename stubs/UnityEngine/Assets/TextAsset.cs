// Stand-in for the Unity engine: TextAsset and Resources (UnloadUnusedAssets only).
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        [SerializeField] internal byte[] m_Script = new byte[0];
        public TextAsset() { }
        public TextAsset(string text) { m_Script = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Script = bytes; }
        public string text { get { return Encoding.UTF8.GetString(m_Script); } }
        public byte[] bytes { get { return m_Script; } }
        public long dataSize { get { return m_Script.Length; } }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        /// <summary>Nothing to free here: a completed operation.</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }
}
