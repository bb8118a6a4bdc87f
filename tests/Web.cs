/*
 * Runs an in-process HTTP server on a free loopback port that answers each request from the files
 * dictionary, or with 404, and counts hits per path before answering. Requests under /slow/ block
 * on a shared gate until Release or Dispose sets it, or until five seconds pass, so tests can hold
 * responses in flight. Png and Bundle build byte payloads that tests place in files.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Tests
{
    /// <summary>Serves files from memory on the loopback and counts the requests; paths under /slow/ wait for Release.</summary>
    public sealed class LocalHttp : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly ManualResetEventSlim _gate = new ManualResetEventSlim(false);
        public readonly ConcurrentDictionary<string, byte[]> files = new ConcurrentDictionary<string, byte[]>();
        public readonly ConcurrentDictionary<string, int> hits = new ConcurrentDictionary<string, int>();
        public readonly string root;

        public LocalHttp()
        {
            // Port 0 makes the OS pick a free port; it is read, then released so HttpListener can
            // bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            root = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(root);
            _listener.Start();
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // Any exception, such as the one raised after Dispose closes the listener, ends
                // the accept loop.
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                // Each request gets its own task, so one held on the gate does not stop the loop
                // from accepting others.
                _ = Task.Run(() =>
                {
                    var path = context.Request.Url.AbsolutePath;
                    // The hit is counted before any waiting, so a test can see a slow request as
                    // arrived while it is still held.
                    hits.AddOrUpdate(path, 1, (p, n) => n + 1);
                    // The gate is manual-reset: once set, every later slow request passes at once,
                    // and a timed-out wait still answers normally.
                    if (path.StartsWith("/slow/")) _gate.Wait(5000);
                    if (files.TryGetValue(path, out var bytes))
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    else
                        context.Response.StatusCode = 404;
                    context.Response.Close();
                });
            }
        }

        public void Release() { _gate.Set(); }
        /// <summary>
        /// A path never requested reports 0.
        /// </summary>
        public int Hits(string path) { return hits.TryGetValue(path, out var n) ? n : 0; }

        public void Dispose()
        {
            // Setting the gate first lets held slow handlers finish instead of waiting out their
            // timeout.
            _gate.Set();
            _listener.Close();
        }

        /// <summary>A PNG header of the given size, which is what the textures read.</summary>
        public static byte[] Png(int width, int height)
        {
            // 33 bytes: the fixed 16-byte prefix, then width at offset 16 and height at offset 20
            // as big-endian 32-bit ints; the last nine bytes stay zero.
            var png = new byte[33];
            new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82 }.CopyTo(png, 0);
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder(width)).CopyTo(png, 16);
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder(height)).CopyTo(png, 20);
            return png;
        }

        /// <summary>An asset bundle: a zip archive of the given entries.</summary>
        public static byte[] Bundle(params (string path, byte[] data)[] entries)
        {
            var memory = new MemoryStream();
            // leaveOpen keeps memory usable after the archive is disposed, which writes the zip
            // directory, so ToArray must come after the using ends.
            using (var zip = new ZipArchive(memory, ZipArchiveMode.Create, true))
                foreach (var entry in entries)
                    using (var stream = zip.CreateEntry(entry.path).Open())
                        stream.Write(entry.data, 0, entry.data.Length);
            return memory.ToArray();
        }
    }
}
