// Stand-in for the Unity engine: the 3D Rigidbody and ForceMode, only as far as the samples use them (no 3D simulation).
namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public sealed class Rigidbody : Component
    {
        [SerializeField] internal float m_Mass = 1f, m_Drag, m_AngularDrag = 0.05f;
        [SerializeField] internal bool m_UseGravity = true, m_IsKinematic;
        internal Vector3 m_velocity, m_angularVelocity;
        float m_maxAngularVelocity = 7f;

        public Vector3 velocity { get { return m_velocity; } set { m_velocity = value; } }
        public Vector3 angularVelocity { get { return m_angularVelocity; } set { m_angularVelocity = Vector3.ClampMagnitude(value, m_maxAngularVelocity); } }
        public float maxAngularVelocity { get { return m_maxAngularVelocity; } set { m_maxAngularVelocity = value; } }
        public float mass { get { return m_Mass; } set { m_Mass = value; } }
        public float drag { get { return m_Drag; } set { m_Drag = value; } }
        public float angularDrag { get { return m_AngularDrag; } set { m_AngularDrag = value; } }
        public bool useGravity { get { return m_UseGravity; } set { m_UseGravity = value; } }
        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }

        /// <summary>Applies the change of velocity at once, as one step of the given mode.</summary>
        static Vector3 Change(Vector3 f, ForceMode mode, float mass)
        {
            return mode == ForceMode.Force ? f / mass * Time.deltaTime : mode == ForceMode.Acceleration ? f * Time.deltaTime : mode == ForceMode.Impulse ? f / mass : f;
        }
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { if (!m_IsKinematic) m_velocity += Change(force, mode, m_Mass); }
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { if (!m_IsKinematic) angularVelocity = m_angularVelocity + Change(torque, mode, m_Mass); }
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { AddTorque(transform.TransformDirection(torque), mode); }
    }
}
