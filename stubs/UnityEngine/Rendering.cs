// Stand-in for the Unity engine's rendering: shaders, materials as sets of named shader values,
// renderers, sprites, lights, particles and the graphics device.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();

        /// <summary>
        /// Any name gives a new shader here, while Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };

        public static int PropertyToID(string name) => s_ids.TryGetValue(name, out int id) ? id : s_ids[name] = s_ids.Count + 1;
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> m_values;
        private readonly HashSet<string> m_keywords;

        /// <summary>
        /// The shader argument is ignored here; in Unity the new material uses that shader.
        /// </summary>
        public Material(Shader shader)
        {
            m_values = new Dictionary<string, object>();
            m_keywords = new HashSet<string>();
        }

        public Material(Material source)
        {
            name = source.name;
            m_values = new Dictionary<string, object>(source.m_values);
            m_keywords = new HashSet<string>(source.m_keywords);
        }

        /// <summary>
        /// True here only for values already set on this material, while Unity's HasProperty asks
        /// whether the material's shader has the property.
        /// </summary>
        public bool HasProperty(string name) => m_values.ContainsKey(name);

        public void EnableKeyword(string keyword) => m_keywords.Add(keyword);

        public float GetFloat(string name) => m_values.TryGetValue(name, out object value) ? (float)value : 0f;

        public void SetFloat(string name, float value) => m_values[name] = value;

        public Color GetColor(string name) => m_values.TryGetValue(name, out object value) ? (Color)value : new Color(0f, 0f, 0f, 0f);

        public void SetColor(string name, Color value) => m_values[name] = value;

        public void SetFloatArray(int nameID, float[] values) => m_values["#" + nameID] = (float[])values.Clone();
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

        /// <summary>
        /// Gives the shared first material itself here, while Unity's material gives this renderer
        /// its own copy of it.
        /// </summary>
        public Material material => m_sharedMaterials.Length > 0 ? m_sharedMaterials[0] : null;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Sprite : Object
    {
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public Color color { get; set; } = Color.white;
    }

    public enum ParticleSystemGradientMode
    {
        Color,
        Gradient
    }

    public class ParticleSystem : Component
    {
        private MinMaxGradient m_startColor = Color.white;

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color color;

            public MinMaxGradient(Color color)
            {
                mode = ParticleSystemGradientMode.Color;
                this.color = color;
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        /// A view of the system's main settings: setting through a copy changes the system.
        public struct MainModule
        {
            private readonly ParticleSystem m_system;

            internal MainModule(ParticleSystem system) => m_system = system;

            public MinMaxGradient startColor
            {
                get => m_system.m_startColor;
                set => m_system.m_startColor = value;
            }
        }

        public MainModule main => new MainModule(this);
    }

    public class ParticleSystemForceField : Behaviour
    {
        public float endRange { get; set; } = 1f;
    }

    public static class SystemInfo
    {
        /// The example plays a client with graphics.
        public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Vulkan;
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        Null,
        Vulkan
    }
}
