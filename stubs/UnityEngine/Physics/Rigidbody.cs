// Stands in for UnityEngine.Rigidbody: holds the body's values; forces change velocity by the impulse rules (no simulation).
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        Vector3 m_velocity, m_angularVelocity;
        bool m_sleeping;
        Vector3? m_centerOfMass;

        public float mass = 1f;
        public float drag = 0f;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        public bool isKinematic;
        public bool detectCollisions = true;
        public bool freezeRotation;
        public float sleepThreshold = 0.005f;
        public float maxAngularVelocity = 7f;
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;
        public RigidbodyConstraints constraints;
        public Vector3 inertiaTensor = Vector3.one;

        public Vector3 velocity { get => m_velocity; set { m_velocity = value; m_sleeping = false; } }
        public Vector3 angularVelocity { get => m_angularVelocity; set { m_angularVelocity = value; m_sleeping = false; } }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public Vector3 centerOfMass { get => m_centerOfMass ?? Vector3.zero; set => m_centerOfMass = value; }
        public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);

        public void MovePosition(Vector3 p) { position = p; }
        public void MoveRotation(Quaternion r) { rotation = r; }
        public void ResetCenterOfMass() { m_centerOfMass = null; }
        public void ResetInertiaTensor() { inertiaTensor = Vector3.one; }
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
        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.rotation * force, mode);
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            angularVelocity += Delta(torque, mode, mass);
        }
        public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddTorque(new Vector3(x, y, z), mode);
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddTorque(transform.rotation * torque, mode);
        public void AddRelativeTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddRelativeTorque(new Vector3(x, y, z), mode);

        // Pushes away from the explosion point; the force falls off linearly to zero at the radius (radius 0: full force).
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 from = explosionPosition - Vector3.up * upwardsModifier;
            Vector3 d = worldCenterOfMass - from;
            float dist = d.magnitude;
            if (explosionRadius > 0f && dist > explosionRadius) return;
            float scale = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
            AddForce((dist > 0f ? d / dist : Vector3.up) * (explosionForce * scale), mode);
        }
    }
}
