// Stand-in for the Unity engine: Animator, with no state machine: the current state is the one last played, its
// normalizedTime grows by deltaTime * speed / length (past 1 too), parameters are only kept, and an IK pass ends each frame.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AvatarIKGoal { LeftFoot = 0, RightFoot = 1, LeftHand = 2, RightHand = 3 }

    public class Animator : Behaviour
    {
        const string BaseLayer = "Base Layer.";
        static readonly uint[] s_crcTable = BuildCrcTable();
        static readonly Dictionary<int, string> s_names = new Dictionary<int, string>();

        /// <summary>Stand-in only: the length in seconds of a state with no length set.</summary>
        public static float DefaultStateLength = 1f;

        [SerializeField] internal RuntimeAnimatorController m_Controller;
        [SerializeField] internal List<string> m_stateLengthNames = new List<string>();
        [SerializeField] internal List<float> m_stateLengths = new List<float>();

        readonly Dictionary<int, object> m_parameters = new Dictionary<int, object>();
        readonly Dictionary<int, AnimationClip> m_clips = new Dictionary<int, AnimationClip>();
        readonly Vector3?[] m_ikPositions = new Vector3?[4];
        readonly float[] m_ikPositionWeights = new float[4];
        string m_stateName = "";
        int m_fullPathHash, m_shortNameHash;
        double m_normalizedTime; // summed in double so that 60 steps of 1/60 s reach 1
        float m_speed = 1f;
        Vector3? m_bodyPosition;

        static Animator() { EngineHost.s_onReset += () => DefaultStateLength = 1f; }

        /// <summary>Unity's hash of a state or parameter name: the CRC-32 of its UTF-8 bytes.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in Encoding.UTF8.GetBytes(name ?? "")) crc = s_crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            int hash = (int)~crc;
            lock (s_names) s_names[hash] = name ?? "";
            return hash;
        }

        static uint[] BuildCrcTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                table[i] = c;
            }
            return table;
        }

        /// <summary>Stand-in only: sets the length in seconds of the state with that (short) name on this animator.</summary>
        public void SetStateLength(string state, float seconds)
        {
            int i = m_stateLengthNames.IndexOf(state);
            if (i < 0) { m_stateLengthNames.Add(state); m_stateLengths.Add(seconds); }
            else m_stateLengths[i] = seconds;
        }

        float StateLength()
        {
            int i = m_stateLengthNames.IndexOf(m_stateName);
            return i >= 0 ? m_stateLengths[i] : DefaultStateLength;
        }

        // ---- properties ----
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set { if (m_Controller == value) return; m_Controller = value; Rebind(); }
        }
        public float speed { get { return m_speed; } set { m_speed = value; } }
        public Vector3 bodyPosition { get { return m_bodyPosition ?? transform.position; } set { m_bodyPosition = value; } }

        // ---- parameters ----
        T Get<T>(int id) { object v; return m_parameters.TryGetValue(id, out v) && v is T t ? t : default(T); }
        public bool GetBool(string name) { return Get<bool>(StringToHash(name)); }
        public void SetBool(string name, bool value) { m_parameters[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { m_parameters[id] = value; }

        // ---- states ----
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime); }
        /// <summary>Plays the state named by its short name or "Base Layer." path (or their hashes). With no time given,
        /// the state already playing goes on and another one starts from 0.</summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            string name;
            lock (s_names) s_names.TryGetValue(stateNameHash, out name);
            int full = stateNameHash, shortHash = stateNameHash;
            if (name != null && name.StartsWith(BaseLayer)) { name = name.Substring(BaseLayer.Length); shortHash = StringToHash(name); }
            else if (name != null) full = StringToHash(BaseLayer + name);
            bool same = full == m_fullPathHash;
            m_stateName = name ?? "";
            m_fullPathHash = full;
            m_shortNameHash = shortHash;
            if (!float.IsNegativeInfinity(normalizedTime)) m_normalizedTime = normalizedTime;
            else if (!same) m_normalizedTime = 0d;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(m_fullPathHash, m_shortNameHash, (float)m_normalizedTime);
        }
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) { return default(AnimatorTransitionInfo); }

        /// <summary>One clip for the current state, named after it (the controller's clip of that name if it has one).</summary>
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            AnimationClip clip = null;
            if (m_Controller != null)
                foreach (var c in m_Controller.animationClips) if (c != null && c.name == m_stateName) clip = c;
            if (clip == null && !m_clips.TryGetValue(m_fullPathHash, out clip)) m_clips[m_fullPathHash] = clip = new AnimationClip { name = m_stateName };
            return new[] { new AnimatorClipInfo(clip) };
        }

        /// <summary>Back to the unnamed starting state with the parameters cleared, as Unity does on a rebind.</summary>
        public void Rebind()
        {
            m_stateName = "";
            m_fullPathHash = m_shortNameHash = 0;
            m_normalizedTime = 0d;
            m_parameters.Clear();
            m_clips.Clear();
        }

        // ---- IK ----
        public Vector3 GetIKPosition(AvatarIKGoal goal) { return m_ikPositions[(int)goal] ?? transform.position; }
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { m_ikPositions[(int)goal] = goalPosition; }
        public float GetIKPositionWeight(AvatarIKGoal goal) { return m_ikPositionWeights[(int)goal]; }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { m_ikPositionWeights[(int)goal] = value; }

        // ---- engine ----
        internal override void EngineUpdate()
        {
            m_bodyPosition = null;
            for (int i = 0; i < 4; i++) m_ikPositions[i] = null;
            float dt = Time.deltaTime;
            float length = StateLength();
            if (length > 0f) m_normalizedTime += dt * m_speed / length;
            EngineHost.SendToScripts(gameObject, "OnAnimatorIK", 0);
        }

        /// <summary>Deactivating the object loses the animator's state, as in Unity.</summary>
        internal override void EngineAliveChanged(bool alive) { if (!alive) Rebind(); }
    }
}
