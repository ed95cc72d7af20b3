// Stand-in for Unity's UnityEngine.Camera (see README): lens settings and screen-to-world projection over the whole screen; nothing is rendered.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f; // vertical, degrees
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f; // half the view height
        public float nearClipPlane { get; set; } = 0.3f;

        public float aspect => Screen.height == 0 ? 1f : (float)Screen.width / Screen.height;

        // Like Unity: the ray starts on the near plane at the screen point; perspective rays spread from the
        // camera position, orthographic ones run parallel along forward.
        public Ray ScreenPointToRay(Vector3 position)
        {
            float x = Screen.width == 0 ? 0f : 2f * position.x / Screen.width - 1f;
            float y = Screen.height == 0 ? 0f : 2f * position.y / Screen.height - 1f;
            Quaternion rotation = transform.rotation;
            if (orthographic)
            {
                var local = new Vector3(x * orthographicSize * aspect, y * orthographicSize, nearClipPlane);
                return new Ray(transform.position + rotation * local, rotation * Vector3.forward);
            }
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 dir = new Vector3(x * tan * aspect, y * tan, 1f);
            return new Ray(transform.position + rotation * (dir * nearClipPlane), rotation * dir);
        }
    }
}
