// Host controls: what the Unity editor and player do on their own (play mode, frames, screen); real Unity has no such class.
namespace UnityEngine
{
    public static partial class Host
    {
        // Awake then OnEnable to every component of every active scene object, in hierarchy order.
        public static void EnterPlayMode()
        {
            if (SceneState.playing) return;
            SceneState.playing = true;
            foreach (var root in SceneState.roots.ToArray()) SceneState.Activate(root.m_GameObject);
        }

        // One frame: Start (once, before a component's first Update), Update, LateUpdate to the enabled components of
        // active objects (those present when the frame began), then canvas layout, then what Destroy marked goes.
        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            Input.OnBeginFrame();
            if (SceneState.playing)
            {
                var components = new System.Collections.Generic.List<Component>();
                foreach (var go in SceneState.Collect(false)) components.AddRange(go.m_Components);
                foreach (var c in components)
                    if (c.m_EnableSent && !c.m_Destroyed && !c.m_Started) { c.m_Started = true; SceneState.Send(c, "Start"); }
                foreach (var message in new[] { "Update", "LateUpdate" })
                    foreach (var c in components)
                        if (c.m_EnableSent && !c.m_Destroyed && c.m_Started) SceneState.Send(c, message);
            }
            Canvas.ForceUpdateCanvases();
            SceneState.ProcessPending();
        }

        // Leaves play mode after destroying every scene object; clears assets, preferences, time, screen and input.
        public static void Reset()
        {
            foreach (var root in SceneState.roots.ToArray()) Object.DestroyImmediate(root.m_GameObject);
            SceneState.roots.Clear();
            SceneState.pending.Clear();
            SceneState.playing = false;
            SceneState.suppress = 0;
            Resources.Clear();
            UnityEditor.AssetDatabase.Clear();
            PlayerPrefs.DeleteAll();
            Time.deltaTime = 0f; Time.time = 0f; Time.frameCount = 0;
            SetScreen(1024, 768, 96f);
            Input.ResetState();
        }

        public static void SetScreen(int width, int height, float dpi)
        {
            Screen.width = width;
            Screen.height = height;
            Screen.dpi = dpi;
        }
    }
}
