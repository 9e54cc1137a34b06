using UnityEngine;

namespace DestructibleStructure
{
    /// <summary>
    /// Holds an object (kinematic) on the structure it rests on, moving with it. The bond lets go,
    /// leaving the object to physics, when the structure is gone, when it has moved more than
    /// breakDistance from where it was bonded, or when the object takes an impulse above breakForce.
    /// </summary>
    public class DestructibleBond : MonoBehaviour
    {
        private Transform parent;
        private Rigidbody body;
        private float breakDistance;
        private float breakForce;
        private Vector3 parentStartPos;
        private Vector3 localPos;
        private Quaternion localRot;

        public void Init(GameObject parent, Rigidbody body, float breakDistance, float breakForce)
        {
            this.parent = parent.transform;
            this.body = body;
            this.breakDistance = breakDistance;
            this.breakForce = breakForce;
            parentStartPos = this.parent.position;
            localPos = this.parent.InverseTransformPoint(transform.position);
            localRot = Quaternion.Inverse(this.parent.rotation) * transform.rotation;
            if (body)
            {
                body.isKinematic = true;
            }
        }

        void FixedUpdate()
        {
            if (!parent || Vector3.Distance(parent.position, parentStartPos) > breakDistance)
            {
                Release();
                return;
            }
            transform.position = parent.TransformPoint(localPos);
            transform.rotation = parent.rotation * localRot;
        }

        void OnCollisionEnter(Collision collision)
        {
            if (collision.impulse.magnitude > breakForce)
            {
                Release();
            }
        }

        private void Release()
        {
            if (body)
            {
                body.isKinematic = false;
                body.WakeUp();
            }
            Destroy(this);
        }
    }
}
