// Stand-in for the Unity engine: the Animator's state, clip and transition info, AnimationClip and the controllers.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        int m_FullPath, m_Name;
        float m_NormalizedTime;

        internal AnimatorStateInfo(int fullPath, int shortName, float normalizedTime)
        {
            m_FullPath = fullPath; m_Name = shortName; m_NormalizedTime = normalizedTime;
        }

        public int fullPathHash { get { return m_FullPath; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        /// <summary>True for the state's short name or its "Base Layer." path.</summary>
        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == m_FullPath || h == m_Name; }
    }

    public struct AnimatorTransitionInfo
    {
        /// <summary>
        /// Always 0 here, whereas Unity gives the current transition's hash.
        /// </summary>
        public int fullPathHash { get { return 0; } }
    }

    public struct AnimatorClipInfo
    {
        readonly AnimationClip m_Clip;
        internal AnimatorClipInfo(AnimationClip clip) { m_Clip = clip; }
        public AnimationClip clip { get { return m_Clip; } }
    }

    public class Motion : Object { }

    public class AnimationClip : Motion
    {
        [SerializeField] internal float m_SampleRate = 60f;
        public float frameRate { get { return m_SampleRate; } set { m_SampleRate = value; } }
    }

    public class RuntimeAnimatorController : Object
    {
        [SerializeField] internal AnimationClip[] m_AnimationClips = new AnimationClip[0];
        protected RuntimeAnimatorController() { }
        public AnimationClip[] animationClips { get { return m_AnimationClips; } }
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        public AnimatorOverrideController() { }
    }
}
