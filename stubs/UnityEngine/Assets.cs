// Stand-in for the Unity engine (not Unity itself): textures, sprites, materials, text assets, asset bundles and
// WWW. An asset bundle here is a zip archive whose entries are its assets; WWW really downloads file:// and
// http:// URLs in the background.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>The size is read from the PNG header; anything that is not a PNG gives null.</summary>
        internal static Texture2D FromPng(byte[] bytes)
        {
            byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (bytes == null || bytes.Length < 24 || !bytes.Take(8).SequenceEqual(signature))
                return null;
            Func<int, int> bigEndian = i => bytes[i] << 24 | bytes[i + 1] << 16 | bytes[i + 2] << 8 | bytes[i + 3];
            return new Texture2D(bigEndian(16), bigEndian(20));
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            // The pivot and pixelsPerUnit arguments are dropped, so this sprite keeps only the
            // texture, the rect and the texture's name, whereas Unity's Sprite keeps its pivot and
            // pixels per unit.
            return new Sprite { texture = texture, rect = rect, name = texture.name };
        }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader here, whereas Unity's Shader.Find returns null for a shader
        /// it cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Material(Shader shader) { this.shader = shader; }
        public Shader shader { get; set; }
    }

    public class TextAsset : Object
    {
        readonly byte[] _bytes;
        internal TextAsset(byte[] bytes) { _bytes = bytes; }
        public string text { get { return Encoding.UTF8.GetString(_bytes); } }
        public byte[] bytes { get { return _bytes; } }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    /// <summary>A .png entry loads as a Texture2D, any other as a TextAsset, named after its file name.</summary>
    public sealed class AssetBundle : Object
    {
        readonly List<KeyValuePair<string, byte[]>> _entries = new List<KeyValuePair<string, byte[]>>();

        internal AssetBundle(byte[] zip)
        {
            using (var archive = new ZipArchive(new MemoryStream(zip), ZipArchiveMode.Read))
                foreach (var entry in archive.Entries.Where(e => !e.FullName.EndsWith("/")))
                    using (var stream = entry.Open())
                    using (var copy = new MemoryStream())
                    {
                        stream.CopyTo(copy);
                        _entries.Add(new KeyValuePair<string, byte[]>(entry.FullName, copy.ToArray()));
                    }
        }

        public string[] GetAllAssetNames() { return _entries.Select(e => e.Key.ToLowerInvariant()).ToArray(); }

        public Object mainAsset { get { return _entries.Count == 0 ? null : Load(_entries[0]); } }

        public Object LoadAsset(string name)
        {
            var entry = _entries.FirstOrDefault(e => string.Equals(Path.GetFileNameWithoutExtension(e.Key), name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(e.Key, name, StringComparison.OrdinalIgnoreCase));
            return entry.Key == null ? null : Load(entry);
        }

        public AssetBundleRequest LoadAssetAsync(string name)
        {
            // The asset is loaded before the request is returned, and the request is already done;
            // Unity's LoadAssetAsync loads in the background and finishes in a later frame.
            return new AssetBundleRequest { asset = LoadAsset(name), isDoneField = true };
        }

        static Object Load(KeyValuePair<string, byte[]> entry)
        {
            Object asset = entry.Key.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? (Object)Texture2D.FromPng(entry.Value) : new TextAsset(entry.Value);
            if (asset != null) asset.name = Path.GetFileNameWithoutExtension(entry.Key);
            return asset;
        }
    }

    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient _http = new HttpClient();
        volatile bool _done;
        byte[] _bytes;
        string _error;
        Texture2D _texture;
        AssetBundle _assetBundle;

        public WWW(string url)
        {
            this.url = url;
            Task.Run(async () =>
            {
                try { _bytes = await Fetch(url); }
                catch (Exception e) { _error = e.Message; }
                _done = true;
            });
        }

        /// <summary>
        /// The version is ignored and nothing is cached, so each call downloads again, unlike
        /// Unity, which keeps a cached copy per version.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }

        static async Task<byte[]> Fetch(string url)
        {
            var uri = new Uri(url);
            if (uri.IsFile) return File.ReadAllBytes(uri.LocalPath);
            using (var response = await _http.GetAsync(uri))
            {
                if (!response.IsSuccessStatusCode) throw new Exception((int)response.StatusCode + " " + response.ReasonPhrase);
                return await response.Content.ReadAsByteArrayAsync();
            }
        }

        public string url { get; private set; }
        public bool isDone { get { return _done; } }
        public override bool keepWaiting { get { return !_done; } }
        /// <summary>null on success, the failure's text otherwise.</summary>
        public string error { get { return _done ? _error : null; } }
        public byte[] bytes { get { return _bytes ?? new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public Texture2D texture { get { return _texture ?? (_texture = Texture2D.FromPng(_bytes)); } }

        public AssetBundle assetBundle
        {
            get
            {
                if (_assetBundle == null && _bytes != null)
                {
                    try { _assetBundle = new AssetBundle(_bytes); }
                    catch (InvalidDataException) { Debug.LogError("The data downloaded from " + url + " is not an asset bundle"); }
                }
                return _assetBundle;
            }
        }
    }
}
