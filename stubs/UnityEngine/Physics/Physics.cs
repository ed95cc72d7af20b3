// Stand-in for Unity's UnityEngine.Physics and RaycastHit (see README): raycasts against the scene's colliders.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider == null ? null : collider.transform;
    }

    public static class Physics
    {
        const int IgnoreRaycastLayer = 2; // excluded by Unity's default raycast layer mask

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray.origin, ray.direction, out hitInfo, Mathf.Infinity);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance);

        // The nearest hit among the enabled colliders of active objects.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (direction.sqrMagnitude == 0f) return false;
            var ray = new Ray(origin, direction);
            bool found = false;
            // Unity queries its physics scene instead. Here each call walks every collider found,
            // and the nearest distance so far becomes the new limit, so the closest hit is kept.
            foreach (var collider in Object.FindObjectsOfType<Collider>())
            {
                if (collider.gameObject.layer == IgnoreRaycastLayer) continue;
                if (collider.Raycast(ray, out var hit, maxDistance))
                {
                    hitInfo = hit;
                    maxDistance = hit.distance;
                    found = true;
                }
            }
            return found;
        }
    }
}
