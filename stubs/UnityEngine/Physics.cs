// Stand-in for the game engine: box colliders, raycasts, a character controller and falling bodies.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Imitates engine physics for box-shaped colliders: ray tests against each enabled collider, a
    /// character controller that settles onto floors, and rigidbodies that drop straight down and
    /// stop.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>World-space bounds of this collider (axis-aligned after its rotation).</summary>
        internal virtual (Vector3 min, Vector3 max) LocalBox => (Vector3.zero, Vector3.zero);

        internal bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out float distance)
        {
            distance = 0f;
            Transform t = transform;
            Quaternion inv = Quaternion.Inverse(t.rotation);
            Vector3 s = t.lossyScale;
            Vector3 o = inv * (origin - t.position);
            Vector3 d = inv * direction;
            (Vector3 min, Vector3 max) = LocalBox;
            min = Vector3.Scale(min, s);
            max = Vector3.Scale(max, s);
            float tMin = 0f, tMax = maxDistance;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, mins = { min.x, min.y, min.z }, maxs = { max.x, max.y, max.z };
            bool inside = true;
            for (int i = 0; i < 3; i++)
            {
                float lo = Mathf.Min(mins[i], maxs[i]), hi = Mathf.Max(mins[i], maxs[i]);
                if (os[i] < lo || os[i] > hi) inside = false;
                if (Mathf.Abs(ds[i]) < 1e-8f)
                {
                    if (os[i] < lo || os[i] > hi) return false;
                    continue;
                }
                float t1 = (lo - os[i]) / ds[i], t2 = (hi - os[i]) / ds[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                tMin = Mathf.Max(tMin, t1);
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            if (inside) return false;
            distance = tMin;
            return true;
        }

        internal float TopY()
        {
            (Vector3 min, Vector3 max) = LocalBox;
            float top = float.MinValue;
            foreach (float x in new[] { min.x, max.x })
                foreach (float y in new[] { min.y, max.y })
                    foreach (float z in new[] { min.z, max.z })
                        top = Mathf.Max(top, transform.TransformPoint(new Vector3(x, y, z)).y);
            return top;
        }

        internal bool CoversXZ(Vector3 p)
        {
            (Vector3 min, Vector3 max) = LocalBox;
            Vector3 local = transform.InverseTransformPoint(p);
            return local.x >= Mathf.Min(min.x, max.x) && local.x <= Mathf.Max(min.x, max.x)
                && local.z >= Mathf.Min(min.z, max.z) && local.z <= Mathf.Max(min.z, max.z);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override (Vector3 min, Vector3 max) LocalBox => (center - size * 0.5f, center + size * 0.5f);
    }

    public class CharacterController : Collider
    {
        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }
        public bool isGrounded { get; private set; }

        internal override (Vector3 min, Vector3 max) LocalBox
            => (center - new Vector3(radius, height * 0.5f, radius), center + new Vector3(radius, height * 0.5f, radius));

        /// <summary>Moves freely sideways; stops on the highest collider top below the feet.</summary>
        public void Move(Vector3 motion)
        {
            // Only vertical motion is checked against colliders here, so sideways motion passes
            // through walls; Unity's CharacterController instead stops at any collider in its path
            // and slides along it.
            Vector3 next = transform.position + motion;
            float footOffset = center.y - height * 0.5f;
            float feet = next.y + footOffset;
            float currentFeet = transform.position.y + footOffset;
            isGrounded = false;
            float? floor = Physics.FloorBelow(this, next, currentFeet + 0.05f);
            if (floor.HasValue && feet <= floor.Value + 1e-4f)
            {
                next.y = floor.Value - footOffset;
                isGrounded = true;
            }
            transform.position = next;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        /// <summary>
        /// Mass is never read by this stub's stepping, while Unity uses it in collision response.
        /// </summary>
        public float mass { get; set; } = 1f;
        internal bool resting;
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
    }

    public class Collision
    {
        internal ContactPoint contact;
        public GameObject gameObject { get; internal set; }
        public Collider collider { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
        /// <summary>
        /// The count is fixed at one and GetContact ignores its index, whereas Unity reports every
        /// contact point of the collision.
        /// </summary>
        public int contactCount => 1;
        public ContactPoint GetContact(int index) => contact;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~0;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        private static IEnumerable<Collider> Colliders()
            => Scene.FindAll(typeof(Collider), false).Cast<Collider>().Where(c => c.enabled);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal)
        {
            hit = default;
            Vector3 d = direction.normalized;
            float best = float.PositiveInfinity;
            foreach (Collider c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (query == QueryTriggerInteraction.Ignore && c.isTrigger) continue;
                if (c.Raycast(origin, d, maxDistance, out float distance) && distance < best)
                {
                    best = distance;
                    hit = new RaycastHit { collider = c, distance = distance, point = origin + d * distance };
                }
            }
            return hit.collider != null;
        }

        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => Raycast(ray.origin, ray.direction, out hit, maxDistance, layerMask);

        internal static float? FloorBelow(Collider self, Vector3 point, float maxTop)
        {
            float? best = null;
            foreach (Collider c in Colliders())
            {
                if (c == self || c.isTrigger || c.transform.IsChildOf(self.transform) || self.transform.IsChildOf(c.transform)) continue;
                if (!c.CoversXZ(point)) continue;
                float top = c.TopY();
                if (top <= maxTop && (!best.HasValue || top > best.Value)) best = top;
            }
            return best;
        }

        /// <summary>Falls each body with gravity; on landing both sides get OnCollisionEnter.</summary>
        internal static void Step(float dt)
        {
            foreach (Rigidbody body in Scene.FindAll(typeof(Rigidbody), false).Cast<Rigidbody>().ToList())
            {
                // A body once marked resting is skipped for good, even if its floor is later
                // destroyed; Unity wakes a sleeping body when its contacts change.
                if (body.isKinematic || body.resting || !body.useGravity) continue;
                Collider own = body.GetComponent<Collider>();
                float bottom = own != null ? body.transform.position.y - (own.TopY() - body.transform.position.y) : body.transform.position.y;
                float halfHeight = body.transform.position.y - bottom;
                body.linearVelocity += gravity * dt;
                Vector3 next = body.transform.position + body.linearVelocity * dt;
                float? floor = own != null
                    ? FloorBelow(own, next, bottom + 0.01f)
                    : Colliders().Where(c => c.CoversXZ(next) && c.TopY() <= bottom + 0.01f).Select(c => (float?)c.TopY()).Max();
                if (floor.HasValue && next.y - halfHeight <= floor.Value)
                {
                    next.y = floor.Value + halfHeight;
                    body.transform.position = next;
                    Vector3 impact = body.linearVelocity;
                    body.linearVelocity = Vector3.zero;
                    body.angularVelocity = Vector3.zero;
                    body.resting = true;
                    Collider ground = Colliders().Where(c => c != own && c.CoversXZ(next))
                        .OrderBy(c => Mathf.Abs(c.TopY() - floor.Value)).FirstOrDefault();
                    var point = new ContactPoint { point = new Vector3(next.x, floor.Value, next.z) };
                    SendCollision(body.gameObject, ground, impact, point);
                    if (ground != null) SendCollision(ground.gameObject, own, impact, point);
                }
                else
                {
                    body.transform.position = next;
                }
            }
        }

        private static void SendCollision(GameObject target, Collider other, Vector3 velocity, ContactPoint point)
        {
            var collision = new Collision { gameObject = other?.gameObject, collider = other, relativeVelocity = velocity, contact = point };
            foreach (MonoBehaviour mb in target.GetComponents<MonoBehaviour>())
                if (mb.isActiveAndEnabled) Scene.Send(mb, "OnCollisionEnter", collision);
        }
    }
}
