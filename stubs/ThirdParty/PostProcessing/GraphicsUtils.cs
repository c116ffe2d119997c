// Replacement for Unity Post-Processing Stack v1 (GraphicsUtils.Destroy, the one member MaterialFactory uses).
namespace UnityEngine.PostProcessing
{
    public static class GraphicsUtils
    {
        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                if (Application.isPlaying) Object.Destroy(obj);
                else Object.DestroyImmediate(obj);
            }
        }
    }
}
