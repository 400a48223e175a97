// Stand-in for the Unity engine's renderers and materials: a material is a set of named
// shader values.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, float> m_floats;

        public Material(Material source)
        {
            name = source.name;
            m_floats = new Dictionary<string, float>(source.m_floats);
        }

        public Material(string name)
        {
            this.name = name;
            m_floats = new Dictionary<string, float>();
        }

        public float GetFloat(string name) => m_floats.TryGetValue(name, out float value) ? value : 0f;

        public void SetFloat(string name, float value) => m_floats[name] = value;
    }

    public class Renderer : Component
    {
        private Material[] m_sharedMaterials = new Material[0];

        /// Reads and writes copies of the array, as the engine does.
        public Material[] sharedMaterials
        {
            get => (Material[])m_sharedMaterials.Clone();
            set => m_sharedMaterials = (Material[])value.Clone();
        }
    }
}
