// Stands in for UnityEngine.Rigidbody: holds the body's values; forces change velocity by the impulse rules (no simulation).
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        Vector3 m_velocity, m_angularVelocity;
        bool m_sleeping;

        public float mass = 1f;
        public bool useGravity = true;
        public bool isKinematic;
        public float sleepThreshold = 0.005f;
        public RigidbodyInterpolation interpolation;

        public Vector3 velocity { get => m_velocity; set { m_velocity = value; m_sleeping = false; } }
        public Vector3 angularVelocity { get => m_angularVelocity; set { m_angularVelocity = value; m_sleeping = false; } }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        /// <summary>
        /// Empty in this stub; Unity recomputes the centre of mass from the attached colliders.
        /// </summary>
        public void ResetCenterOfMass() { }
        public void ResetInertiaTensor() { }
        public void Sleep() { m_velocity = m_angularVelocity = Vector3.zero; m_sleeping = true; }
        public void WakeUp() { m_sleeping = false; }
        public bool IsSleeping() => m_sleeping;

        // Velocity change for force f under the mode: Force f*dt/m, Acceleration f*dt, Impulse f/m, VelocityChange f.
        Vector3 Delta(Vector3 f, ForceMode mode, float inertia)
        {
            float dt = Time.fixedDeltaTime;
            switch (mode)
            {
                case ForceMode.Force: return f * (dt / inertia);
                case ForceMode.Acceleration: return f * dt;
                case ForceMode.Impulse: return f / inertia;
                default: return f;
            }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            velocity += Delta(force, mode, mass);
        }
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            // Torque here changes angular velocity through the mass. Unity divides torque by the
            // body's inertia tensor instead.
            angularVelocity += Delta(torque, mode, mass);
        }
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddTorque(transform.rotation * torque, mode);
    }
}
