// Stand-in for the Unity engine: the Animator's state, clip and transition info, AnimationClip and the controllers.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        int m_FullPath, m_Name;
        float m_NormalizedTime, m_Length;

        internal AnimatorStateInfo(int fullPath, int shortName, float normalizedTime, float length)
        {
            m_FullPath = fullPath; m_Name = shortName; m_NormalizedTime = normalizedTime; m_Length = length;
        }

        public int fullPathHash { get { return m_FullPath; } }
        public int shortNameHash { get { return m_Name; } }
        public int nameHash { get { return m_FullPath; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return m_Length; } }
        public float speed { get { return 1f; } }
        public float speedMultiplier { get { return 1f; } }
        public int tagHash { get { return 0; } }
        public bool loop { get { return false; } }
        /// <summary>True for the state's short name or its "Base Layer." path.</summary>
        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == m_FullPath || h == m_Name; }
        public bool IsTag(string tag) { return false; }
    }

    public struct AnimatorTransitionInfo
    {
        public int fullPathHash { get { return 0; } }
        public int nameHash { get { return 0; } }
        public int userNameHash { get { return 0; } }
        public float normalizedTime { get { return 0f; } }
        public float duration { get { return 0f; } }
        public bool anyState { get { return false; } }
        public bool IsName(string name) { return false; }
        public bool IsUserName(string name) { return false; }
    }

    public struct AnimatorClipInfo
    {
        readonly AnimationClip m_Clip;
        readonly float m_Weight;
        internal AnimatorClipInfo(AnimationClip clip, float weight) { m_Clip = clip; m_Weight = weight; }
        public AnimationClip clip { get { return m_Clip; } }
        public float weight { get { return m_Weight; } }
    }

    public class Motion : Object { }

    public class AnimationClip : Motion
    {
        [SerializeField] internal float m_Length = 1f;
        [SerializeField] internal float m_SampleRate = 60f;
        [SerializeField] internal bool m_Legacy;
        public float length { get { return m_Length; } }
        public float frameRate { get { return m_SampleRate; } set { m_SampleRate = value; } }
        public bool legacy { get { return m_Legacy; } set { m_Legacy = value; } }
        public bool isLooping { get { return false; } }
    }

    public class RuntimeAnimatorController : Object
    {
        [SerializeField] internal AnimationClip[] m_AnimationClips = new AnimationClip[0];
        protected RuntimeAnimatorController() { }
        public AnimationClip[] animationClips { get { return m_AnimationClips; } }
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        [SerializeField] internal RuntimeAnimatorController m_Controller;
        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set { m_Controller = value; m_AnimationClips = value != null ? value.animationClips : new AnimationClip[0]; }
        }
        public int overridesCount { get { return m_AnimationClips.Length; } }
    }
}
