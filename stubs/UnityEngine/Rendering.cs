// Stand-in for Unity's rendering assets and renderers: materials, meshes, sprites, textures, shaders kept as plain data.
namespace UnityEngine
{
    using System.Collections.Generic;

    /// <summary>A shader by name; its global values are kept (nothing is drawn).</summary>
    public class Shader : Object
    {
        private static readonly Dictionary<string, object> s_globals = new Dictionary<string, object>();
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

        internal static void Clear()
        {
            s_globals.Clear();
            s_shaders.Clear();
        }

        public static Shader Find(string _name)
        {
            if (!s_shaders.TryGetValue(_name, out Shader shader))
            {
                shader = new Shader { name = _name };
                s_shaders[_name] = shader;
            }
            return shader;
        }

        public static void SetGlobalColor(string _name, Color _value)
        {
            s_globals[_name] = _value;
        }

        public static void SetGlobalFloat(string _name, float _value)
        {
            s_globals[_name] = _value;
        }
    }

    /// <summary>
    /// A material's property values by name. A property exists (HasProperty) once a value was set for it,
    /// e.g. by the host building the material.
    /// </summary>
    public class Material : Object
    {
        public readonly Shader shader;
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        public Material(Shader _shader)
        {
            shader = _shader;
            name = _shader != null ? _shader.name : string.Empty;
        }

        public Material(Material _source)
        {
            shader = _source.shader;
            name = _source.name;
            m_values = new Dictionary<string, object>(_source.m_values);
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public bool HasProperty(string _name)
        {
            return m_values.ContainsKey(_name);
        }

        public void SetColor(string _name, Color _value)
        {
            m_values[_name] = _value;
        }

        public Color GetColor(string _name)
        {
            return m_values.TryGetValue(_name, out object v) ? (Color)v : default(Color);
        }

        public void SetTextureOffset(string _name, Vector2 _offset)
        {
            m_values[_name] = _offset;
        }

        public Vector2 GetTextureOffset(string _name)
        {
            return m_values.TryGetValue(_name, out object v) ? (Vector2)v : Vector2.zero;
        }

        public void SetMatrix(string _name, Matrix4x4 _matrix)
        {
            m_values[_name] = _matrix;
        }
    }

    public class Mesh : Object
    {
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        public readonly int width;
        public readonly int height;

        public Texture2D(int _width, int _height)
        {
            width = _width;
            height = _height;
        }
    }

    /// <summary>A part of a texture, in pixels.</summary>
    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D _texture, Rect _rect, Vector2 _pivot)
        {
            return new Sprite { texture = _texture, rect = _rect };
        }
    }

    /// <summary>
    /// Materials of a renderer. As in Unity, material/materials give this renderer its own copies (made on
    /// first use), while sharedMaterial/sharedMaterials are the assets themselves.
    /// </summary>
    public class Renderer : Component
    {
        public bool enabled = true;
        private Material[] m_materials = new Material[0];
        private readonly HashSet<Material> m_own = new HashSet<Material>();

        public Material sharedMaterial
        {
            get { return m_materials.Length > 0 ? m_materials[0] : null; }
            set
            {
                if (m_materials.Length == 0)
                {
                    m_materials = new Material[1];
                }
                m_materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_materials.Clone(); }
            set { m_materials = (Material[])value.Clone(); }
        }

        public Material material
        {
            get { return materials.Length > 0 ? m_materials[0] : null; }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_materials.Length; i++)
                {
                    if (m_materials[i] != null && !m_own.Contains(m_materials[i]))
                    {
                        m_materials[i] = new Material(m_materials[i]) { name = m_materials[i].name + " (Instance)" };
                        m_own.Add(m_materials[i]);
                    }
                }
                return (Material[])m_materials.Clone();
            }
            set { m_materials = (Material[])value.Clone(); }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class TrailRenderer : Renderer
    {
    }

    public class Projector : Behaviour
    {
        public Material material;
    }

    /// <summary>Gizmos are drawn only in the editor's scene view, which the player has not.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; }

        /// <summary>Nothing to draw on: the scene view exists only in the editor (OnDrawGizmos is never sent).</summary>
        public static void DrawLine(Vector3 _from, Vector3 _to)
        {
        }
    }
}
