/*
 * Checks remote resource loading against a local HTTP server and temporary file URLs: the
 * sequential bundle queue with its counts and progress, asset lookup in a loaded bundle, the
 * ResourcesCache that shares one download among callers, and ImageWWW's loading sprite and
 * cleanup. The test body starts a load, Until polls for the asynchronous result, and Frames
 * advances the host. Dispose closes the server, removes the temporary folder and clears the sprite
 * cache so that no test sees another's downloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using JallaFen;
using JallaFen.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class ExternalResourceTests : TestBase
    {
        readonly LocalHttp _http = new LocalHttp();
        readonly string _dir = Path.Combine(Path.GetTempPath(), "bundles-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The bundle holds a 16x8 image and a text asset, which the asset tests look up by their
        /// file names without extension.
        /// </summary>
        static readonly byte[] StarBundle = LocalHttp.Bundle(("Assets/Icons/Star.png", LocalHttp.Png(16, 8)), ("Assets/Text/readme.txt", Encoding.UTF8.GetBytes("hello")));

        public ExternalResourceTests(AppFixture app) : base(app)
        {
            Directory.CreateDirectory(_dir);
            _http.files["/star.bundle"] = StarBundle;
            _http.files["/picture.png"] = LocalHttp.Png(64, 32);
            _http.files["/slow/picture.png"] = LocalHttp.Png(64, 32);
        }

        public override void Dispose()
        {
            _http.Dispose();
            Directory.Delete(_dir, true);
            ImageWWW.ClearSpritesCache();
            base.Dispose();
        }

        string FileUrl(string name, byte[] data)
        {
            var path = Path.Combine(_dir, name);
            File.WriteAllBytes(path, data);
            // Returns a file URI, which the loaders accept as they accept HTTP URLs.
            return new Uri(path).AbsoluteUri;
        }

        ExternalResource LoadStar(bool decompress)
        {
            ExternalResource resource = null;
            // The decompress flag is part of the file name, so the two variants have different
            // URLs and do not share a cache entry.
            ResourcesCache.LoadBundle(FileUrl("star" + decompress + ".bundle", StarBundle), r => resource = r, 0, decompress, false, false, null);
            Assert.True(Until(() => resource != null));
            return resource;
        }

        [Fact]
        public void TheLoadingQueue_DownloadsInTurn_CountingFailures()
        {
            var queue = new ExternalResourcesLoadingQueue();
            var loaded = new List<string>();
            int finished = 0;
            queue.elementCallback = r => loaded.Add(r.Url);
            queue.queueCallback = () => finished++;
            var first = FileUrl("a.bundle", StarBundle);
            // Enqueue is given an extra argument only for the first URL, and the file URL for that
            // first entry lets the queue mix file and HTTP sources.
            queue.Enqueue(first, 1);
            queue.Enqueue(_http.root + "missing.bundle");
            queue.Enqueue(_http.root + "star.bundle");

            queue.StartDownload();
            Assert.Equal(first, queue.Current.Key);
            Assert.Equal(0f, queue.Progress);
            // Missing.bundle fails but the queue goes on, so two bundles load, one failure is
            // counted and Progress ends at 1.
            Assert.True(Until(() => finished == 1));

            Assert.Equal(new[] { first, _http.root + "star.bundle" }, loaded);
            Assert.Equal(2, queue.DownloadedCount);
            Assert.Equal(1, queue.FailedCount);
            Assert.Equal(1f, queue.Progress);
            // Once the queue is done, Current holds an empty key.
            Assert.Equal("", queue.Current.Key);

            var empty = new ExternalResourcesLoadingQueue { queueCallback = () => finished++ };
            // An empty queue reports completion immediately, so finished is 2 without any waiting.
            empty.StartDownload();
            Assert.Equal(2, finished);
        }

        [Fact]
        public void TheLoadingQueue_CountsACachedFirstBundle_InItsProgress()
        {
            var cached = FileUrl("cached.bundle", StarBundle);
            ExternalResource kept = null;
            // This load keeps the bundle in the cache, so the queue's first entry is served from
            // the cache yet still counts toward progress.
            ResourcesCache.LoadBundle(cached, r => kept = r, 0, false, true, true, null);
            Assert.True(Until(() => kept != null));
            var queue = new ExternalResourcesLoadingQueue();
            var progress = new List<float>();
            queue.elementCallback = r => progress.Add(queue.Progress);
            queue.Enqueue(cached);
            queue.Enqueue(FileUrl("b.bundle", StarBundle));
            queue.Enqueue(FileUrl("c.bundle", StarBundle));

            queue.StartDownload();
            Assert.True(Until(() => progress.Count == 3));
            // Each callback sees progress after its own entry: 1/3, 2/3, then 1.
            Assert.Equal(new[] { 1f / 3, 2f / 3, 1f }, progress);
        }

        [Fact]
        public void AnExternalResource_GivesItsAssetsByNameAndType()
        {
            var resource = LoadStar(false);

            var star = resource.GetAsset<Texture2D>("Star");
            Assert.Equal(16, star.width);
            Assert.Same(star, resource.GetAsset("Star"));
            // Lookup matches both name and type, so "Star" as a TextAsset gives null.
            Assert.Null(resource.GetAsset<TextAsset>("Star"));
            Assert.Equal("Star", resource.mainAsset.name);
            Assert.Equal(new[] { "Star", "readme" }, resource.GetAllAssets().Select(a => a.name));
            Assert.Null(resource.GetAsset("Nothing"));

            // Missing names fall back instead of failing: an empty GameObject, and a material with
            // the Diffuse shader plus a logged warning.
            Assert.NotNull(resource.LoadPrefabOrCreateEmptyGameObject("Missing"));
            Assert.Equal("Diffuse", resource.LoadMaterialSafely("Missing").shader.name);
            Assert.Contains(logs, l => l.StartsWith("Warning: Material Missing"));
        }

        [Fact]
        public void DecompressAllAssets_LoadsEveryAssetBeforeTheCallback()
        {
            var resource = LoadStar(true);
            Assert.Equal(2, resource.GetAllAssets().Count());
            // With decompression every asset is loaded before the callback, so the readme text is
            // already readable.
            Assert.Equal("hello", resource.GetAllAssets<TextAsset>().Single().text);
        }

        [Fact]
        public void ResourcesCache_SharesDownloads_KeepsInCache_AndRemovesCallbacks()
        {
            var url = _http.root + "picture.png";
            var got = new List<string>();
            LoadWWWCallback first = w => got.Add("first");
            LoadWWWCallback second = w => got.Add("second");
            ErrorCallback onError = (u, e) => got.Add("error");
            ResourcesCache.LoadWWW(url, first, onError, true);
            ResourcesCache.LoadWWW(url, second, onError, false);
            ResourcesCache.LoadWWW(url, w => got.Add("third"), onError, false);
            // The second callback is removed before the download ends, so only "first" and "third"
            // run, from a single request to the server.
            ResourcesCache.RemoveCallback(url, second, onError);
            Assert.True(Until(() => got.Count == 2));
            Assert.Equal(new[] { "first", "third" }, got);
            Assert.Equal(1, _http.Hits("/picture.png"));

            WWW cached = null;
            ResourcesCache.LoadWWW(url, w => cached = w, onError, false);
            // A cached URL is answered synchronously: cached is set without waiting and the server
            // is not hit again.
            Assert.Equal(64, cached.texture.width);
            Assert.Equal(1, _http.Hits("/picture.png"));

            string error = null;
            ResourcesCache.LoadWWW(_http.root + "none.png", w => got.Add("loaded"), (u, e) => error = u + " " + e, true);
            Assert.True(Until(() => error != null));
            // A failed load passes the URL and an error beginning with the HTTP status to the
            // error callback.
            Assert.StartsWith(_http.root + "none.png 404", error);
        }

        static ImageWWW NewImage()
        {
            return new GameObject("image").AddComponent<ImageWWW>();
        }

        [Fact]
        public void ImageWWW_ShowsTheSpinnerWhileLoading_ThenThePicture()
        {
            var image = NewImage();
            image.Image.type = Image.Type.Sliced;
            image.imageURL = _http.root + "slow/picture.png";
            // Until the slow picture is served, the image shows the loading sprite in Filled mode.
            Assert.Equal("LoadingIcon", image.Image.sprite.name);
            Assert.Equal(Image.Type.Filled, image.Image.type);

            _http.Release();
            Assert.True(Until(() => image.Image.sprite != null && image.Image.sprite.name != "LoadingIcon"));
            Assert.Equal(new Rect(0, 0, 64, 32), image.Image.sprite.rect);
            // After loading, the sprite covers the whole 64x32 picture and the image goes back to
            // the Sliced type it had before.
            Assert.Equal(Image.Type.Sliced, image.Image.type);

            var second = NewImage();
            second.imageURL = _http.root + "pending.png";
            // Replacing the pending URL makes the image take the already cached sprite, with no
            // second request, and its own Simple type stays.
            second.imageURL = _http.root + "slow/picture.png";
            Assert.Same(image.Image.sprite, second.Image.sprite);
            Assert.Equal(Image.Type.Simple, second.Image.type);
            Assert.Equal(1, _http.Hits("/slow/picture.png"));

            second.imageURL = "";
            Assert.Null(second.Image.sprite);
            second.Image.fillMethod = Image.FillMethod.Horizontal;
            second.imageURL = _http.root + "broken.png";
            // A failed download leaves no sprite and restores the type and fill method set before
            // the request.
            Assert.True(Until(() => second.Image.sprite == null));
            Assert.Equal(1, _http.Hits("/broken.png"));
            Assert.Equal(Image.Type.Simple, second.Image.type);
            Assert.Equal(Image.FillMethod.Horizontal, second.Image.fillMethod);
        }

        [Fact]
        public void ImageWWW_DestroyedMidDownload_RemovesItsCallbacks()
        {
            var image = NewImage();
            var hidden = NewImage();
            var url = _http.root + "slow/picture.png";
            image.imageURL = url;
            hidden.gameObject.SetActive(false);
            hidden.imageURL = url;
            WWW done = null;
            ResourcesCache.LoadWWW(url, w => done = w, null, false);
            Object.Destroy(image.gameObject);
            Object.Destroy(hidden.gameObject);
            // One frame lets the destruction take place before the download completes.
            Frames(1);

            _http.Release();
            Assert.True(Until(() => done != null));
            Assert.Null(image.Image.sprite);
            // The download still reaches the other caller, but neither destroyed image receives a
            // sprite, including the one that was inactive when it asked.
            Assert.Null(hidden.Image.sprite);
        }
    }
}
