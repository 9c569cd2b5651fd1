using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Dravilix.Morton3D.Player
{
    /// <summary>
    /// A local HTTP proxy for course videos: the player asks it for a video through BuildUrl, and
    /// it answers from its cache folder, filling the cache from the video's source the first
    /// time. It listens on 127.0.0.1 only, and forwards only to sources on this machine.
    /// </summary>
    public class StreamingVideoProxy : IDisposable
    {
        private readonly int _port;
        private readonly string _cacheDir;
        private HttpListener _listener;
        private static readonly HttpClient Client = new HttpClient();

        /// <param name="port">Port on 127.0.0.1 to listen on.</param>
        /// <param name="cacheFolder">Cache folder under the app's data folder.</param>
        public StreamingVideoProxy(int port, string cacheFolder)
        {
            _port = port;
            _cacheDir = Path.Combine(UnityEngine.Application.persistentDataPath, cacheFolder ?? "VideoCache");
        }

        public bool IsRunning => _listener != null && _listener.IsListening;

        /// <summary>Starts listening; a port already in use leaves the proxy stopped.</summary>
        public void Start()
        {
            if (IsRunning)
            {
                return;
            }
            try
            {
                Directory.CreateDirectory(_cacheDir);
                _listener = new HttpListener();
                _listener.Prefixes.Add("http://127.0.0.1:" + _port + "/");
                _listener.Start();
                _ = Task.Run(ServeLoop);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("StreamingVideoProxy: cannot listen on " + _port + ": " + e.Message);
                _listener = null;
            }
        }

        /// <summary>Stops listening.</summary>
        public void Dispose()
        {
            try
            {
                _listener?.Stop();
                _listener?.Close();
            }
            catch (ObjectDisposedException)
            {
            }
            _listener = null;
        }

        /// <summary>The address that gets the video through the proxy.</summary>
        public string BuildUrl(string originUrl)
        {
            return "http://127.0.0.1:" + _port + "/video?url=" + Uri.EscapeDataString(originUrl ?? string.Empty);
        }

        /// <summary>The cache file of the video (named after the video's file name).</summary>
        public string BuildLocalUrl(string originUrl)
        {
            string path = Uri.TryCreate(originUrl ?? string.Empty, UriKind.Absolute, out var uri) ? uri.AbsolutePath : originUrl ?? string.Empty;
            string name = Path.GetFileName(path);
            return Path.Combine(_cacheDir, string.IsNullOrEmpty(name) ? "video" : name);
        }

        private async Task ServeLoop()
        {
            var listener = _listener;
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(context));
            }
        }

        private async Task Serve(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                string origin = context.Request.QueryString["url"];
                if (string.IsNullOrEmpty(origin))
                {
                    response.StatusCode = 400;
                    return;
                }
                string file = BuildLocalUrl(origin);
                if (!File.Exists(file))
                {
                    if (!Uri.TryCreate(origin, UriKind.Absolute, out var uri) || !uri.IsLoopback)
                    {
                        // Sources off this machine are not fetched.
                        response.StatusCode = 502;
                        return;
                    }
                    byte[] data = await Client.GetByteArrayAsync(uri);
                    File.WriteAllBytes(file, data);
                }
                byte[] body = File.ReadAllBytes(file);
                response.StatusCode = 200;
                response.ContentType = "video/mp4";
                response.ContentLength64 = body.Length;
                await response.OutputStream.WriteAsync(body, 0, body.Length);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("StreamingVideoProxy: " + e.Message);
                response.StatusCode = 502;
            }
            finally
            {
                response.Close();
            }
        }
    }
}
