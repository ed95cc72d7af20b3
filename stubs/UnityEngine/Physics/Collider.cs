// Stand-in for Unity's UnityEngine.Collider, BoxCollider, MeshCollider and CharacterController (see README): shapes for raycasts.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        // Tests this collider only. Like Unity, a ray starting inside a box or reaching a mesh's back faces doesn't hit them.
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!enabled || !gameObject.activeInHierarchy) return false;
            Vector3 dir = ray.direction.normalized;
            if (!RaycastShape(ray.origin, dir, maxDistance, out float distance, out Vector3 normal)) return false;
            hitInfo = new RaycastHit { point = ray.origin + dir * distance, normal = normal, distance = distance, collider = this };
            return true;
        }

        // A shape is placed by its transform's world position, rotation and scale (as the physics engine places it).
        internal virtual bool RaycastShape(Vector3 origin, Vector3 dir, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f; normal = Vector3.zero;
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        Vector3 m_Center;
        Vector3 m_Size = Vector3.one;
        bool m_Fitted;

        // Unity fits a new box collider to the object's mesh; done here on first use.
        void Fit()
        {
            if (m_Fitted) return;
            m_Fitted = true;
            var filter = GetComponent<MeshFilter>();
            if (filter == null || filter.sharedMesh == null) return;
            m_Center = filter.sharedMesh.bounds.center;
            m_Size = filter.sharedMesh.bounds.size;
        }

        public Vector3 center { get { Fit(); return m_Center; } }
        public Vector3 size { get { Fit(); return m_Size; } set { Fit(); m_Size = value; } }

        internal override bool RaycastShape(Vector3 origin, Vector3 dir, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f; normal = Vector3.zero;
            Quaternion rotation = transform.rotation, inverse = Quaternion.Inverse(rotation);
            Vector3 scale = transform.lossyScale;
            // The ray in the box's frame: axes along the transform's, centred on the box, in world units.
            Vector3 o = inverse * (origin - transform.position) - Vector3.Scale(scale, center), d = inverse * dir;
            Vector3 half = Vector3.Scale(scale, size) * 0.5f;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            int axis = 0;
            for (int i = 0; i < 3; i++)
            {
                float h = Mathf.Abs(half[i]);
                if (Mathf.Abs(d[i]) < 1e-12f) { if (Mathf.Abs(o[i]) > h) return false; continue; }
                float t1 = (-h - o[i]) / d[i], t2 = (h - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > near) { near = t1; axis = i; }
                far = Mathf.Min(far, t2);
                if (near > far) return false;
            }
            if (near < 0f || near > maxDistance) return false;
            Vector3 n = Vector3.zero;
            n[axis] = d[axis] > 0f ? -1f : 1f;
            distance = near;
            normal = rotation * n;
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }

        internal override bool RaycastShape(Vector3 origin, Vector3 dir, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = maxDistance; normal = Vector3.zero;
            Mesh mesh = sharedMesh;
            if (mesh == null) return false;
            Vector3 position = transform.position, scale = transform.lossyScale;
            Quaternion rotation = transform.rotation;
            bool mirrored = scale.x * scale.y * scale.z < 0f; // a mirroring scale flips the winding back
            Vector3[] v = mesh.m_vertices;
            int[] tris = mesh.m_triangles;
            var world = new Vector3[v.Length];
            for (int i = 0; i < v.Length; i++) world[i] = position + rotation * Vector3.Scale(scale, v[i]);
            bool hit = false;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = world[tris[i]], b = world[tris[i + (mirrored ? 2 : 1)]], c = world[tris[i + (mirrored ? 1 : 2)]];
                // Moller-Trumbore; only front faces (clockwise seen from the ray origin, Unity's winding) are hit.
                Vector3 e1 = b - a, e2 = c - a, p = Vector3.Cross(dir, e2);
                float det = Vector3.Dot(e1, p);
                if (det <= 1e-12f) continue;
                float inv = 1f / det;
                Vector3 s = origin - a;
                float u = Vector3.Dot(s, p) * inv;
                if (u < 0f || u > 1f) continue;
                Vector3 q = Vector3.Cross(s, e1);
                float w = Vector3.Dot(dir, q) * inv;
                if (w < 0f || u + w > 1f) continue;
                float t = Vector3.Dot(e2, q) * inv;
                if (t < 0f || t > distance) continue;
                distance = t;
                normal = Vector3.Cross(e1, e2).normalized;
                hit = true;
            }
            return hit;
        }
    }

    public class CharacterController : Collider
    {
        // Unity ignores the y speed and applies gravity; with no ground to fall on here, it moves horizontally only.
        public bool SimpleMove(Vector3 speed)
        {
            transform.position += new Vector3(speed.x, 0f, speed.z) * Time.deltaTime;
            return true;
        }
    }
}
