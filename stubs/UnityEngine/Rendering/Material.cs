// Stand-in for Unity's UnityEngine.Material (see README): the material's data (colour, properties, keywords, queue), no shader.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();
        readonly HashSet<string> m_keywords = new HashSet<string>();

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            renderQueue = source.renderQueue;
            foreach (var p in source.m_floats) m_floats[p.Key] = p.Value;
            m_keywords.UnionWith(source.m_keywords);
        }

        // Used by Resources.Load<Material> for a .mat asset.
        internal Material(string name) { this.name = name; }

        public Color color { get; set; } = Color.white;
        /// <summary>
        /// Starts at 2000 here; in Unity a material whose queue was never set reads its shader's
        /// queue.
        /// </summary>
        public int renderQueue { get; set; } = 2000;

        // Unity keeps int properties as floats.
        public void SetFloat(string name, float value) => m_floats[name] = value;
        public float GetFloat(string name) => m_floats.TryGetValue(name, out var v) ? v : 0f;
        public void SetInt(string name, int value) => SetFloat(name, value);
        public int GetInt(string name) => (int)GetFloat(name);

        public void EnableKeyword(string keyword) => m_keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => m_keywords.Contains(keyword);
    }
}
