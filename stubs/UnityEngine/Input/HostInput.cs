// Host controls for input (real Unity has no such class: the player reads the keyboard, mouse and touch screen itself).
namespace UnityEngine
{
    public static partial class Host
    {
        public static void SetKey(KeyCode key, bool down) => Input.SetKey(key, down);
        public static void SetButton(string name, bool down) => Input.SetButton(name, down);
        public static void SetAxis(string name, float value) => Input.SetAxis(name, value);
        public static void SetMouseButton(int button, bool down) => Input.SetMouseButton(button, down);
        public static void SetMousePosition(Vector3 position) => Input.mousePosition = position;
        // The touches on the screen from now on; in later frames that don't set them, ended touches go and the rest turn stationary.
        public static void SetTouches(params Touch[] touches) => Input.SetTouches(touches ?? new Touch[0]);
    }
}
