// Stand-in for the Unity engine: TextAsset and Resources (UnloadUnusedAssets only).
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        [SerializeField] internal byte[] m_Script = new byte[0];
        public TextAsset() { }
        internal TextAsset(byte[] bytes) { m_Script = bytes; }
        public string text { get { return Encoding.UTF8.GetString(m_Script); } }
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
