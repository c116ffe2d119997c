// Stand-in for the Unity engine: the 3D Rigidbody and ForceMode, only as far as the samples use them (no 3D simulation).
namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, Acceleration = 5 }

    public sealed class Rigidbody : Component
    {
        [SerializeField] internal float m_Mass = 1f;
        internal Vector3 m_angularVelocity;
        float m_maxAngularVelocity = 7f;

        public Vector3 angularVelocity { get { return m_angularVelocity; } set { m_angularVelocity = Vector3.ClampMagnitude(value, m_maxAngularVelocity); } }
        public float maxAngularVelocity { get { return m_maxAngularVelocity; } set { m_maxAngularVelocity = value; } }

        /// <summary>Applies the change of velocity at once, as one step of the given mode.</summary>
        static Vector3 Change(Vector3 f, ForceMode mode, float mass)
        {
            return mode == ForceMode.Force ? f / mass * Time.deltaTime : mode == ForceMode.Acceleration ? f * Time.deltaTime : mode == ForceMode.Impulse ? f / mass : f;
        }
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { angularVelocity = m_angularVelocity + Change(torque, mode, m_Mass); }
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { AddTorque(transform.TransformDirection(torque), mode); }
    }
}
