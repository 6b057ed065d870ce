// Stand-in for the Unity engine: rendering types as plain holders (textures keep their pixels, meshes their data; drawing draws nothing).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's rendering, texture, mesh, material and asset-loading API in plain memory.
    /// Pixels, mesh arrays and property values are stored and read back. A few values, such as
    /// bounds, packed-atlas rects and camera projections, are computed from them. Draw, upload,
    /// render, copy and dispatch calls return without effect. Shader globals, property ids and the
    /// RenderTexture pool are static, shared by all callers and guarded by locks.
    /// </summary>
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, RHalf = 15, RGHalf = 16, RFloat = 18, RGFloat = 19 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, RGB565 = 4, ARGB4444 = 5, Default = 7, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum FilterMode { Point = 0, Bilinear = 1 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum MeshTopology { Triangles = 0, Lines = 3, Points = 5 }
    public enum CubemapFace { Unknown = -1, PositiveX, NegativeX, PositiveY, NegativeY, PositiveZ, NegativeZ }
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2 }
    public enum ComputeBufferType { Default = 0, Append = 2, Counter = 4 }
    public enum FontStyle { Normal = 0, Bold = 1 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    // Keeps its pixels; nothing is uploaded anywhere.
    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
        {
            base.width = width; base.height = height; this.format = format; mipmapCount = mipmap ? 1 + (int)Math.Log(Math.Max(1, Math.Max(width, height)), 2) : 1;
            pixels = new Color[width * height];
        }
        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; }
        public static Texture2D whiteTexture { get; } = Filled(Color.white, "White");
        public static Texture2D blackTexture { get; } = Filled(Color.black, "Black");
        static Texture2D Filled(Color c, string name) { var t = new Texture2D(4, 4) { name = name }; for (var i = 0; i < t.pixels.Length; i++) t.pixels[i] = c; return t; }

        public Color GetPixel(int x, int y) => pixels.Length == 0 ? Color.clear : pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
        public Color[] GetPixels() => (Color[])pixels.Clone();
        /// <summary>
        /// The mip level is ignored, so this always returns level 0; Unity returns the pixels of
        /// the requested mip level.
        /// </summary>
        public Color[] GetPixels(int miplevel) => GetPixels();
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[blockWidth * blockHeight];
            for (var j = 0; j < blockHeight; j++) for (var i = 0; i < blockWidth; i++) r[j * blockWidth + i] = GetPixel(x + i, y + j);
            return r;
        }
        public void SetPixels(Color[] colors) => Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
        /// <summary>
        /// The mip level is ignored, so this always writes level 0; Unity writes the requested
        /// level.
        /// </summary>
        public void SetPixels(Color[] colors, int miplevel) => SetPixels(colors);
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (var j = 0; j < blockHeight; j++) for (var i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        public Color32[] GetPixels32() => pixels.Select(c => (Color32)c).ToArray();
        public Color32[] GetPixels32(int miplevel) => GetPixels32();
        public void SetPixels32(Color32[] colors) => SetPixels(colors.Select(c => (Color)c).ToArray());
        public void SetPixels32(Color32[] colors, int miplevel) => SetPixels32(colors);
        /// <summary>
        /// Every 4 bytes become one RGBA pixel whatever the format is; Unity reads the bytes in the
        /// texture's own format.
        /// </summary>
        public void LoadRawTextureData(byte[] data)
        {
            for (var i = 0; i + 3 < data.Length && i / 4 < pixels.Length; i += 4) pixels[i / 4] = new Color32(data[i], data[i + 1], data[i + 2], data[i + 3]);
        }
        /// <summary>
        /// Leaves the pixels unchanged; Unity copies size bytes from the pointer into the texture.
        /// </summary>
        public void LoadRawTextureData(IntPtr data, int size) { }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        /// <summary>
        /// makeNoLongerReadable is ignored here, so pixels stay readable; in Unity they can no
        /// longer be read afterwards.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public bool Resize(int width, int height) { base.width = width; base.height = height; pixels = new Color[width * height]; return true; }
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { this.format = format; return Resize(width, height); }
        /// <summary>
        /// Leaves the pixels unchanged; Unity copies them from the active render target.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }
        /// <summary>
        /// Always fails and leaves the texture as it was; Unity decodes PNG or JPG data, resizes
        /// the texture to the image and returns true.
        /// </summary>
        public bool LoadImage(byte[] data) => false;
        public bool LoadImage(byte[] data, bool markNonReadable) => false;
        // A PNG of the pixels, its top row first (a texture's first row is its bottom), encoded by the BigGustave package.
        public byte[] EncodeToPNG()
        {
            var png = BigGustave.PngBuilder.Create(width, height, true);
            for (var y = 0; y < height; y++)
                for (var x = 0; x < width; x++)
                {
                    Color32 c = pixels[y * width + x];
                    png.SetPixel(new BigGustave.Pixel(c.r, c.g, c.b, c.a, false), x, height - 1 - y);
                }
            return png.Save();
        }
        /// <summary>
        /// Leaves format and pixels unchanged; Unity compresses the texture to a block-compressed
        /// format.
        /// </summary>
        public void Compress(bool highQuality) { }

        // Packs the textures in rows into this one (at most maximumAtlasSize wide), returning each one's UV rect.
        public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize, bool makeNoLongerReadable)
        {
            var rects = new Rect[textures.Length]; int x = 0, y = 0, rowHeight = 0, w = 0;
            var places = new (int x, int y)[textures.Length];
            for (var i = 0; i < textures.Length; i++)
            {
                var t = textures[i];
                // maximumAtlasSize only bounds the row width here: a wider texture still gets a
                // row of its own, the height has no bound and nothing is scaled. Unity scales the
                // textures down so that the atlas fits.
                if (x > 0 && x + t.width > maximumAtlasSize) { x = 0; y += rowHeight + padding; rowHeight = 0; }
                places[i] = (x, y); x += t.width + padding; rowHeight = Math.Max(rowHeight, t.height); w = Math.Max(w, x);
            }
            var h = y + rowHeight;
            Resize(Math.Max(1, Mathf.NextPowerOfTwo(w)), Math.Max(1, Mathf.NextPowerOfTwo(h)));
            for (var i = 0; i < textures.Length; i++)
            {
                var t = textures[i];
                SetPixels(places[i].x, places[i].y, t.width, t.height, t.GetPixels());
                rects[i] = new Rect((float)places[i].x / width, (float)places[i].y / height, (float)t.width / width, (float)t.height / height);
            }
            return rects;
        }
    }

    // Keeps the pixels of each face and mip level.
    public class Cubemap : Texture
    {
        readonly Dictionary<(CubemapFace, int), Color[]> faces = new Dictionary<(CubemapFace, int), Color[]>();
        public Cubemap(int size, TextureFormat format, bool mipmap) { width = size; height = size; this.format = format; mipmapCount = mipmap ? 1 + (int)Math.Log(Math.Max(1, size), 2) : 1; }
        public TextureFormat format { get; }
        public int mipmapCount { get; }
        Color[] Face(CubemapFace face, int mip)
        {
            if (!faces.TryGetValue((face, mip), out var p)) { var s = Math.Max(1, width >> mip); faces[(face, mip)] = p = new Color[s * s]; }
            return p;
        }
        public void SetPixels(Color[] colors, CubemapFace face) => SetPixels(colors, face, 0);
        public void SetPixels(Color[] colors, CubemapFace face, int miplevel) { var p = Face(face, miplevel); Array.Copy(colors, p, Math.Min(colors.Length, p.Length)); }
        public Color[] GetPixels(CubemapFace face) => GetPixels(face, 0);
        public Color[] GetPixels(CubemapFace face, int miplevel) => (Color[])Face(face, miplevel).Clone();
        public void SetPixel(CubemapFace face, int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) Face(face, 0)[y * width + x] = color; }
        public Color GetPixel(CubemapFace face, int x, int y) => Face(face, 0)[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> pool = new List<RenderTexture>();
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { base.width = width; base.height = height; this.depth = depth; this.format = format; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format) { }
        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool useMipMap { get; set; }
        public int antiAliasing { get; set; } = 1;
        /// <summary>
        /// Always false in this stub; Unity reports whether the texture uses sRGB conversion.
        /// </summary>
        public bool sRGB => false;
        public RenderBuffer colorBuffer => new RenderBuffer();
        public RenderBuffer depthBuffer => new RenderBuffer();
        bool created;
        public bool Create() => created = true;
        public bool IsCreated() => created;
        public void Release() => created = false;
        public static RenderTexture GetTemporary(int width, int height) => GetTemporary(width, height, 0, RenderTextureFormat.Default);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => GetTemporary(width, height, depthBuffer, format, RenderTextureReadWrite.Default);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) => GetTemporary(width, height, depthBuffer, format, readWrite, 1);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
        {
            lock (pool)
            {
                // A pooled texture is matched on size, depth and format only; Unity also matches
                // the readWrite and antiAliasing settings.
                var t = pool.FirstOrDefault(r => r.width == width && r.height == height && r.depth == depthBuffer && r.format == format);
                if (t != null) { pool.Remove(t); return t; }
            }
            return new RenderTexture(width, height, depthBuffer, format) { antiAliasing = antiAliasing };
        }
        /// <summary>
        /// The pool only grows here and keeps every released texture; Unity frees temporaries that
        /// stay unused for a few frames.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp) { if (temp != null) lock (pool) pool.Add(temp); }
    }

    public struct RenderBuffer
    {
    }

    public class MovieTexture : Texture
    {
        public bool isPlaying { get; private set; }
        public bool loop { get; set; }
        public float duration => 0f;
        public bool isReadyToPlay => false;
        public AudioClip audioClip => null;
        /// <summary>
        /// Play, Pause and Stop do nothing here, so isPlaying stays false and duration stays 0; in
        /// Unity, Play starts the movie and sets isPlaying.
        /// </summary>
        public void Play() { }
        public void Pause() { }
        public void Stop() { }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<int, object> globals = new Dictionary<int, object>();
        static readonly HashSet<string> keywords = new HashSet<string>();
        /// <summary>
        /// Fixed values here; Unity reads support and queue from the compiled shader.
        /// </summary>
        public bool isSupported => true;
        public int renderQueue => 2000;

        // A shader by name; with no shader assets every named shader exists as an empty one.
        public static Shader Find(string name) => string.IsNullOrEmpty(name) ? null : new Shader { name = name };
        public static int PropertyToID(string name) { lock (ids) { if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1; return id; } }
        static void Set(int id, object value) { lock (globals) globals[id] = value; }
        // A float set each frame to the value it holds is boxed only when it changes.
        static void Set(int id, float value) { lock (globals) if (!(globals.TryGetValue(id, out var v) && v is float f && f == value)) globals[id] = value; }
        static T Get<T>(int id) { lock (globals) return globals.TryGetValue(id, out var v) && v is T t ? t : default; }
        public static void SetGlobalFloat(string name, float value) => Set(PropertyToID(name), value);
        public static void SetGlobalFloat(int nameID, float value) => Set(nameID, value);
        public static void SetGlobalInt(string name, int value) => Set(PropertyToID(name), (float)value);
        public static void SetGlobalInt(int nameID, int value) => Set(nameID, (float)value);
        public static void SetGlobalColor(string name, Color value) => Set(PropertyToID(name), (Vector4)value);
        public static void SetGlobalColor(int nameID, Color value) => Set(nameID, (Vector4)value);
        public static void SetGlobalVector(string name, Vector4 value) => Set(PropertyToID(name), value);
        public static void SetGlobalVector(int nameID, Vector4 value) => Set(nameID, value);
        public static void SetGlobalMatrix(string name, Matrix4x4 value) => Set(PropertyToID(name), value);
        public static void SetGlobalMatrix(int nameID, Matrix4x4 value) => Set(nameID, value);
        public static void SetGlobalTexture(string name, Texture value) => Set(PropertyToID(name), value);
        public static void SetGlobalTexture(int nameID, Texture value) => Set(nameID, value);
        public static void SetGlobalBuffer(string name, ComputeBuffer value) => Set(PropertyToID(name), value);
        public static void SetGlobalBuffer(int nameID, ComputeBuffer value) => Set(nameID, value);
        public static void SetGlobalFloatArray(string name, float[] values) => Set(PropertyToID(name), values);
        public static void SetGlobalFloatArray(int nameID, float[] values) => Set(nameID, values);
        public static void SetGlobalVectorArray(string name, Vector4[] values) => Set(PropertyToID(name), values);
        public static void SetGlobalVectorArray(int nameID, Vector4[] values) => Set(nameID, values);
        public static float GetGlobalFloat(string name) => Get<float>(PropertyToID(name));
        public static float GetGlobalFloat(int nameID) => Get<float>(nameID);
        public static Vector4 GetGlobalVector(string name) => Get<Vector4>(PropertyToID(name));
        public static Vector4 GetGlobalVector(int nameID) => Get<Vector4>(nameID);
        public static Color GetGlobalColor(string name) => Get<Vector4>(PropertyToID(name));
        public static Texture GetGlobalTexture(string name) => Get<Texture>(PropertyToID(name));
        public static Texture GetGlobalTexture(int nameID) => Get<Texture>(nameID);
        public static void EnableKeyword(string keyword) { lock (keywords) keywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { lock (keywords) keywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { lock (keywords) return keywords.Contains(keyword); }
    }

    // Property values by id: what Material and MaterialPropertyBlock hold.
    public class PropertyStore
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();
        internal void Put(int id, object value) => values[id] = value;
        internal T Take<T>(int id) => values.TryGetValue(id, out var v) && v is T t ? t : default;
        internal bool Has(int id) => values.ContainsKey(id);
        internal static int Id(string name) => Shader.PropertyToID(name);
    }

    public class Material : Object
    {
        readonly PropertyStore store = new PropertyStore();
        readonly HashSet<string> keywords = new HashSet<string>();
        public Material(Shader shader) { this.shader = shader; name = shader?.name; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name; renderQueue = source.renderQueue;
            foreach (var kv in source.store.values) store.values[kv.Key] = kv.Value;
            keywords.UnionWith(source.keywords);
        }
        public Material(string contents) { shader = new Shader { name = contents }; }
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        /// <summary>
        /// Fixed at 1 here; Unity counts the passes of the shader.
        /// </summary>
        public int passCount => 1;
        public string[] shaderKeywords { get => keywords.ToArray(); set { keywords.Clear(); keywords.UnionWith(value ?? new string[0]); } }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        /// <summary>
        /// True only once a value has been set on this material; Unity checks whether the shader
        /// declares the property.
        /// </summary>
        public bool HasProperty(string name) => store.Has(Shader.PropertyToID(name));
        public bool HasProperty(int nameID) => store.Has(nameID);
        public void SetFloat(string name, float value) => store.Put(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => store.Put(nameID, value);
        public void SetInt(string name, int value) => store.Put(Shader.PropertyToID(name), (float)value);
        public void SetInt(int nameID, int value) => store.Put(nameID, (float)value);
        public void SetColor(string name, Color value) => store.Put(Shader.PropertyToID(name), (Vector4)value);
        public void SetColor(int nameID, Color value) => store.Put(nameID, (Vector4)value);
        public void SetVector(string name, Vector4 value) => store.Put(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => store.Put(nameID, value);
        public void SetMatrix(string name, Matrix4x4 value) => store.Put(Shader.PropertyToID(name), value);
        public void SetMatrix(int nameID, Matrix4x4 value) => store.Put(nameID, value);
        public void SetTexture(string name, Texture value) => store.Put(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => store.Put(nameID, value);
        public void SetBuffer(string name, ComputeBuffer value) => store.Put(Shader.PropertyToID(name), value);
        public void SetBuffer(int nameID, ComputeBuffer value) => store.Put(nameID, value);
        public void SetFloatArray(string name, float[] values) => store.Put(Shader.PropertyToID(name), values);
        public void SetFloatArray(int nameID, float[] values) => store.Put(nameID, values);
        public void SetFloatArray(string name, List<float> values) => store.Put(Shader.PropertyToID(name), values.ToArray());
        public void SetFloatArray(int nameID, List<float> values) => store.Put(nameID, values.ToArray());
        public void SetVectorArray(string name, Vector4[] values) => store.Put(Shader.PropertyToID(name), values);
        public void SetVectorArray(int nameID, Vector4[] values) => store.Put(nameID, values);
        public void SetVectorArray(string name, List<Vector4> values) => store.Put(Shader.PropertyToID(name), values.ToArray());
        public void SetVectorArray(int nameID, List<Vector4> values) => store.Put(nameID, values.ToArray());
        public void SetColorArray(string name, Color[] values) => store.Put(Shader.PropertyToID(name), values);
        public void SetColorArray(int nameID, Color[] values) => store.Put(nameID, values);
        public void SetMatrixArray(string name, Matrix4x4[] values) => store.Put(Shader.PropertyToID(name), values);
        public void SetMatrixArray(int nameID, Matrix4x4[] values) => store.Put(nameID, values);
        public float GetFloat(string name) => store.Take<float>(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => store.Take<float>(nameID);
        public int GetInt(string name) => (int)GetFloat(name);
        public int GetInt(int nameID) => (int)GetFloat(nameID);
        public Color GetColor(string name) => store.Take<Vector4>(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => store.Take<Vector4>(nameID);
        public Vector4 GetVector(string name) => store.Take<Vector4>(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => store.Take<Vector4>(nameID);
        public Matrix4x4 GetMatrix(string name) => store.Take<Matrix4x4>(Shader.PropertyToID(name));
        public Matrix4x4 GetMatrix(int nameID) => store.Take<Matrix4x4>(nameID);
        public Texture GetTexture(string name) => store.Take<Texture>(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => store.Take<Texture>(nameID);
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
        public bool SetPass(int pass) => true;
        /// <summary>
        /// Shader tags are never found: this overload gives an empty string and the next gives
        /// defaultValue. Unity looks the tag up in the shader.
        /// </summary>
        public string GetTag(string tag, bool searchFallbacks) => "";
        public string GetTag(string tag, bool searchFallbacks, string defaultValue) => defaultValue;
        public void CopyPropertiesFromMaterial(Material mat) { foreach (var kv in mat.store.values) store.values[kv.Key] = kv.Value; }
        /// <summary>
        /// Copies every property from start when t &lt; 0.5, and from end otherwise; Unity blends
        /// colours and floats by t.
        /// </summary>
        public void Lerp(Material start, Material end, float t) => CopyPropertiesFromMaterial(t < 0.5f ? start : end);
    }

    public sealed class MaterialPropertyBlock
    {
        readonly PropertyStore store = new PropertyStore();
        public void Clear() => store.values.Clear();
        public void SetFloat(string name, float value) => store.Put(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => store.Put(nameID, value);
        public void SetInt(string name, int value) => store.Put(Shader.PropertyToID(name), (float)value);
        public void SetInt(int nameID, int value) => store.Put(nameID, (float)value);
        public void SetColor(string name, Color value) => store.Put(Shader.PropertyToID(name), (Vector4)value);
        public void SetColor(int nameID, Color value) => store.Put(nameID, (Vector4)value);
        public void SetVector(string name, Vector4 value) => store.Put(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => store.Put(nameID, value);
        public void SetMatrix(string name, Matrix4x4 value) => store.Put(Shader.PropertyToID(name), value);
        public void SetMatrix(int nameID, Matrix4x4 value) => store.Put(nameID, value);
        public void SetTexture(string name, Texture value) => store.Put(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => store.Put(nameID, value);
        public void SetBuffer(string name, ComputeBuffer value) => store.Put(Shader.PropertyToID(name), value);
        public void SetBuffer(int nameID, ComputeBuffer value) => store.Put(nameID, value);
        public void SetFloatArray(string name, float[] values) => store.Put(Shader.PropertyToID(name), values);
        public void SetFloatArray(int nameID, float[] values) => store.Put(nameID, values);
        public void SetVectorArray(string name, Vector4[] values) => store.Put(Shader.PropertyToID(name), values);
        public void SetVectorArray(int nameID, Vector4[] values) => store.Put(nameID, values);
        public void SetMatrixArray(string name, Matrix4x4[] values) => store.Put(Shader.PropertyToID(name), values);
        public void SetMatrixArray(int nameID, Matrix4x4[] values) => store.Put(nameID, values);
        public float GetFloat(string name) => store.Take<float>(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => store.Take<float>(nameID);
        public Vector4 GetVector(string name) => store.Take<Vector4>(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => store.Take<Vector4>(nameID);
        public Matrix4x4 GetMatrix(int nameID) => store.Take<Matrix4x4>(nameID);
        public Texture GetTexture(string name) => store.Take<Texture>(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => store.Take<Texture>(nameID);
    }

    // Mesh data as set; bounds and normals are computed from it.
    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        readonly List<int[]> subMeshes = new List<int[]> { new int[0] };
        readonly List<MeshTopology> topologies = new List<MeshTopology> { MeshTopology.Triangles };
        public Mesh() { }
        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        /// <summary>
        /// These arrays are stored and returned as given, so a caller that edits the returned array
        /// changes the mesh. Unity returns a copy of each, as vertices does here.
        /// </summary>
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Vector2[] uv3 { get; set; } = new Vector2[0];
        public Vector2[] uv4 { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
        public Bounds bounds { get; set; }
        public int vertexCount => m_Vertices.Length;
        public int subMeshCount
        {
            get => subMeshes.Count;
            set { while (subMeshes.Count < value) { subMeshes.Add(new int[0]); topologies.Add(MeshTopology.Triangles); } while (subMeshes.Count > Math.Max(1, value)) { subMeshes.RemoveAt(subMeshes.Count - 1); topologies.RemoveAt(topologies.Count - 1); } }
        }
        public int[] triangles { get => subMeshes.SelectMany(s => s).ToArray(); set { subMeshCount = 1; subMeshes[0] = (int[])(value ?? new int[0]).Clone(); topologies[0] = MeshTopology.Triangles; RecalculateBounds(); } }
        public int[] GetTriangles(int submesh) => (int[])subMeshes[submesh].Clone();
        public int[] GetIndices(int submesh) => (int[])subMeshes[submesh].Clone();
        public MeshTopology GetTopology(int submesh) => topologies[submesh];
        public void SetTriangles(int[] triangles, int submesh) => SetIndices(triangles, MeshTopology.Triangles, submesh);
        /// <summary>
        /// calculateBounds is ignored, so bounds are always recalculated; Unity leaves them alone
        /// when it is false.
        /// </summary>
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds) => SetTriangles(triangles, submesh);
        public void SetTriangles(List<int> triangles, int submesh) => SetTriangles(triangles.ToArray(), submesh);
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds) => SetTriangles(triangles.ToArray(), submesh);
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            // A submesh index past the end grows subMeshCount here; Unity logs an error and leaves
            // the mesh unchanged.
            if (submesh >= subMeshCount) subMeshCount = submesh + 1;
            subMeshes[submesh] = (int[])indices.Clone(); topologies[submesh] = topology; RecalculateBounds();
        }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds) => SetIndices(indices, topology, submesh);
        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetColors(List<Color> inColors) => colors = inColors.ToArray();
        public void SetColors(List<Color32> inColors) => colors32 = inColors.ToArray();
        /// <summary>
        /// Channels 3 and above all land in uv4; Unity keeps each channel apart.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { var a = uvs.ToArray(); switch (channel) { case 0: uv = a; break; case 1: uv2 = a; break; case 2: uv3 = a; break; default: uv4 = a; break; } }
        /// <summary>
        /// Vector3 and Vector4 UVs keep only x and y here; Unity stores all of their components.
        /// </summary>
        public void SetUVs(int channel, List<Vector3> uvs) => SetUVs(channel, uvs.Select(v => (Vector2)v).ToList());
        public void SetUVs(int channel, List<Vector4> uvs) => SetUVs(channel, uvs.Select(v => (Vector2)v).ToList());
        public void Clear() => Clear(true);
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0]; normals = new Vector3[0]; tangents = new Vector4[0]; uv = uv2 = uv3 = uv4 = new Vector2[0];
            colors = new Color[0]; colors32 = new Color32[0]; subMeshCount = 1; subMeshes[0] = new int[0]; bounds = default;
        }
        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = default; return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (var v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            var b = new Bounds(); b.SetMinMax(min, max); bounds = b;
        }
        public void MarkDynamic() { }
        public void CombineMeshes(CombineInstance[] combine) => CombineMeshes(combine, true, true);
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes) => CombineMeshes(combine, mergeSubMeshes, true);
        /// <summary>
        /// Only positions and indices are combined; normals, UVs, colours and tangents of the
        /// sources are dropped. Unity combines all vertex attributes.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            var verts = new List<Vector3>(); var tris = new List<int[]>();
            foreach (var c in combine)
            {
                if (c.mesh == null) continue;
                var offset = verts.Count;
                verts.AddRange(c.mesh.m_Vertices.Select(v => useMatrices ? c.transform.MultiplyPoint3x4(v) : v));
                tris.Add(c.mesh.GetIndices(c.subMeshIndex).Select(i => i + offset).ToArray());
            }
            Clear(); vertices = verts.ToArray();
            if (mergeSubMeshes) triangles = tris.SelectMany(t => t).ToArray();
            else { subMeshCount = Math.Max(1, tris.Count); for (var i = 0; i < tris.Count; i++) SetTriangles(tris[i], i); }
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        MaterialPropertyBlock block;
        public bool enabled { get; set; } = true;
        /// <summary>
        /// Always false, since nothing renders; in Unity it is true while any camera sees the
        /// renderer.
        /// </summary>
        public bool isVisible => false;
        public bool receiveShadows { get; set; } = true;
        public int sortingOrder { get; set; }
        /// <summary>
        /// A zero-size box at the transform's position, or default with no transform; Unity gives
        /// the world bounds of the rendered geometry.
        /// </summary>
        public virtual Bounds bounds => transform != null ? new Bounds(transform.position, Vector3.zero) : default;
        public Matrix4x4 localToWorldMatrix => transform.localToWorldMatrix;
        public Material sharedMaterial { get => m_Materials.Length > 0 ? m_Materials[0] : null; set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; } }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = (Material[])(value ?? new Material[0]).Clone(); }
        // The instance of the shared material this renderer owns, made on first use as in Unity.
        public Material material
        {
            get { var m = sharedMaterial; if (m != null && !owned.Contains(m)) { m = new Material(m) { name = m.name + " (Instance)" }; owned.Add(m); sharedMaterial = m; } return m; }
            set => sharedMaterial = value;
        }
        public Material[] materials
        {
            // The instances made here keep their source's name; Unity appends " (Instance)", as
            // the material getter above does.
            get { for (var i = 0; i < m_Materials.Length; i++) if (m_Materials[i] != null && !owned.Contains(m_Materials[i])) { m_Materials[i] = new Material(m_Materials[i]); owned.Add(m_Materials[i]); } return (Material[])m_Materials.Clone(); }
            set => sharedMaterials = value;
        }
        readonly HashSet<Material> owned = new HashSet<Material>();
        public void SetPropertyBlock(MaterialPropertyBlock properties) => block = properties;
        /// <summary>
        /// Leaves dest unchanged; Unity clears dest and fills it with the renderer's property
        /// block.
        /// </summary>
        public void GetPropertyBlock(MaterialPropertyBlock dest) { }
    }

    public class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh == null) return base.bounds;
                var m = transform.localToWorldMatrix; var lb = mesh.bounds;
                var b = new Bounds(m.MultiplyPoint3x4(lb.center), Vector3.zero);
                for (var i = 0; i < 8; i++) b.Encapsulate(m.MultiplyPoint3x4(lb.center + Vector3.Scale(lb.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return b;
            }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Bounds localBounds { get; set; }
        /// <summary>
        /// Copies the shared mesh as it is, with no skinning, and only its vertices, normals, first
        /// UVs and triangles; Unity bakes the current skinned pose.
        /// </summary>
        public void BakeMesh(Mesh mesh) { if (sharedMesh != null) { mesh.vertices = sharedMesh.vertices; mesh.normals = sharedMesh.normals; mesh.uv = sharedMesh.uv; mesh.triangles = sharedMesh.triangles; } }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;
        bool owned;
        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; owned = false; } }
        // The filter's own copy of its mesh, made on first use.
        public Mesh mesh
        {
            get
            {
                // The copy made for a shared mesh keeps only vertices, normals, first UVs, colours
                // and triangles, with all submeshes merged into one; Unity copies every mesh
                // attribute.
                if (m_Mesh == null) { m_Mesh = new Mesh(); owned = true; }
                else if (!owned) { var copy = new Mesh { name = m_Mesh.name + " Instance", vertices = m_Mesh.vertices, normals = m_Mesh.normals, uv = m_Mesh.uv, colors = m_Mesh.colors, triangles = m_Mesh.triangles }; m_Mesh = copy; owned = true; }
                return m_Mesh;
            }
            set { m_Mesh = value; owned = true; }
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>
        /// Kept as passed to Create, which is normalised; Unity's Sprite.pivot is given in pixels
        /// within rect.
        /// </summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        /// <summary>
        /// Always centred on the origin; in Unity the pivot offsets the bounds.
        /// </summary>
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
    }

    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public int cullingMask { get; set; } = -1;
        public Texture cookie { get; set; }
    }


    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public void Clear() { }
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool loop { get; set; }
        /// <summary>
        /// points stays an empty array, so SetPosition and GetPosition throw
        /// IndexOutOfRangeException for every index; Unity stores as many positions as
        /// positionCount allows.
        /// </summary>
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public Vector3 GetPosition(int index) => points[index];
        public int GetPositions(Vector3[] positions) { Array.Copy(points, positions, Math.Min(points.Length, positions.Length)); return points.Length; }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
    }

    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public Material material { get; set; }
        public int fontSize => 16;
        public int lineHeight => 16;
        public void RequestCharactersInTexture(string characters) { }
        public void RequestCharactersInTexture(string characters, int size) { }
        public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }
    }

    public sealed class ComputeBuffer : IDisposable
    {
        Array data;
        public ComputeBuffer(int count, int stride) : this(count, stride, ComputeBufferType.Default) { }
        public ComputeBuffer(int count, int stride, ComputeBufferType type) { this.count = count; this.stride = stride; }
        public int count { get; }
        public int stride { get; }
        /// <summary>
        /// Stays true after Release whenever count &gt; 0; Unity returns false once the buffer is
        /// released.
        /// </summary>
        public bool IsValid() => data != null || count > 0;
        // The buffer's storage is copied into, as the GPU's memory is, once it has the array's type and length.
        public void SetData(Array data) { if (this.data?.GetType() == data.GetType() && this.data.Length == data.Length) Array.Copy(data, this.data, data.Length); else this.data = (Array)data.Clone(); }
        public void SetData<T>(List<T> data) => this.data = data.ToArray();
        public void SetData(Array data, int managedBufferStartIndex, int computeBufferStartIndex, int count) { if (this.data == null) this.data = Array.CreateInstance(data.GetType().GetElementType(), this.count); Array.Copy(data, managedBufferStartIndex, this.data, computeBufferStartIndex, count); }
        public void GetData(Array data) { if (this.data != null) Array.Copy(this.data, data, Math.Min(data.Length, this.data.Length)); }
        public void GetData(Array data, int managedBufferStartIndex, int computeBufferStartIndex, int count) { if (this.data != null) Array.Copy(this.data, computeBufferStartIndex, data, managedBufferStartIndex, count); }
        public void Release() => data = null;
        public void Dispose() => Release();
    }

    // No GPU: kernels are found by name and dispatching runs nothing.
    public sealed class ComputeShader : Object
    {
        readonly List<string> kernels = new List<string>();
        /// <summary>
        /// An unknown name gets a new index here; Unity throws an ArgumentException for a kernel
        /// the shader does not define.
        /// </summary>
        public int FindKernel(string name) { var i = kernels.IndexOf(name); if (i < 0) { kernels.Add(name); i = kernels.Count - 1; } return i; }
        public void SetFloat(string name, float val) { }
        public void SetFloat(int nameID, float val) { }
        public void SetInt(string name, int val) { }
        public void SetInt(int nameID, int val) { }
        public void SetBool(string name, bool val) { }
        public void SetVector(string name, Vector4 val) { }
        public void SetVector(int nameID, Vector4 val) { }
        public void SetMatrix(string name, Matrix4x4 val) { }
        public void SetMatrix(int nameID, Matrix4x4 val) { }
        public void SetFloats(string name, params float[] values) { }
        public void SetFloats(int nameID, params float[] values) { }
        public void SetVectorArray(string name, Vector4[] values) { }
        public void SetMatrixArray(string name, Matrix4x4[] values) { }
        public void SetTexture(int kernelIndex, string name, Texture texture) { }
        public void SetTexture(int kernelIndex, int nameID, Texture texture) { }
        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) { }
        public void SetBuffer(int kernelIndex, int nameID, ComputeBuffer buffer) { }
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }
    }

    public class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);
        public static CameraCallback onPreCull;
        public static CameraCallback onPostRender;
        public static Camera current { get; internal set; }
        /// <summary>
        /// With no camera tagged MainCamera this falls back to the first camera by depth; Unity
        /// returns null in that case.
        /// </summary>
        public static Camera main => allCameras.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? allCameras.FirstOrDefault();
        public static Camera[] allCameras => FindObjectsOfType<Camera>().OrderBy(c => c.depth).ToArray();

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }
        public DepthTextureMode depthTextureMode { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public Rect pixelRect { get => new Rect(rect.x * TargetWidth, rect.y * TargetHeight, rect.width * TargetWidth, rect.height * TargetHeight); set => rect = new Rect(value.x / TargetWidth, value.y / TargetHeight, value.width / TargetWidth, value.height / TargetHeight); }
        int TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
        int TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;
        float? m_Aspect;
        public float aspect { get => m_Aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); set => m_Aspect = value; }
        public void ResetAspect() => m_Aspect = null;
        Matrix4x4? m_Projection;
        public Matrix4x4 projectionMatrix
        {
            get => m_Projection ?? (orthographic ? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane) : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane));
            set => m_Projection = value;
        }
        Matrix4x4? m_WorldToCamera;
        // Camera space looks down -z, as in Unity.
        public Matrix4x4 worldToCameraMatrix { get => m_WorldToCamera ?? Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * transform.worldToLocalMatrix; set => m_WorldToCamera = value; }
        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;
        /// <summary>
        /// Always zero here; Unity derives it from the camera's movement.
        /// </summary>
        public Vector3 velocity => Vector3.zero;

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var v = worldToCameraMatrix.MultiplyPoint3x4(position);
            var c = projectionMatrix * new Vector4(v.x, v.y, v.z, 1f);
            var w = Mathf.Abs(c.w) > 1E-12f ? c.w : 1f;
            return new Vector3((c.x / w + 1f) * 0.5f, (c.y / w + 1f) * 0.5f, -v.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var ndc = new Vector4(position.x * 2f - 1f, position.y * 2f - 1f, 0f, 1f);
            var inv = (projectionMatrix * worldToCameraMatrix).inverse;
            var near = inv * new Vector4(ndc.x, ndc.y, -1f, 1f); var far = inv * new Vector4(ndc.x, ndc.y, 1f, 1f);
            Vector3 pn = (Vector3)near / near.w, pf = (Vector3)far / far.w;
            var dir = (pf - pn).normalized;
            var fwd = transform.forward; var denom = Vector3.Dot(dir, fwd);
            var t = denom != 0f ? (position.z - Vector3.Dot(pn - transform.position, fwd)) / denom : 0f;
            return pn + dir * t;
        }
        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
        public Vector3 ViewportToScreenPoint(Vector3 position) => new Vector3(pixelRect.x + position.x * pixelRect.width, pixelRect.y + position.y * pixelRect.height, position.z);
        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3((position.x - pixelRect.x) / pixelRect.width, (position.y - pixelRect.y) / pixelRect.height, position.z);
        public Ray ViewportPointToRay(Vector3 position)
        {
            var near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            var far = ViewportToWorldPoint(new Vector3(position.x, position.y, farClipPlane));
            return new Ray(near, far - near);
        }
        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

        public void Render() { }
        /// <summary>
        /// Nothing is rendered and every overload returns false; Unity renders each face into the
        /// target.
        /// </summary>
        public bool RenderToCubemap(Cubemap cubemap) => false;
        public bool RenderToCubemap(RenderTexture cubemap) => false;
        public bool RenderToCubemap(RenderTexture cubemap, int faceMask) => false;
        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane; orthographic = other.orthographic;
            orthographicSize = other.orthographicSize; depth = other.depth; cullingMask = other.cullingMask; clearFlags = other.clearFlags;
            backgroundColor = other.backgroundColor; rect = other.rect; targetTexture = other.targetTexture;
            transform.position = other.transform.position; transform.rotation = other.transform.rotation;
        }
        readonly Dictionary<CameraEvent, List<CommandBuffer>> buffers = new Dictionary<CameraEvent, List<CommandBuffer>>();
        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer) { if (!buffers.TryGetValue(evt, out var l)) buffers[evt] = l = new List<CommandBuffer>(); l.Add(buffer); }
        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer) { if (buffers.TryGetValue(evt, out var l)) l.Remove(buffer); }
    }

    // Immediate drawing: nothing is drawn.
    public static class Graphics
    {
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer, Camera camera) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer, Camera camera, int submeshIndex) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, bool castShadows) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, bool castShadows, bool receiveShadows) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, ShadowCastingMode castShadows, bool receiveShadows) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, ShadowCastingMode castShadows, bool receiveShadows, Transform probeAnchor) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties) { }
        public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation) { }
        public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation, int materialIndex) { }
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix, int materialIndex) { }
        public static void DrawProcedural(MeshTopology topology, int vertexCount) { }
        public static void DrawProcedural(MeshTopology topology, int vertexCount, int instanceCount) { }
        public static void DrawProceduralIndirect(MeshTopology topology, ComputeBuffer bufferWithArgs) { }
        public static void DrawTexture(Rect screenRect, Texture texture) { }
        public static void DrawTexture(Rect screenRect, Texture texture, Material mat) { }
        public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder) { }
        public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Material mat) { }
        public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Color color) { }
        public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Color color, Material mat) { }
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
        public static void Blit(Texture source, Material mat) { }
        public static void Blit(Texture source, Material mat, int pass) { }
        public static void SetRenderTarget(RenderTexture rt) => RenderTexture.active = rt;
        public static void SetRenderTarget(RenderTexture rt, int mipLevel) => RenderTexture.active = rt;
        public static void SetRenderTarget(RenderTexture rt, int mipLevel, CubemapFace face) => RenderTexture.active = rt;
        public static void SetRenderTarget(RenderBuffer colorBuffer, RenderBuffer depthBuffer) { }
        public static void SetRenderTarget(RenderBuffer[] colorBuffers, RenderBuffer depthBuffer) { }
        public static void SetRandomWriteTarget(int index, ComputeBuffer uav) { }
        public static void SetRandomWriteTarget(int index, RenderTexture uav) { }
        public static void ClearRandomWriteTargets() { }
        public static void ExecuteCommandBuffer(CommandBuffer buffer) { }
        /// <summary>
        /// Leaves dst unchanged; Unity copies the texture data from src.
        /// </summary>
        public static void CopyTexture(Texture src, Texture dst) { }
    }

    // Immediate-mode drawing: the matrix stack is kept, vertices are dropped.
    public static class GL
    {
        public const int TRIANGLES = 4, TRIANGLE_STRIP = 5, QUADS = 7, LINES = 1, LINE_STRIP = 2;
        static readonly Stack<(Matrix4x4, Matrix4x4)> stack = new Stack<(Matrix4x4, Matrix4x4)>();
        public static Matrix4x4 modelview { get; set; } = Matrix4x4.identity;
        static Matrix4x4 projection = Matrix4x4.identity;
        public static bool invertCulling { get; set; }
        public static void PushMatrix() => stack.Push((modelview, projection));
        public static void PopMatrix() { if (stack.Count > 0) (modelview, projection) = stack.Pop(); }
        public static void LoadIdentity() => modelview = Matrix4x4.identity;
        public static void LoadPixelMatrix() { modelview = Matrix4x4.identity; projection = Matrix4x4.Ortho(0f, Screen.width, 0f, Screen.height, -1f, 100f); }
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { modelview = Matrix4x4.identity; projection = Matrix4x4.Ortho(left, right, bottom, top, -1f, 100f); }
        public static void LoadProjectionMatrix(Matrix4x4 mat) => projection = mat;
        public static void MultMatrix(Matrix4x4 m) => modelview = modelview * m;
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex(Vector3 v) { }
        public static void Vertex3(float x, float y, float z) { }
        public static void TexCoord(Vector3 v) { }
        public static void Color(Color c) { }
        public static void Normal(Vector3 v) { }
        public static void Viewport(Rect pixelRect) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth) { }
        public static void Flush() { }
        public static void IssuePluginEvent(IntPtr callback, int eventID) { }
    }

    // Gizmos are drawn in the editor only: colour and matrix are kept, nothing is drawn.
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawRay(Ray r) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation) { }
        public static void DrawIcon(Vector3 center, string name) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
    }

    public struct CullingGroupEvent
    {
        public int index { get; internal set; }
        public bool isVisible { get; internal set; }
        public bool wasVisible { get; internal set; }
    }

    // No rendering, so nothing is ever culled: every sphere counts as visible at distance band 0.
    public class CullingGroup : IDisposable
    {
        public delegate void StateChanged(CullingGroupEvent sphere);
        public StateChanged onStateChanged { get; set; }
        public bool enabled { get; set; } = true;
        public Camera targetCamera { get; set; }
        BoundingSphere[] spheres = new BoundingSphere[0];
        int count;
        public void SetBoundingSpheres(BoundingSphere[] array) => spheres = array ?? new BoundingSphere[0];
        public void SetBoundingSphereCount(int count) => this.count = count;
        public void SetDistanceReferencePoint(Vector3 point) { }
        public void SetDistanceReferencePoint(Transform transform) { }
        public bool IsVisible(int index) => index >= 0 && index < count;
        public int GetDistance(int index) => 0;
        public void Dispose() { spheres = new BoundingSphere[0]; count = 0; }
    }

    public sealed class TextAsset : Object
    {
        public TextAsset() { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; private set; } = "";
        /// <summary>
        /// Re-encodes text as UTF-8; Unity returns the raw bytes of the asset file.
        /// </summary>
        public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(text);
    }

    public class AssetBundle : Object
    {
        /// <summary>
        /// No bundle is ever loaded, from a file or from memory; Unity loads it and returns it.
        /// </summary>
        public static AssetBundle LoadFromFile(string path) => null;
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) => new AssetBundleCreateRequest();
        public static AssetBundle LoadFromMemory(byte[] binary) => null;
        public bool Contains(string name) => false;
        public Object LoadAsset(string name) => null;
        public Object LoadAsset(string name, Type type) => null;
        public T LoadAsset<T>(string name) where T : Object => null;
        public AssetBundleRequest LoadAssetAsync(string name) => new AssetBundleRequest();
        public AssetBundleRequest LoadAssetAsync(string name, Type type) => new AssetBundleRequest();
        public AssetBundleRequest LoadAssetAsync<T>(string name) => new AssetBundleRequest();
        public string[] GetAllAssetNames() => new string[0];
        public void Unload(bool unloadAllLoadedObjects) => Destroy(this);
    }

    public class AssetBundleCreateRequest : AsyncOperation { public AssetBundle assetBundle => null; }
    public class AssetBundleRequest : AsyncOperation { public Object asset => null; }

    // Assets by path: those the host registers (built once, when first loaded: a game object built so is a prefab, in no scene,
    // awake only in its clones), else a text file of the game's Resources folder (dataPath/../Resources); a missing asset is null.
    public static class Resources
    {
        static readonly Dictionary<string, Func<Object>> builders = new Dictionary<string, Func<Object>>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static string Folder => Path.Combine(Application.dataPath, "..", "Resources");
        static string Key(string path) => (path ?? "").Replace('\\', '/').Trim('/');

        // Set by the host: what loading that path gives.
        // An asset that the path gave before goes with it.
        public static void Register(string path, Func<Object> build)
        {
            builders[Key(path)] = build;
            if (assets.Remove(Key(path), out var old)) old.DestroyNow();
        }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type systemTypeInstance) => OfType(Asset(Key(path)), systemTypeInstance);
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var folder = Key(path);
            var files = Directory.Exists(Path.Combine(Folder, folder))
                ? Directory.GetFiles(Path.Combine(Folder, folder), "*", SearchOption.AllDirectories).Select(f => Key(Path.ChangeExtension(Path.GetRelativePath(Folder, f), null)))
                : Enumerable.Empty<string>();
            return builders.Keys.Where(k => folder == "" || k.Equals(folder, StringComparison.OrdinalIgnoreCase) || k.StartsWith(folder + "/", StringComparison.OrdinalIgnoreCase))
                .Concat(files).Distinct(StringComparer.OrdinalIgnoreCase).Select(k => OfType(Asset(k), systemTypeInstance)).Where(a => a != null).ToArray();
        }
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();

        static Object Asset(string key)
        {
            if (assets.TryGetValue(key, out var asset)) return asset;
            if (builders.TryGetValue(key, out var build))
            {
                PlayerLoop.BeginBuild();
                try
                {
                    asset = build();
                    if (asset is GameObject g) g.transform.root.gameObject.sceneHandle = SceneManagement.SceneManager.AssetHandle;
                }
                finally { PlayerLoop.EndBuild(); }
            }
            else
            {
                var file = Path.Combine(Folder, key);
                var folder = Path.GetDirectoryName(file);
                file = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(file) + ".*").FirstOrDefault() : null;
                if (file == null) return null;
                asset = new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) };
            }
            return assets[key] = asset;
        }

        // A prefab also gives its components by type, as in Unity.
        static Object OfType(Object asset, Type type) =>
            asset == null ? null : type.IsInstanceOfType(asset) ? asset : asset is GameObject g && typeof(Component).IsAssignableFrom(type) ? g.GetComponent(type) : null;

        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        /// <summary>
        /// The asset is loaded synchronously before the request is returned; Unity loads it in the
        /// background over later frames.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type) => new ResourceRequest { asset = Load(path, type) };
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
        public static Object[] FindObjectsOfTypeAll(Type type) => Object.AllOfType(type);
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.AllOfType(typeof(T)).Cast<T>().ToArray();
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1 }
    public enum GraphicsDeviceType { Null = 4, OpenGLCore = 17 }
    public enum CameraEvent
    { AfterDepthNormalsTexture = 3, AfterForwardOpaque = 11, AfterForwardAlpha = 17 }

    public struct RenderTargetIdentifier
    {
        readonly int nameID; readonly Texture texture;
        public RenderTargetIdentifier(string name) : this(Shader.PropertyToID(name)) { }
        public RenderTargetIdentifier(int nameID) { this.nameID = nameID; texture = null; }
        public RenderTargetIdentifier(Texture tex) { texture = tex; nameID = -1; }
        public static implicit operator RenderTargetIdentifier(string name) => new RenderTargetIdentifier(name);
        public static implicit operator RenderTargetIdentifier(int nameID) => new RenderTargetIdentifier(nameID);
        public static implicit operator RenderTargetIdentifier(Texture tex) => new RenderTargetIdentifier(tex);
    }

    // A list of commands that nothing executes; its size is kept for the callers that read it.
    public class CommandBuffer : IDisposable
    {
        public string name { get; set; }
        public int sizeInBytes { get; private set; }
        /// <summary>
        /// Each recorded command adds a fixed 16 bytes; Unity's size depends on the commands
        /// recorded.
        /// </summary>
        void Add() => sizeInBytes += 16;
        public void Clear() => sizeInBytes = 0;
        public void Release() => Clear();
        public void Dispose() => Release();
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material) => Add();
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex) => Add();
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass) => Add();
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass, MaterialPropertyBlock properties) => Add();
        public void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, int shaderPass, Matrix4x4[] matrices) => Add();
        public void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, int shaderPass, Matrix4x4[] matrices, int count) => Add();
        public void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, int shaderPass, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties) => Add();
        public void DrawRenderer(Renderer renderer, Material material) => Add();
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex) => Add();
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex, int shaderPass) => Add();
        public void DrawProcedural(Matrix4x4 matrix, Material material, int shaderPass, MeshTopology topology, int vertexCount) => Add();
        public void DrawProcedural(Matrix4x4 matrix, Material material, int shaderPass, MeshTopology topology, int vertexCount, int instanceCount) => Add();
        public void DrawProcedural(Matrix4x4 matrix, Material material, int shaderPass, MeshTopology topology, int vertexCount, int instanceCount, MaterialPropertyBlock properties) => Add();
        public void DrawProceduralIndirect(Matrix4x4 matrix, Material material, int shaderPass, MeshTopology topology, ComputeBuffer bufferWithArgs) => Add();
        public void DrawProceduralIndirect(Matrix4x4 matrix, Material material, int shaderPass, MeshTopology topology, ComputeBuffer bufferWithArgs, int argsOffset) => Add();
        public void DrawProceduralIndirect(Matrix4x4 matrix, Material material, int shaderPass, MeshTopology topology, ComputeBuffer bufferWithArgs, int argsOffset, MaterialPropertyBlock properties) => Add();
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) => Add();
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat) => Add();
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat, int pass) => Add();
        public void Blit(Texture source, RenderTargetIdentifier dest) => Add();
        public void Blit(Texture source, RenderTargetIdentifier dest, Material mat) => Add();
        public void Blit(Texture source, RenderTargetIdentifier dest, Material mat, int pass) => Add();
        public void SetRenderTarget(RenderTargetIdentifier rt) => Add();
        public void SetRenderTarget(RenderTargetIdentifier rt, int mipLevel) => Add();
        public void SetRenderTarget(RenderTargetIdentifier color, RenderTargetIdentifier depth) => Add();
        public void SetRenderTarget(RenderTargetIdentifier[] colors, RenderTargetIdentifier depth) => Add();
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) => Add();
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor, float depth) => Add();
        public void GetTemporaryRT(int nameID, int width, int height) => Add();
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer) => Add();
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter) => Add();
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format) => Add();
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format, RenderTextureReadWrite readWrite) => Add();
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing) => Add();
        public void SetGlobalFloat(string name, float value) => Add();
        public void SetGlobalFloat(int nameID, float value) => Add();
        public void SetGlobalVector(string name, Vector4 value) => Add();
        public void SetGlobalVector(int nameID, Vector4 value) => Add();
        public void SetGlobalColor(string name, Color value) => Add();
        public void SetGlobalColor(int nameID, Color value) => Add();
        public void SetGlobalMatrix(string name, Matrix4x4 value) => Add();
        public void SetGlobalMatrix(int nameID, Matrix4x4 value) => Add();
        public void SetGlobalTexture(string name, RenderTargetIdentifier value) => Add();
        public void SetGlobalTexture(int nameID, RenderTargetIdentifier value) => Add();
        public void SetGlobalBuffer(string name, ComputeBuffer value) => Add();
        public void SetGlobalBuffer(int nameID, ComputeBuffer value) => Add();
        public void SetGlobalFloatArray(int nameID, float[] values) => Add();
        public void SetGlobalVectorArray(int nameID, Vector4[] values) => Add();
        public void IssuePluginEvent(IntPtr callback, int eventID) => Add();
        public void SetComputeBufferParam(ComputeShader computeShader, int kernelIndex, string name, ComputeBuffer buffer) => Add();
        public void SetComputeBufferParam(ComputeShader computeShader, int kernelIndex, int nameID, ComputeBuffer buffer) => Add();
        public void CopyTexture(RenderTargetIdentifier src, RenderTargetIdentifier dst) => Add();
    }
}
