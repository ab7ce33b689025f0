// Stand-in for the Unity engine (UnityEngine): rendering (Camera, renderers, Mesh, Material, Sprite, Animator, CanvasGroup); nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // A perspective camera looking down its local +Z; the screen is Screen.width x Screen.height.
    public class Camera : Behaviour
    {
        public float fieldOfView { get; } = 60f;
        public float nearClipPlane { get; } = 0.3f;
        public float farClipPlane { get; } = 1000f;
        public float aspect => (float)Screen.width / Screen.height;

        // x and y in 0..1 across the view, z the distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Quaternion rotation = transform.rotation;
            Vector3 offset = position - transform.position;
            float x = Vector3.Dot(offset, rotation * Vector3.right);
            float y = Vector3.Dot(offset, rotation * Vector3.up);
            float z = Vector3.Dot(offset, rotation * Vector3.forward);
            float halfHeight = z * (float)Math.Tan(fieldOfView * Math.PI / 360.0);
            return new Vector3(0.5f + 0.5f * x / (halfHeight * aspect), 0.5f + 0.5f * y / halfHeight, z);
        }

        internal bool Sees(Vector3 position)
        {
            Vector3 viewport = WorldToViewportPoint(position);
            return viewport.z >= nearClipPlane && viewport.z <= farClipPlane
                && viewport.x >= 0f && viewport.x <= 1f && viewport.y >= 0f && viewport.y <= 1f;
        }
    }

    public class Renderer : Component
    {
        private Material shared;

        public bool enabled { get; set; } = true;

        // The first read gives this renderer its own copy of the shared material and keeps using it.
        public Material material
        {
            get
            {
                if (shared != null && !ReferenceEquals(shared.instancedBy, this))
                {
                    shared = new Material(shared) { instancedBy = this };
                }
                return shared;
            }
            set { shared = value; }
        }

        // World AABB of the MeshFilter's mesh, or of a unit cube on the transform when there is none.
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Mesh mesh = filter != null ? filter.mesh : null;
                Bounds local = mesh != null && mesh.Points.Length > 0 ? mesh.bounds : new Bounds(Vector3.zero, Vector3.one);
                return local.Transformed(transform.localToWorldMatrix);
            }
        }

        // Seen when the centre of its bounds is in the view of a camera on an active object.
        public bool isVisible
        {
            get
            {
                Vector3 center = bounds.center;
                foreach (Object o in EngineLoop.AllOfType(typeof(Camera)))
                {
                    Camera camera = (Camera)o;
                    if (EngineLoop.IsFindable(camera) && camera.Sees(center))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class Mesh : Object
    {
        private Vector3[] points = new Vector3[0];
        private int[] indices = new int[0];

        // Both arrays are copied in, as callers reuse theirs.
        public Vector3[] vertices
        {
            set { points = (Vector3[])value.Clone(); }
        }

        public int[] triangles
        {
            set { indices = (int[])value.Clone(); }
        }

        // Local AABB of the vertices, computed when read.
        public Bounds bounds => Bounds.Around(points);

        internal Vector3[] Points => points;
        internal int[] Triangles => indices;

        public void Clear()
        {
            points = new Vector3[0];
            indices = new int[0];
        }

        // Nothing reads normals.
        public void RecalculateNormals()
        {
        }

        // bounds is always computed from the current vertices.
        public void RecalculateBounds()
        {
        }

        // One mesh holding every instance's vertices, moved by the instance's matrix.
        public void CombineMeshes(CombineInstance[] combine)
        {
            List<Vector3> allPoints = new List<Vector3>();
            List<int> allIndices = new List<int>();
            foreach (CombineInstance instance in combine)
            {
                int offset = allPoints.Count;
                foreach (Vector3 point in instance.mesh.points)
                {
                    allPoints.Add(instance.transform.MultiplyPoint3x4(point));
                }
                foreach (int index in instance.mesh.indices)
                {
                    allIndices.Add(index + offset);
                }
            }
            points = allPoints.ToArray();
            indices = allIndices.ToArray();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public class Material : Object
    {
        // The renderer whose material getter made this copy (a cloned renderer makes its own).
        internal Renderer instancedBy;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            color = source.color;
        }

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;

        // Nothing reads shader values back.
        public void SetFloat(string propertyName, float value)
        {
        }
    }

    public class Shader : Object
    {
        public static Shader Find(string shaderName)
        {
            return new Shader { name = shaderName };
        }
    }

    public class Sprite : Object
    {
    }

    // No animation runs; triggers and plays are accepted and dropped.
    public class Animator : Behaviour
    {
        public void SetTrigger(string triggerName)
        {
        }

        public void Play(int stateNameHash)
        {
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }
}
