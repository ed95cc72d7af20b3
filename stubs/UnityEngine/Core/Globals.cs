// Stand-in for Unity's UnityEngine.Time, Screen and PlayerPrefs (see README): values set by Host; preferences in memory.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1024;
        public static int height { get; internal set; } = 768;
        public static float dpi { get; internal set; } = 96f;
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Preferences live only in this dictionary for the life of the process, whereas Unity's
        /// PlayerPrefs persist between runs.
        /// </summary>
        static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();

        public static bool HasKey(string key) => s_Values.ContainsKey(key);
        public static float GetFloat(string key, float defaultValue = 0f) => s_Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static void SetFloat(string key, float value) => s_Values[key] = value;
        public static void DeleteAll() => s_Values.Clear();
    }
}
