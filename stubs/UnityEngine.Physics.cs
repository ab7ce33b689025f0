// Stand-in for the Unity engine (UnityEngine): physics (Physics, colliders, Rigidbody, LayerMask, queries) and Bounds, Plane, GeometryUtility.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Runs a simplified fixed step and answers sphere and box queries against the enabled
    /// colliders on the chosen layers. Simulate moves each findable rigidbody with a nonzero
    /// velocity by velocity times step. It then sorts the colliders' world shapes by their minimum
    /// x to find touching pairs, pushes moving spheres out of static boxes, and sends
    /// OnCollisionEnter or OnTriggerEnter only for pairs that were not touching in the previous
    /// step. The contacts set carries that memory between calls, and Forget clears one collider
    /// from it. Unlike Unity, no gravity, drag or general collision response is applied, and no
    /// Stay or Exit messages are sent.
    /// </summary>
    public static class Physics
    {
        private static HashSet<(int, int)> contacts = new HashSet<(int, int)>();
        private static HashSet<(int, int)> spareContacts = new HashSet<(int, int)>();

        // One fixed step: move the rigidbodies, then report the collider pairs that start to touch.
        public static void Simulate(float step)
        {
            foreach (Object o in EngineLoop.AllOfType(typeof(Rigidbody)))
            {
                Rigidbody body = (Rigidbody)o;
                if (body.velocity != Vector3.zero && EngineLoop.IsFindable(body))
                {
                    body.transform.position += body.velocity * step;
                }
            }

            List<Collider> colliders = LiveColliders(~0);
            int count = colliders.Count;
            PhysicsShape[] shapes = new PhysicsShape[count];
            Rigidbody[] bodies = new Rigidbody[count];
            float[] startX = new float[count];
            int[] order = new int[count];
            for (int i = 0; i < count; i++)
            {
                shapes[i] = colliders[i].GetShape();
                bodies[i] = colliders[i].attachedRigidbody;
                startX[i] = shapes[i] == null ? float.MaxValue : shapes[i].box.min.x;
                order[i] = i;
            }
            Array.Sort(startX, order);

            HashSet<(int, int)> touching = spareContacts;
            touching.Clear();
            List<(Collider, Collider)> started = new List<(Collider, Collider)>();
            for (int a = 0; a < count && shapes[order[a]] != null; a++)
            {
                int i = order[a];
                float endX = shapes[i].box.max.x;
                for (int b = a + 1; b < count && startX[b] <= endX; b++)
                {
                    int j = order[b];
                    // Pairs where neither collider has a rigidbody still count here, whereas in
                    // Unity a contact message needs a Rigidbody on at least one side.
                    if ((bodies[i] != null && ReferenceEquals(bodies[i], bodies[j])) || !PhysicsShape.Touch(shapes[i], shapes[j]))
                    {
                        continue;
                    }
                    (int, int) key = Key(colliders[i], colliders[j]);
                    touching.Add(key);
                    HoldOut(colliders[i], colliders[j], shapes[j]);
                    HoldOut(colliders[j], colliders[i], shapes[i]);
                    if (!contacts.Contains(key))
                    {
                        started.Add((colliders[i], colliders[j]));
                    }
                }
            }
            spareContacts = contacts;
            contacts = touching;

            foreach ((Collider first, Collider second) in started)
            {
                // A handler of an earlier pair may have switched one of these off.
                if (IsLive(first) && IsLive(second))
                {
                    bool trigger = first.isTrigger || second.isTrigger;
                    SendEnter(first, second, trigger);
                    SendEnter(second, first, trigger);
                }
            }
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask)
        {
            PhysicsShape sphere = PhysicsShape.Sphere(position, radius);
            int count = 0;
            foreach (Collider collider in LiveColliders(layerMask))
            {
                if (count < results.Length && PhysicsShape.Touch(sphere, collider.GetShape()))
                {
                    results[count++] = collider;
                }
            }
            return count;
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask)
        {
            PhysicsShape sphere = PhysicsShape.Sphere(position, radius);
            foreach (Collider collider in LiveColliders(layerMask))
            {
                if (PhysicsShape.Touch(sphere, collider.GetShape()))
                {
                    return true;
                }
            }
            return false;
        }

        // The box keeps its world axes (orientation is ignored) and every shape is swept as its world AABB.
        public static int BoxCastNonAlloc(Vector3 center, Vector3 halfExtents, Vector3 direction, RaycastHit[] results, Quaternion orientation, float maxDistance, int layerMask)
        {
            PhysicsShape start = PhysicsShape.Box(new Bounds(center, halfExtents * 2f));
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider collider in LiveColliders(layerMask))
            {
                PhysicsShape shape = collider.GetShape();
                if (shape == null || PhysicsShape.Touch(start, shape))
                {
                    continue;
                }
                Vector3 low = shape.box.min - halfExtents;
                Vector3 high = shape.box.max + halfExtents;
                float enter = 0f;
                float exit = maxDistance;
                if (PhysicsShape.Slab(center.x, direction.x, low.x, high.x, ref enter, ref exit)
                    && PhysicsShape.Slab(center.y, direction.y, low.y, high.y, ref enter, ref exit)
                    && PhysicsShape.Slab(center.z, direction.z, low.z, high.z, ref enter, ref exit))
                {
                    Rigidbody body = collider.attachedRigidbody;
                    RaycastHit hit = new RaycastHit();
                    hit.transform = body != null ? body.transform : collider.transform;
                    hit.distance = enter;
                    hits.Add(hit);
                }
            }
            // The hits are sorted by distance here, while Unity gives the results of its NonAlloc
            // casts in no promised order.
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            int count = Math.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, count);
            return count;
        }

        // A collider switched on again, or given a new mesh, starts its contacts afresh.
        internal static void Forget(Collider collider)
        {
            int id = collider.GetInstanceID();
            contacts.RemoveWhere(pair => pair.Item1 == id || pair.Item2 == id);
        }

        private static List<Collider> LiveColliders(int layerMask)
        {
            Object[] all = EngineLoop.AllOfType(typeof(Collider));
            List<Collider> live = new List<Collider>(all.Length);
            foreach (Object o in all)
            {
                Collider collider = (Collider)o;
                if (IsLive(collider) && ((1 << collider.gameObject.layer) & layerMask) != 0)
                {
                    live.Add(collider);
                }
            }
            return live;
        }

        // Enabled, on an active object that is not destroyed.
        private static bool IsLive(Collider collider)
        {
            return collider.enabled && EngineLoop.IsFindable(collider);
        }

        private static (int, int) Key(Collider a, Collider b)
        {
            int x = a.GetInstanceID();
            int y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        // A moving body's solid sphere is held out of a solid, static box on the Default layer: it is pushed back
        // through the box's nearest face and keeps only its velocity along that face. The contact still counts.
        private static void HoldOut(Collider mover, Collider wall, PhysicsShape box)
        {
            if (!(mover is SphereCollider) || mover.isTrigger || !(wall is BoxCollider) || wall.isTrigger || wall.gameObject.layer != 0 || wall.attachedRigidbody != null || mover.attachedRigidbody == null)
            {
                return;
            }
            Rigidbody body = mover.attachedRigidbody;
            PhysicsShape sphere = mover.GetShape();
            Vector3 normal = Vector3.zero;
            float depth = float.MaxValue;
            foreach (Vector3 face in new[] { Vector3.right, -Vector3.right, Vector3.up, -Vector3.up, Vector3.forward, -Vector3.forward })
            {
                float push = Vector3.Dot(face, box.box.center - sphere.center) + Math.Abs(Vector3.Dot(face, box.box.extents)) + sphere.radius;
                if (push < depth)
                {
                    depth = push;
                    normal = face;
                }
            }
            if (depth > 0f)
            {
                body.transform.position += normal * depth;
                body.velocity -= normal * Math.Min(0f, Vector3.Dot(body.velocity, normal));
            }
        }

        private static void SendEnter(Collider self, Collider other, bool trigger)
        {
            string message = trigger ? "OnTriggerEnter" : "OnCollisionEnter";
            object argument = trigger ? (object)other : new Collision(other);
            self.gameObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
            Rigidbody body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject)
            {
                body.gameObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    // A collider's world shape for one test: a box (its world AABB), a sphere, or a mesh's world triangles.
    internal sealed class PhysicsShape
    {
        public Bounds box;
        public bool isSphere;
        public Vector3 center;
        public float radius;
        public Vector3[] points;
        public int[] triangles;

        public static PhysicsShape Box(Bounds box)
        {
            return new PhysicsShape { box = box, center = box.center };
        }

        public static PhysicsShape Sphere(Vector3 center, float radius)
        {
            return new PhysicsShape { box = new Bounds(center, Vector3.one * (radius * 2f)), isSphere = true, center = center, radius = radius };
        }

        public static PhysicsShape Mesh(Vector3[] points, int[] triangles)
        {
            return new PhysicsShape { box = Bounds.Around(points), points = points, triangles = triangles };
        }

        public static bool Touch(PhysicsShape a, PhysicsShape b)
        {
            if (a == null || b == null || !a.box.Intersects(b.box))
            {
                return false;
            }
            if (a.points != null || b.points != null)
            {
                return a.points == null ? MeshTouch(b, a) : b.points == null && MeshTouch(a, b);
            }
            if (a.isSphere && b.isSphere)
            {
                return (a.center - b.center).magnitude <= a.radius + b.radius;
            }
            if (a.isSphere || b.isSphere)
            {
                PhysicsShape sphere = a.isSphere ? a : b;
                PhysicsShape box = a.isSphere ? b : a;
                return (Closest(box.box, sphere.center) - sphere.center).magnitude <= sphere.radius;
            }
            // Two boxes touch as soon as their world AABBs overlap, so rotated boxes meet sooner
            // than Unity's oriented boxes would.
            return true;
        }

        // Seen from above (XZ): the other's centre lies in a triangle, or a triangle edge crosses its footprint.
        private static bool MeshTouch(PhysicsShape mesh, PhysicsShape other)
        {
            Vector2 center = new Vector2(other.center.x, other.center.z);
            for (int i = 0; i + 2 < mesh.triangles.Length; i += 3)
            {
                Vector3 p0 = mesh.points[mesh.triangles[i]];
                Vector3 p1 = mesh.points[mesh.triangles[i + 1]];
                Vector3 p2 = mesh.points[mesh.triangles[i + 2]];
                Vector2 a = new Vector2(p0.x, p0.z);
                Vector2 b = new Vector2(p1.x, p1.z);
                Vector2 c = new Vector2(p2.x, p2.z);
                if (InTriangle(center, a, b, c) || EdgeCrosses(other, a, b) || EdgeCrosses(other, b, c) || EdgeCrosses(other, c, a))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool InTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
        {
            if (Math.Abs(Cross(b - a, c - a)) < 1e-9f)
            {
                return false;
            }
            float d1 = Cross(b - a, p - a);
            float d2 = Cross(c - b, p - b);
            float d3 = Cross(a - c, p - c);
            bool negative = d1 < 0f || d2 < 0f || d3 < 0f;
            bool positive = d1 > 0f || d2 > 0f || d3 > 0f;
            return !(negative && positive);
        }

        private static bool EdgeCrosses(PhysicsShape other, Vector2 a, Vector2 b)
        {
            if (other.isSphere)
            {
                Vector2 edge = b - a;
                Vector2 toCenter = new Vector2(other.center.x, other.center.z) - a;
                float length = edge.x * edge.x + edge.y * edge.y;
                float t = length > 0f ? Mathf.Clamp01(Vector2.Dot(toCenter, edge) / length) : 0f;
                float dx = toCenter.x - edge.x * t;
                float dy = toCenter.y - edge.y * t;
                return dx * dx + dy * dy <= other.radius * other.radius;
            }
            Vector3 low = other.box.min;
            Vector3 high = other.box.max;
            float enter = 0f;
            float exit = 1f;
            return Slab(a.x, b.x - a.x, low.x, high.x, ref enter, ref exit) && Slab(a.y, b.y - a.y, low.z, high.z, ref enter, ref exit);
        }

        private static float Cross(Vector2 u, Vector2 v)
        {
            return u.x * v.y - u.y * v.x;
        }

        // Narrows [enter, exit] to the part of start + t * direction lying between low and high on one axis.
        public static bool Slab(float start, float direction, float low, float high, ref float enter, ref float exit)
        {
            if (Math.Abs(direction) < 1e-9f)
            {
                return start >= low && start <= high;
            }
            float t0 = (low - start) / direction;
            float t1 = (high - start) / direction;
            enter = Math.Max(enter, Math.Min(t0, t1));
            exit = Math.Min(exit, Math.Max(t0, t1));
            return enter <= exit;
        }

        public static Vector3 Closest(Bounds box, Vector3 point)
        {
            return Vector3.Min(Vector3.Max(point, box.min), box.max);
        }
    }

    public struct LayerMask
    {
        // Unity's built-in layers, then the game's own from 8 on.
        private static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "ChooseSkin", "Snake", "SnakeBody", "Target" };

        public int value;

        public static implicit operator int(LayerMask mask)
        {
            return mask.value;
        }

        public static implicit operator LayerMask(int value)
        {
            return new LayerMask { value = value };
        }

        public static int NameToLayer(string layerName)
        {
            return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer >= 0)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }

    public struct RaycastHit
    {
        public Transform transform { get; internal set; }
        public float distance { get; internal set; }
    }

    // What an OnCollisionEnter receiver learns about the collider it touched.
    public class Collision
    {
        internal Collision(Collider other)
        {
            collider = other;
        }

        public Collider collider { get; }
        public GameObject gameObject => collider.gameObject;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
    }

    public abstract class Collider : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (value && !isEnabled)
                {
                    Physics.Forget(this);
                }
                isEnabled = value;
            }
        }

        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        // World AABB of the collider's shape.
        public Bounds bounds
        {
            get
            {
                PhysicsShape shape = GetShape();
                return shape == null ? new Bounds(transform.position, Vector3.zero) : shape.box;
            }
        }

        internal abstract PhysicsShape GetShape();
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;

        internal override PhysicsShape GetShape()
        {
            // The rotated box is widened to its world AABB and has no centre offset, unlike
            // Unity's BoxCollider, which keeps its orientation and has a center.
            return PhysicsShape.Box(new Bounds(Vector3.zero, size).Transformed(transform.localToWorldMatrix));
        }
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;

        internal override PhysicsShape GetShape()
        {
            Vector3 scale = transform.lossyScale;
            float largest = Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z)));
            // The sphere sits at the transform's origin, since this collider has no center offset
            // as Unity's SphereCollider does.
            return PhysicsShape.Sphere(transform.localToWorldMatrix.MultiplyPoint3x4(Vector3.zero), radius * largest);
        }
    }

    public class MeshCollider : Collider
    {
        private Mesh mesh;

        /// <summary>
        /// Write-only here, unlike Unity, where sharedMesh can also be read.
        /// </summary>
        public Mesh sharedMesh
        {
            set
            {
                mesh = value;
                Physics.Forget(this);
            }
        }

        internal override PhysicsShape GetShape()
        {
            if (mesh == null || mesh.Points.Length == 0)
            {
                return null;
            }
            Matrix4x4 matrix = transform.localToWorldMatrix;
            Vector3[] points = new Vector3[mesh.Points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = matrix.MultiplyPoint3x4(mesh.Points[i]);
            }
            return PhysicsShape.Mesh(points, mesh.Triangles);
        }
    }

    public struct Bounds
    {
        private Vector3 middle;
        private Vector3 half;

        public Bounds(Vector3 center, Vector3 size)
        {
            middle = center;
            half = size * 0.5f;
        }

        public Vector3 center => middle;
        public Vector3 extents => half;
        public Vector3 size => half * 2f;
        public Vector3 min => middle - half;
        public Vector3 max => middle + half;

        public bool Intersects(Bounds other)
        {
            Vector3 low = min, high = max, otherLow = other.min, otherHigh = other.max;
            return low.x <= otherHigh.x && high.x >= otherLow.x
                && low.y <= otherHigh.y && high.y >= otherLow.y
                && low.z <= otherHigh.z && high.z >= otherLow.z;
        }

        public void Encapsulate(Vector3 point)
        {
            Vector3 low = Vector3.Min(min, point);
            Vector3 high = Vector3.Max(max, point);
            middle = (low + high) * 0.5f;
            half = (high - low) * 0.5f;
        }

        // The smallest box holding the points (zero-size at the origin when there are none).
        internal static Bounds Around(Vector3[] points)
        {
            Bounds box = new Bounds(points.Length > 0 ? points[0] : Vector3.zero, Vector3.zero);
            foreach (Vector3 point in points)
            {
                box.Encapsulate(point);
            }
            return box;
        }

        // World AABB of this local box's eight corners under the matrix, as Around(corners) would give
        // without the array; corner 0 is min.
        internal Bounds Transformed(Matrix4x4 matrix)
        {
            Bounds box = new Bounds(matrix.MultiplyPoint3x4(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                Vector3 corner = new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
                box.Encapsulate(matrix.MultiplyPoint3x4(middle + corner));
            }
            return box;
        }
    }

    public struct Plane
    {
        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            Vector3 unit = inNormal.normalized;
            normal = unit;
            distance = -Vector3.Dot(unit, inPoint);
        }

        public Vector3 normal { get; }
        public float distance { get; }

        public float GetDistanceToPoint(Vector3 point)
        {
            return Vector3.Dot(normal, point) + distance;
        }
    }

    public static class GeometryUtility
    {
        // Left, right, bottom, top, near, far; every normal points into the frustum.
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Vector3 eye = camera.transform.position;
            Quaternion rotation = camera.transform.rotation;
            Vector3 right = rotation * Vector3.right;
            Vector3 up = rotation * Vector3.up;
            Vector3 forward = rotation * Vector3.forward;
            float tanY = (float)Math.Tan(camera.fieldOfView * Math.PI / 360.0);
            float tanX = tanY * camera.aspect;
            return new Plane[]
            {
                new Plane(right + forward * tanX, eye),
                new Plane(forward * tanX - right, eye),
                new Plane(up + forward * tanY, eye),
                new Plane(forward * tanY - up, eye),
                new Plane(forward, eye + forward * camera.nearClipPlane),
                new Plane(-forward, eye + forward * camera.farClipPlane),
            };
        }

        // False only when the box lies wholly behind one plane.
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (Plane plane in planes)
            {
                Vector3 n = plane.normal;
                Vector3 e = bounds.extents;
                float reach = Math.Abs(n.x) * e.x + Math.Abs(n.y) * e.y + Math.Abs(n.z) * e.z;
                if (plane.GetDistanceToPoint(bounds.center) + reach < 0f)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
