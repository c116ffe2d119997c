// Stand-in for the Unity engine: Rigidbody2D and its enums; PhysicsWorld moves it once per physics step.
using System;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
    /// <summary>
    /// Unity's ForceMode2D also has Force = 0, which this stub does not define. AddForce still
    /// treats any value other than Impulse as a continuous force: it is summed in m_force, divided
    /// by mass and applied over the next Integrate step.
    /// </summary>
    public enum ForceMode2D { Impulse = 1 }

    /// <summary>
    /// Unity's enum also has FreezePosition = 3, the two position flags together. It is not defined
    /// here, so code must combine FreezePositionX | FreezePositionY instead.
    /// </summary>
    [Flags]
    public enum RigidbodyConstraints2D
    {
        None = 0,
        FreezePositionX = 1,
        FreezePositionY = 2,
        FreezeRotation = 4,
        FreezeAll = 7,
    }

    public sealed class Rigidbody2D : Component
    {
        [SerializeField] internal RigidbodyType2D m_BodyType = RigidbodyType2D.Dynamic;
        [SerializeField] internal bool m_Simulated = true;
        [SerializeField] internal float m_Mass = 1f, m_LinearDrag, m_AngularDrag = 0.05f, m_GravityScale = 1f;
        [SerializeField] internal RigidbodyConstraints2D m_Constraints;
        internal Vector2 m_velocity, m_force, m_stepMove;
        internal float m_angularVelocity;
        internal bool m_sleeping;
        internal Vector2? m_movePosition;
        internal float? m_moveRotation;

        public Vector2 velocity { get { return m_velocity; } set { m_velocity = value; m_sleeping = false; } }
        public float angularVelocity { get { return m_angularVelocity; } set { m_angularVelocity = value; m_sleeping = false; } }
        public float mass { get { return m_Mass; } set { m_Mass = Mathf.Max(value, 0.0001f); } }
        public float drag { get { return m_LinearDrag; } set { m_LinearDrag = Mathf.Max(value, 0f); } }
        public float gravityScale { get { return m_GravityScale; } set { m_GravityScale = value; } }
        public RigidbodyConstraints2D constraints { get { return m_Constraints; } set { m_Constraints = value; } }
        public bool freezeRotation
        {
            get { return (m_Constraints & RigidbodyConstraints2D.FreezeRotation) != 0; }
            set { m_Constraints = value ? m_Constraints | RigidbodyConstraints2D.FreezeRotation : m_Constraints & ~RigidbodyConstraints2D.FreezeRotation; }
        }
        public RigidbodyType2D bodyType
        {
            get { return m_BodyType; }
            set { m_BodyType = value; if (value == RigidbodyType2D.Static) { m_velocity = Vector2.zero; m_angularVelocity = 0f; } }
        }
        public bool isKinematic { get { return m_BodyType == RigidbodyType2D.Kinematic; } set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; } }
        public bool simulated { get { return m_Simulated; } set { m_Simulated = value; } }

        public float rotation
        {
            get { return transform.eulerAngles.z; }
            set { var e = transform.eulerAngles; transform.eulerAngles = new Vector3(e.x, e.y, value); }
        }

        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (m_BodyType != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) m_velocity += force / m_Mass;
            else m_force += force;
            m_sleeping = false;
        }

        public bool IsSleeping() { return m_sleeping; }
        public void WakeUp() { m_sleeping = false; }

        internal override void EngineAliveChanged(bool alive) { PhysicsWorld.Register(PhysicsWorld.s_bodies, this, alive); }

        /// <summary>One physics step: gravity, forces and drag for a dynamic body, then the move by its velocity.</summary>
        internal void Integrate(float dt)
        {
            m_stepMove = Vector2.zero;
            if (m_BodyType == RigidbodyType2D.Static || m_sleeping) { m_force = Vector2.zero; m_movePosition = null; m_moveRotation = null; return; }
            if (m_BodyType == RigidbodyType2D.Dynamic)
            {
                m_velocity = (m_velocity + (Physics2D.gravity * m_GravityScale + m_force / m_Mass) * dt) * (1f / (1f + dt * m_LinearDrag));
                m_angularVelocity *= 1f / (1f + dt * m_AngularDrag);
            }
            m_force = Vector2.zero;
            if ((m_Constraints & RigidbodyConstraints2D.FreezePositionX) != 0) m_velocity.x = 0f;
            if ((m_Constraints & RigidbodyConstraints2D.FreezePositionY) != 0) m_velocity.y = 0f;
            if ((m_Constraints & RigidbodyConstraints2D.FreezeRotation) != 0) m_angularVelocity = 0f;
            var t = transform;
            m_stepMove = m_movePosition.HasValue ? m_movePosition.Value - (Vector2)t.position : m_velocity * dt;
            m_movePosition = null;
            t.position += (Vector3)m_stepMove;
            if (m_moveRotation.HasValue) rotation = m_moveRotation.Value;
            else if (m_angularVelocity != 0f) t.Rotate(0f, 0f, m_angularVelocity * dt, Space.World);
            m_moveRotation = null;
        }
    }
}
