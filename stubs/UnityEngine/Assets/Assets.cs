// Stand-in for UnityEngine asset types (Texture, Texture2D, Sprite, Shader, Material, MaterialPropertyBlock, TextAsset,
// AudioClip): they keep the values set and draw nothing.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Apply does nothing in this stub, while Unity's Apply uploads pixel changes to the GPU.
    /// </summary>
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

    public class Texture : Object
    {
        internal int w, h;
        public virtual int width { get => w; set => w = value; }
        public virtual int height { get => h; set => h = value; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            w = Math.Max(0, width); h = Math.Max(0, height); pixels = new Color[w * h];
        }
        public override int width { get => w; set { } }
        public override int height { get => h; set { } }
        /// <summary>
        /// Coordinates outside the texture are dropped here, while Unity clamps or repeats them
        /// according to the texture's wrap mode.
        /// </summary>
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < w && y < h) pixels[y * w + x] = c; }
        public void Apply() { }
        /// <summary>
        /// Nothing is read in this stub, and the pixels stay as they were, while Unity copies the
        /// area from the active render target into the texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        internal override Object CloneAsset() { var c = (Texture2D)base.CloneAsset(); c.pixels = (Color[])pixels.Clone(); return c; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (texture == null) return null;
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), name = texture.name };
        }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        public int maximumLOD { get; set; } = int.MaxValue;
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1;
            return id;
        }
        internal static string IdName(int id) { foreach (var kv in ids) if (kv.Value == id) return kv.Key; return "#" + id; }
        /// <summary>
        /// Any non-empty name gives a shader, made and cached on first request, while Unity's
        /// Shader.Find returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (!shaders.TryGetValue(name, out var s)) shaders[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        Dictionary<string, object> props = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source) { shader = source.shader; name = source.name; props = new Dictionary<string, object>(source.props); }
        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        T Get<T>(string n, T d) => props.TryGetValue(n, out var v) && v is T t ? t : d;
        public void SetFloat(string name, float value) => props[name] = value;
        public void SetFloat(int id, float value) => SetFloat(Shader.IdName(id), value);
        public void SetColor(string name, Color value) => props[name] = value;
        public void SetColor(int id, Color value) => SetColor(Shader.IdName(id), value);
        public Color GetColor(string name) => Get(name, name == "_Color" ? Color.white : new Color(0, 0, 0, 0));
        internal override Object CloneAsset() { var c = (Material)base.CloneAsset(); c.props = new Dictionary<string, object>(props); return c; }
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        T Get<T>(string n, T d) => props.TryGetValue(n, out var v) && v is T t ? t : d;
        public void SetFloat(string name, float value) => props[name] = value;
        public void SetFloat(int id, float value) => SetFloat(Shader.IdName(id), value);
        public void SetColor(string name, Color value) => props[name] = value;
        public void SetColor(int id, Color value) => SetColor(Shader.IdName(id), value);
        public void SetVector(string name, Vector4 value) => props[name] = value;
        public void SetVector(int id, Vector4 value) => SetVector(Shader.IdName(id), value);
        public Vector4 GetVector(string name) => Get(name, Vector4.zero);
        internal void CopyTo(MaterialPropertyBlock o) { o.props.Clear(); foreach (var kv in props) o.props[kv.Key] = kv.Value; }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        internal TextAsset(byte[] bytes) { data = bytes ?? new byte[0]; }
        public string text
        {
            get
            {
                int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, skip, data.Length - skip);
            }
        }
        public override string ToString() => text;
    }

    public sealed class AudioClip : Audio.AudioResource
    {
        public float length { get; internal set; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioResource : Object { }
}
