// Stands in for UnityEngine.Physics: queries answered from live colliders' bounds, and the dispatch calls the host or tests use to deliver contacts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        /// <summary>
        /// This is a fixed constant here, unlike Unity, where Physics.sleepThreshold is a settable
        /// property whose default is this same 0.005.
        /// </summary>
        public const float sleepThreshold = 0.005f;

        // Live, enabled colliders on active objects, on a layer in the mask, triggers per the query rule.
        static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction q)
        {
            // UseGlobal counts as Collide here whatever the global queriesHitTriggers setting is,
            // while Unity consults that setting for UseGlobal.
            bool triggers = q != QueryTriggerInteraction.Ignore;
            foreach (var c in Object.FindObjectsOfType<Collider>())
                if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger))
                    yield return c;
        }

        // ---- overlap ----
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            float r2 = radius * radius;
            // Only each collider's world bounding box is tested, unlike Unity, which tests the
            // real shape. For a radius 0.5 sphere at the origin, the point (0.6, 0.6, 0) with
            // radius 0.2 lies about 0.14 from the box and counts here, but it is about 0.35 from
            // the sphere.
            return Candidates(layerMask, queryTriggerInteraction).Where(c => c.bounds.SqrDistance(position) <= r2).ToArray();
        }
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var found = OverlapSphere(position, radius, layerMask, queryTriggerInteraction);
            int n = Math.Min(found.Length, results.Length);
            Array.Copy(found, results, n);
            return n;
        }

        // ---- casts ----
        // Sweeps a box of half size `grow` (zero for a ray; a sphere is swept as its box) along dir; hits sorted by distance.
        static List<RaycastHit> Sweep(Vector3 origin, Vector3 dir, float maxDistance, Vector3 grow, bool keepStartOverlaps, int layerMask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            dir = dir.normalized;
            if (dir == Vector3.zero) return hits;
            foreach (var c in Candidates(layerMask, q))
            {
                // Rays and casts also meet each collider's world box rather than its shape, so a
                // ray that passes near a sphere's box corner hits here but misses in Unity.
                Bounds b = c.bounds;
                Vector3 min = b.min - grow, max = b.max + grow;
                float tIn = float.NegativeInfinity, tOut = float.PositiveInfinity;
                Vector3 n = Vector3.zero;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    if (Math.Abs(dir[i]) < 1e-8f) { miss = origin[i] < min[i] || origin[i] > max[i]; continue; }
                    float t1 = (min[i] - origin[i]) / dir[i], t2 = (max[i] - origin[i]) / dir[i];
                    float sign = -1f;
                    if (t1 > t2) { float t = t1; t1 = t2; t2 = t; sign = 1f; }
                    if (t1 > tIn) { tIn = t1; n = Vector3.zero; n[i] = sign; }
                    tOut = Math.Min(tOut, t2);
                    miss = tIn > tOut;
                }
                if (miss || tOut < 0f || tIn > maxDistance) continue;
                if (tIn < 0f)
                {
                    if (keepStartOverlaps) hits.Add(new RaycastHit { collider = c, point = Vector3.zero, normal = -dir, distance = 0f });
                    continue;
                }
                Vector3 at = origin + dir * tIn;
                Vector3 p = grow == Vector3.zero ? at : Vector3.Max(b.min, Vector3.Min(b.max, at));
                hits.Add(new RaycastHit { collider = c, point = p, normal = n, distance = tIn });
            }
            // Hits are sorted nearest first here, while Unity's RaycastAll returns them in no set
            // order.
            return hits.OrderBy(h => h.distance).ToList();
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Sweep(origin, direction, maxDistance, Vector3.zero, false, layerMask, queryTriggerInteraction).ToArray();

        // The *All casts report colliders the shape already overlaps at its start at distance 0.
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Sweep(origin, direction, maxDistance, Vector3.one * radius, true, layerMask, queryTriggerInteraction).ToArray();

        // ---- contact delivery (stand-in only) ----
        // Delivers OnCollisionEnter to both sides. relativeVelocity is what a's side reports (other's velocity minus a's); b's side gets it negated.
        public static void DispatchCollision(Collider a, Collider b, Vector3 point, Vector3 relativeVelocity) => Dispatch("OnCollisionEnter", a, b, point, relativeVelocity);

        static void Dispatch(string message, Collider a, Collider b, Vector3 point, Vector3 relativeVelocity)
        {
            if (!a || !b) return;
            Vector3 nA = SurfaceNormal(b, point);
            if (nA == Vector3.zero) nA = relativeVelocity.normalized;
            Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
            float ma = ra != null && !ra.isKinematic ? ra.mass : float.PositiveInfinity;
            float mb = rb != null && !rb.isKinematic ? rb.mass : float.PositiveInfinity;
            float mu = float.IsInfinity(ma) ? (float.IsInfinity(mb) ? 0f : mb) : float.IsInfinity(mb) ? ma : ma * mb / (ma + mb);
            Vector3 impulse = nA * (mu * Math.Abs(Vector3.Dot(relativeVelocity, nA)));
            var ca = Side(a, b, rb, point, nA, relativeVelocity, impulse);
            var cb = Side(b, a, ra, point, -nA, -relativeVelocity, -impulse);
            Send(ra != null ? ra.gameObject : a.gameObject, message, ca);
            Send(rb != null ? rb.gameObject : b.gameObject, message, cb);
        }

        static Collision Side(Collider self, Collider other, Rigidbody otherBody, Vector3 point, Vector3 n, Vector3 rel, Vector3 impulse) => new Collision
        {
            collider = other, rigidbody = otherBody, relativeVelocity = rel, impulse = impulse,
            contacts = new[] { new ContactPoint { point = point, normal = n, thisCollider = self, otherCollider = other } }
        };

        // Outward normal of c's surface nearest to p (sphere: radial; otherwise the nearest face of its bounds).
        static Vector3 SurfaceNormal(Collider c, Vector3 p)
        {
            Bounds b = c.bounds;
            if (c is SphereCollider) return (p - b.center).normalized;
            Vector3 d = p - b.center, e = b.extents, n = Vector3.zero;
            float best = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float gap = e[i] - Math.Abs(d[i]);
                if (gap < best) { best = gap; n = Vector3.zero; n[i] = d[i] < 0f ? -1f : 1f; }
            }
            return n;
        }

        // Delivers OnTriggerEnter to both sides: each side's collider object and its body's object get the other collider.
        public static void DispatchTrigger(Collider trigger, Collider other) => DispatchTriggerMessage("OnTriggerEnter", trigger, other);

        static void DispatchTriggerMessage(string message, Collider trigger, Collider other)
        {
            if (!trigger || !other) return;
            foreach (var (self, them) in new[] { (trigger, other), (other, trigger) })
            {
                Rigidbody body = self.attachedRigidbody;
                Send(self.gameObject, message, them);
                if (body != null && body.gameObject != self.gameObject) Send(body.gameObject, message, them);
            }
        }

        static void Send(GameObject target, string message, object arg)
        {
            if (!target) return;
            try { target.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
