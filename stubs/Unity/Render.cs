// Stand-in for the game engine (UnityEngine): renderers, meshes, materials, textures, lights, particles and animators that only hold their data.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine;

public class Shader : Object
{
    private static readonly Dictionary<string, Shader> s_shaders = new();
    /// <summary>
    /// Unlike Unity, where Shader.Find gives null for a shader name it does not know, this stub
    /// makes and caches a new Shader for any name.
    /// </summary>
    public static Shader Find(string name)
    {
        if (!s_shaders.TryGetValue(name, out Shader s)) s_shaders[name] = s = new Shader { name = name };
        return s;
    }
}

public class Material : Object
{
    private readonly Dictionary<string, object> m_props = new();
    public Shader shader;
    public Material(Shader shader) { this.shader = shader; }
    public Material(Material source) { shader = source.shader; name = source.name; m_props = new(source.m_props); }
    public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
    public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
    /// <summary>
    /// This stub always answers true; Unity answers true only when the material's shader declares
    /// the property.
    /// </summary>
    public bool HasProperty(string name) => true;
    private T Get<T>(string name, T fallback) => m_props.TryGetValue(name, out object v) && v is T t ? t : fallback;
    public void SetColor(string name, Color value) => m_props[name] = value;
    public Color GetColor(string name) => Get(name, Color.white);
    public void SetFloat(string name, float value) => m_props[name] = value;
    public float GetFloat(string name) => Get(name, 0f);
    public void SetTexture(string name, Texture value) => m_props[name] = value;
    public Texture GetTexture(string name) => Get<Texture>(name, null);
    public void SetTextureScale(string name, Vector2 value) => m_props[name + "_ST.scale"] = value;
    public void SetTextureOffset(string name, Vector2 value) => m_props[name + "_ST.offset"] = value;
}

public class MaterialPropertyBlock
{
    internal Dictionary<string, object> m_props = new();
    public void SetColor(string name, Color value) => m_props[name] = value;
    public Color GetColor(string name) => m_props.TryGetValue(name, out object v) && v is Color c ? c : default;
}

public class Renderer : Component
{
    private Material[] m_materials = [];
    private bool m_instanced;
    private Dictionary<string, object> m_block = new();
    public bool enabled = true;
    public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
    public bool receiveShadows = true;
    public Material sharedMaterial
    {
        get => m_materials.Length > 0 ? m_materials[0] : null;
        set => m_materials = [value];
    }
    public Material[] sharedMaterials { get => (Material[])m_materials.Clone(); set => m_materials = value != null ? (Material[])value.Clone() : []; }
    // The first read of material(s) gives this renderer its own copies, as the engine does.
    public Material[] materials
    {
        get
        {
            if (!m_instanced)
            {
                m_instanced = true;
                for (int i = 0; i < m_materials.Length; i++)
                    if (m_materials[i] != null) m_materials[i] = new Material(m_materials[i]) { name = m_materials[i].name + " (Instance)" };
            }
            return (Material[])m_materials.Clone();
        }
        set => sharedMaterials = value;
    }
    public Material material { get { Material[] m = materials; return m.Length > 0 ? m[0] : null; } set => sharedMaterial = value; }
    public void GetPropertyBlock(MaterialPropertyBlock block) => block.m_props = new(m_block);
    public void SetPropertyBlock(MaterialPropertyBlock block) => m_block = block != null ? new(block.m_props) : new();
    protected virtual Mesh BoundsMesh { get { MeshFilter f = GetComponent<MeshFilter>(); return f != null ? f.sharedMesh : null; } }
    // World bounds of the mesh corners through the transform; a point at the transform without a mesh.
    public Bounds bounds
    {
        get
        {
            Mesh mesh = BoundsMesh;
            if (mesh == null) return new Bounds(transform.position, Vector3.zero);
            Bounds local = mesh.bounds, world = new(transform.TransformPoint(local.min), Vector3.zero);
            for (int i = 1; i < 8; i++)
                world.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? local.max.x : local.min.x, (i & 2) != 0 ? local.max.y : local.min.y, (i & 4) != 0 ? local.max.z : local.min.z)));
            return world;
        }
    }
}

public class MeshRenderer : Renderer { }

public class SkinnedMeshRenderer : Renderer
{
    public Mesh sharedMesh;
    protected override Mesh BoundsMesh => sharedMesh;
}

public class MeshFilter : Component
{
    public Mesh sharedMesh;
    /// <summary>
    /// Unity's MeshFilter.mesh getter gives the filter its own copy of a shared mesh on first read;
    /// this stub returns and sets sharedMesh itself, with no copy.
    /// </summary>
    public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
}

public class Mesh : Object
{
    private Vector3[] m_vertices = [];
    public Vector2[] uv = [];
    public Vector3[] normals = [];
    public int[] triangles = [];
    public IndexFormat indexFormat = IndexFormat.UInt16;
    public Bounds bounds;
    public Vector3[] vertices { get => (Vector3[])m_vertices.Clone(); set { m_vertices = value != null ? (Vector3[])value.Clone() : []; RecalculateBounds(); } }
    public void RecalculateBounds()
    {
        bounds = m_vertices.Length > 0 ? new Bounds(m_vertices[0], Vector3.zero) : default;
        foreach (Vector3 v in m_vertices) bounds.Encapsulate(v);
    }
    // Area-weighted vertex normals from the triangles.
    public void RecalculateNormals()
    {
        Vector3[] n = new Vector3[m_vertices.Length];
        for (int i = 0; i + 2 < triangles.Length; i += 3)
        {
            int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
            Vector3 f = Vector3.Cross(m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a]);
            n[a] += f; n[b] += f; n[c] += f;
        }
        for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
        normals = n;
    }
    /// <summary>
    /// The body is empty, so tangents are never computed here, unlike Unity, which fills
    /// Mesh.tangents from the normals and UVs.
    /// </summary>
    public void RecalculateTangents() { }
}

public class LineRenderer : Renderer
{
    private Vector3[] m_positions = new Vector3[2];
    public bool useWorldSpace = true;
    public float startWidth = 1f, endWidth = 1f;
    public Color startColor = Color.white, endColor = Color.white;
    public int positionCount { get => m_positions.Length; set => System.Array.Resize(ref m_positions, value); }
    public void SetPosition(int index, Vector3 position) => m_positions[index] = position;
    public Vector3 GetPosition(int index) => m_positions[index];
}

public class TrailRenderer : Renderer
{
    public Color startColor = Color.white, endColor = Color.white;
}

public class ParticleSystemRenderer : Renderer { }

public class ParticleSystem : Component
{
    internal Color m_startColor = Color.white;
    internal bool m_colorOverLifetime;
    public MainModule main => new(this);
    public ColorOverLifetimeModule colorOverLifetime => new(this);

    public struct MinMaxGradient
    {
        public Color color;
        public MinMaxGradient(Color color) { this.color = color; }
        public static implicit operator MinMaxGradient(Color color) => new(color);
    }

    // The modules are views onto the system, so setting one on a copy changes the system.
    public struct MainModule
    {
        private readonly ParticleSystem m_ps;
        internal MainModule(ParticleSystem ps) { m_ps = ps; }
        public MinMaxGradient startColor { get => m_ps.m_startColor; set => m_ps.m_startColor = value.color; }
    }

    public struct ColorOverLifetimeModule
    {
        private readonly ParticleSystem m_ps;
        internal ColorOverLifetimeModule(ParticleSystem ps) { m_ps = ps; }
        public bool enabled { get => m_ps.m_colorOverLifetime; set => m_ps.m_colorOverLifetime = value; }
    }
}

public class Light : Behaviour
{
    public Color color = Color.white;
}

public class LODGroup : Component { }

public class Animator : Behaviour
{
    private readonly Dictionary<string, object> m_values = new();
    public bool GetBool(string name) => m_values.TryGetValue(name, out object v) && v is bool b && b;
    public void SetBool(string name, bool value) => m_values[name] = value;
}

public class Texture : Object
{
    public int width, height;
    public TextureWrapMode wrapMode;
}

public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

public class Texture2D : Texture
{
    private Color[] m_pixels;
    public TextureFormat format;
    public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
    {
        this.width = width; this.height = height; format = textureFormat;
        m_pixels = new Color[width * height];
    }
    public void SetPixel(int x, int y, Color color) => m_pixels[y * width + x] = color;
    public Color GetPixel(int x, int y) => m_pixels[y * width + x];
    public void SetPixels(Color[] colors) => m_pixels = (Color[])colors.Clone();
    /// <summary>
    /// Unity uploads the pixels to the GPU and can rebuild mipmaps here; this stub does nothing,
    /// and both arguments are ignored.
    /// </summary>
    public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
}

public class Sprite : Object
{
    public Texture2D texture { get; private set; }
    public Rect rect { get; private set; }
    public Vector2 pivot { get; private set; }
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
        new() { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height) };
}

public static class QualitySettings
{
    public static float shadowDistance = 150f;
    public static float lodBias = 1f;
}

public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

public class Font : Object { }
