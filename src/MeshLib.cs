/*
 * Loads part meshes from binary resources embedded in the assembly and builds GameObject groups
 * from them, giving each part a material chosen by its part key. Init must run first with the
 * game's materials: it fixes the wood and iron bases and generates two textures, and GetMaterial
 * calls it with nulls if it has not run. Meshes are cached per set name and materials per key and
 * per look, so every built group shares the same Mesh and Material objects. Nothing is ever
 * evicted, and all of it is flagged to survive unused-asset unloading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Corvette;

// The mesh comes in as plain vertex data embedded in the assembly and is drawn with materials
// copied from the vanilla ones handed to Init.
public static class MeshLib
{
    // Generated at load: a plain white texture and a lightly woven canvas.
    private static Texture2D _plainTex, _canvasTex;

    public static void Init(Material wood, Material iron, Material fallback)
    {
        // Only the first call takes effect, so Init must run with the real materials before any
        // GetMaterial call, which would otherwise lock in a Standard-shader base.
        if (_wood)
            return;
        // Wood falls back to the fallback material, then to a new Standard material; iron falls
        // back to wood, which GetMaterial detects in order to skip the metallic settings.
        _wood = wood ? wood : (fallback ? fallback : new Material(Shader.Find("Standard")));
        _iron = iron ? iron : _wood;
        _plainTex = MakeTexture(false);
        _canvasTex = MakeTexture(true);
    }

    private static Stream Open(string file) => typeof(MeshLib).Assembly.GetManifestResourceStream($"Corvette.Assets.{file}");

    public static string LoadText(string file)
    {
        using(StreamReader reader = new(Open(file)!)) return reader.ReadToEnd();
    }

    public static List<KeyValuePair<string, Mesh>> LoadMeshes(string name) => Load(name);

    /// <summary>
    /// File layout, read little-endian: an int32 part count, then for each part an int32 byte
    /// length and that many ASCII bytes of key, an int32 vertex count followed by five floats per
    /// vertex (position xyz, then uv), and an int32 index count followed by that many int32
    /// triangle indices. A set is read once, and later calls return the same cached list, so
    /// callers must not modify it.
    /// </summary>
    private static List<KeyValuePair<string, Mesh>> Load(string name)
    {
        if(Meshes.TryGetValue(name, out List<KeyValuePair<string, Mesh>>? cached))
            return cached!;
        List<KeyValuePair<string, Mesh>> result = new();
        using(BinaryReader r = new(Open(name + ".mesh")!))
        {
            int count = r.ReadInt32();
            for(int i = 0; i < count; ++i)
            {
                string key = System.Text.Encoding.ASCII.GetString(r.ReadBytes(r.ReadInt32()));
                int n = r.ReadInt32();
                Vector3[] vertices = new Vector3[n];
                Vector2[] uvs = new Vector2[n];
                for(int v = 0; v < n; ++v)
                {
                    vertices[v] = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                    uvs[v] = new Vector2(r.ReadSingle(), r.ReadSingle());
                }
                int t = r.ReadInt32();
                int[] indices = new int[t];
                for(int x = 0; x < t; ++x) indices[x] = r.ReadInt32();
                Mesh mesh = new() { name = name + "_" + key, hideFlags = HideFlags.DontUnloadUnusedAsset };
                // The 32-bit index format has to be set before the triangles are assigned, or
                // indices past 65535 would not fit the default 16-bit format.
                if(n > 65000) mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
                mesh.vertices = vertices;
                mesh.uv = uvs;
                mesh.triangles = indices;
                // The file carries no normals, so they are derived from the triangles; tangents
                // need those normals and the uvs, hence this order.
                mesh.RecalculateNormals();
                mesh.RecalculateTangents();
                mesh.RecalculateBounds();
                result.Add(new KeyValuePair<string, Mesh>(key, mesh));
            }
        }
        Meshes[name] = result;
        return result;
    }

    // One shared material per key.
    public static Material GetMaterial(string key)
    {
        if(Materials.TryGetValue(key, out Material? existing))
            return existing!;
        if(!_wood)
            Init(null, null, null);
        // A key missing from Looks gets a plain base with tint (1, 0, 1).
        if(!Looks.TryGetValue(key, out Look look))
            look = new Look(Base.Plain, 1, 0, 1);
        // Looks are compared by base and by tint rounded to three decimals, so wood gives
        // Wood|1.000,0.960,0.970. Keys with equal looks reuse the first key's material, name
        // included.
        string signature = look.Base + "|" + look.Tint.r.ToString("F3") + "," + look.Tint.g.ToString("F3") + "," + look.Tint.b.ToString("F3");
        if(MaterialsByLook.TryGetValue(signature, out Material? shared))
        {
            Materials[key] = shared!;
            return shared!;
        }
        // Iron settings apply only when a distinct iron material was given; when iron fell back to
        // wood, Iron looks are built as non-metal wood clones.
        bool iron = look.Base == Base.Iron && _iron != _wood;
        Material material = new(iron ? _iron! : _wood!) { name = "corvette_" + key, hideFlags = HideFlags.DontUnloadUnusedAsset };
        // Plain and canvas pieces get the generated texture instead of the base material's.
        if(look.Base == Base.Plain || look.Base == Base.Canvas)
        {
            SetTexture(material, "_MainTex", look.Base == Base.Canvas ? _canvasTex : _plainTex);
            SetTexture(material, "_BumpMap", null);
            SetFloat(material, "_Glossiness", 0.05f);
        }
        // Tiling and offset are reset so the textures map once over the 0..1 uv range.
        foreach(string t in new[] { "_MainTex", "_BumpMap" })
        {
            if(material.HasProperty(t))
            {
                material.SetTextureScale(t, Vector2.one);
                material.SetTextureOffset(t, Vector2.zero);
            }
        }
        if(material.HasProperty("_Color"))
            material.SetColor("_Color", look.Tint);
        if(iron)
        {
            SetFloat(material, "_Metallic", 0.5f);
            SetFloat(material, "_Glossiness", 0.2f);
            SetFloat(material, "_MetallicAlphaGloss", 0.2f);
        }
        else
        {
            SetFloat(material, "_Metallic", 0);
            SetFloat(material, "_Glossiness", 0.05f);
            SetFloat(material, "_MetallicAlphaGloss", 0);
            SetFloat(material, "_SpecularHighlights", 0);
        }
        SetFloat(material, "_GlossyReflections", 0);
        SetFloat(material, "_RippleDistance", 0);
        SetFloat(material, "_MoveableObject", 1);
        SetFloat(material, "_ValueNoiseVertex", 0);
        SetFloat(material, "_MossAlpha", 0);
        SetFloat(material, "_Cull", 2);
        Materials[key] = material;
        MaterialsByLook[signature] = material;
        return material;
    }

    private static void SetTexture(Material mat, string prop, Texture? tex) { if(mat.HasProperty(prop)) mat.SetTexture(prop, tex); }
    private static void SetFloat(Material mat, string prop, float value) { if(mat.HasProperty(prop)) mat.SetFloat(prop, value); }

    // Builds the named mesh set at runtime, one child per part under its shared per-key material.
    public static GameObject Build(string name, Transform parent, int layer, string? objectName = null)
    {
        GameObject group = new(objectName ?? name) { layer = layer };
        group.transform.SetParent(parent, false);
        // Each child gets the cached Mesh and the shared Material, so editing either one on a
        // single instance changes every built copy.
        foreach(KeyValuePair<string, Mesh> item in Load(name))
        {
            GameObject child = new(item.Key) { layer = layer };
            child.transform.SetParent(group.transform, false);
            child.AddComponent<MeshFilter>().sharedMesh = item.Value;
            child.AddComponent<MeshRenderer>().sharedMaterial = GetMaterial(item.Key);
        }
        return group;
    }

    private static Texture2D MakeTexture(bool canvas)
    {
        // Repeat wrapping lets uvs outside 0..1 tile the texture; the mipmaps requested here are
        // generated by Apply below.
        Texture2D tex = new(64, 64, TextureFormat.RGB24, true) { name = canvas ? "corvette_canvas" : "corvette_plain", wrapMode = TextureWrapMode.Repeat, hideFlags = HideFlags.DontUnloadUnusedAsset };
        System.Random rng = new(canvas ? 7 : 3);
        Color[] pixels = new Color[64 * 64];
        for(int y = 0; y < 64; ++y)
        {
            for(int x = 0; x < 64; ++x)
            {
                float v = 1;
                if(canvas)
                {
                    // Canvas example: base noise of 0.90 to 0.98, times 0.84 on every 16th column
                    // and 0.93 on every 21st row, times a vertical ramp from 0.92 at y=0 to about
                    // 1.0 at y=63. Pixel (0,0) gets all three factors and ends between about 0.65
                    // and 0.70. The fixed seeds make this grain identical on every load.
                    v = 0.9f + (float)rng.NextDouble() * 0.08f;
                    if(x % 16 == 0) v *= 0.84f;
                    if(y % 21 == 0) v *= 0.93f;
                    v *= 0.92f + 0.08f * (y / 64f);
                }
                pixels[y * 64 + x] = new Color(v, v, v);
            }
        }
        tex.SetPixels(pixels);
        // Generates the mipmaps and drops the CPU-side pixel copy, so the texture cannot be read
        // or edited afterwards.
        tex.Apply(true, true);
        return tex;
    }

    /// <summary>
    /// Tint channels above 1 brighten the base texture where the shader multiplies it by _Color.
    /// The base picks the source material and whether the generated texture replaces its own.
    /// </summary>
    private static readonly Dictionary<string, Look> Looks = new()
    {
        { "hull_bottom", new(Base.Wood, 1.55f, 1.85f, 2.50f) }, { "hull_dark",   new(Base.Wood, 0.30f, 0.33f, 0.46f) }, { "hull_band",    new(Base.Wood, 1.75f, 1.35f, 0.70f) },
        { "bulwark_in",  new(Base.Wood, 1.25f, 0.44f, 0.55f) }, { "rail",        new(Base.Wood, 0.26f, 0.27f, 0.36f) }, { "deck",         new(Base.Wood, 1.25f, 1.35f, 1.55f) }, { "wood",         new(Base.Wood, 1.00f, 0.96f, 0.97f) },
        { "carriage",    new(Base.Wood, 1.17f, 0.41f, 0.48f) }, { "rope",        new(Base.Wood, 0.40f, 0.41f, 0.48f) }, { "iron",        new(Base.Iron, 0.26f, 0.26f, 0.28f) }, { "window",       new(Base.Plain,  0.16f, 0.22f, 0.28f) },
        { "bore",        new(Base.Plain, 0.02f, 0.02f, 0.02f) }, { "sail",        new(Base.Canvas, 0.90f, 0.86f, 0.74f) }, { "env_a",        new(Base.Canvas, 0.84f, 0.78f, 0.62f) },
        { "env_b",       new(Base.Canvas, 0.66f, 0.54f, 0.35f) }, { "env_c",       new(Base.Canvas, 0.52f, 0.20f, 0.14f) }, { "brass",        new(Base.Iron, 0.95f, 0.66f, 0.24f) }, { "ultra",        new(Base.Iron, 0.16f, 0.26f, 0.80f) }, { "armor_black", new(Base.Iron, 0.10f, 0.10f, 0.12f) },
        { "lens",        new(Base.Plain,  0.95f, 0.12f, 0.10f) }, { "aurum",        new(Base.Iron, 0.86f, 0.62f, 0.18f) }, { "crimson",      new(Base.Canvas, 0.60f, 0.07f, 0.07f) }, { "gem",          new(Base.Plain, 0.18f, 0.55f, 0.95f) }, { "flame",        new(Base.Iron, 0.85f, 0.38f, 0.08f) },
        { "bone",        new(Base.Plain, 0.86f, 0.80f, 0.66f) },
    };

    private enum Base { Wood, Iron, Plain, Canvas }
    private struct Look { public Base Base; public Color Tint; public Look(Base b, float r, float g, float bl) { Base = b; Tint = new Color(r, g, bl); } }

    private static readonly Dictionary<string, List<KeyValuePair<string, Mesh>>> Meshes = new();
    private static readonly Dictionary<string, Material> Materials = new();
    // Keys with the same look share one material.
    private static readonly Dictionary<string, Material> MaterialsByLook = new();
    private static Material? _wood, _iron;
}
