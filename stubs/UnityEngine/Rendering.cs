// Stand-in for Unity's rendering and physics components. Nothing is drawn or simulated: they hold
// what the mod sets on them.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Holds what the mod sets on renderers, materials and shaders and draws nothing. Unlike Unity,
    /// where shaders come only from the build, a Shader here is made with a public constructor that
    /// registers it by name for Find, and Standard is registered once in the static constructor.
    /// </summary>
    public class Texture : Object { }
    public class Sprite : Object { }
    public class MeshFilter : Component { }
    public class LODGroup : Component { }
    public class Collider : Component { }
    public class CapsuleCollider : Collider { }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials = new Material[0];

        public Material sharedMaterial
        {
            get { return sharedMaterials.FirstOrDefault(); }
            set { sharedMaterials = new[] { value }; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        internal readonly string[] m_properties;

        static Shader()
        {
            new Shader("Standard", "_Color", "_MainTex", "_BumpMap", "_Metallic", "_Glossiness");
        }

        /// <summary>A shader in the build, with the properties it declares.</summary>
        public Shader(string name, params string[] properties)
        {
            this.name = name;
            m_properties = properties;
            s_shaders[name] = this;
        }

        public static Shader Find(string name)
        {
            return s_shaders.TryGetValue(name, out Shader s) ? s : null;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
        private readonly HashSet<string> m_keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_values = new Dictionary<string, object>(source.m_values);
            m_keywords = new HashSet<string>(source.m_keywords);
        }

        public Shader shader { get; }
        public Color color { get { return m_values.TryGetValue("_Color", out object c) ? (Color)c : new Color(1f, 1f, 1f, 1f); } set { m_values["_Color"] = value; } }

        public bool HasProperty(string name) { return shader.m_properties.Contains(name); }
        public Texture GetTexture(string name) { return m_values.TryGetValue(name, out object t) ? t as Texture : null; }
        public void SetTexture(string name, Texture value) { m_values[name] = value; }
        public void SetFloat(string name, float value) { m_values[name] = value; }
        public void EnableKeyword(string keyword) { m_keywords.Add(keyword); }
    }

    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }

    public class ParticleSystem : Component
    {
        public ParticleSystemScalingMode m_scalingMode = ParticleSystemScalingMode.Local;

        public MainModule main { get { return new MainModule(this); } }

        public struct MainModule
        {
            private readonly ParticleSystem m_system;

            internal MainModule(ParticleSystem system) { m_system = system; }

            public ParticleSystemScalingMode scalingMode { get { return m_system.m_scalingMode; } set { m_system.m_scalingMode = value; } }
        }
    }
}
