using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// The local web server that the embedded browser loads the code IDEs' web pages from. It
/// listens on 127.0.0.1 on a free port and serves the files of the web code named by
/// ServerPath, which the IDE screens unpack to persistentDataPath/ServerPath.
/// </summary>
public class PythonWebServer : MonoBehaviour
{
    private static PythonWebServer _instance;
    private HttpListener _listener;

    /// <summary>Web code served now (the folder under persistentDataPath), e.g. "CppWeb".</summary>
    public static string ServerPath { get; set; } = string.Empty;

    /// <summary>Raised with the new port when the server starts on another port.</summary>
    public static event Action<int> ServerPortChanged;

    public static PythonWebServer Instance
    {
        get
        {
            if (_instance == null)
            {
                var go = new GameObject("PythonWebServer");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<PythonWebServer>();
                _instance.StartServer();
            }
            return _instance;
        }
    }

    public int Port { get; private set; }

    public bool IsRunning => _listener != null && _listener.IsListening;

    /// <summary>Base URL of the served web code, ending in "/".</summary>
    public static string GetHttpUrl()
    {
        return "http://127.0.0.1:" + Instance.Port + "/";
    }

    /// <summary>Stops the server and starts it again (on a new port if the old one is taken).</summary>
    public static void RestartPythonServer()
    {
        Instance.StopServer();
        Instance.StartServer();
    }

    private void StartServer()
    {
        int oldPort = Port;
        int port = oldPort > 0 ? oldPort : FreePort();
        try
        {
            _listener = Listen(port);
        }
        catch (HttpListenerException)
        {
            port = FreePort();
            _listener = Listen(port);
        }
        Port = port;
        _ = Task.Run(ServeLoop);
        if (oldPort != port)
        {
            ServerPortChanged?.Invoke(port);
        }
    }

    private static HttpListener Listen(int port)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        return listener;
    }

    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private void StopServer()
    {
        if (_listener != null)
        {
            try
            {
                _listener.Stop();
                _listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
            _listener = null;
        }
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
            Serve(context);
        }
    }

    /// <summary>The file of the served web code that a URL path names, or null.</summary>
    private static string FileFor(string urlPath)
    {
        string root = Path.GetFullPath(Path.Combine(UnityEngine.Application.persistentDataPath, ServerPath ?? string.Empty));
        string relative = Uri.UnescapeDataString(urlPath ?? "/").TrimStart('/');
        if (relative.Length == 0)
        {
            relative = "index.html";
        }
        string file = Path.GetFullPath(Path.Combine(root, relative));
        return file.StartsWith(root, StringComparison.Ordinal) && File.Exists(file) ? file : null;
    }

    private static void Serve(HttpListenerContext context)
    {
        var response = context.Response;
        try
        {
            string file = FileFor(context.Request.Url.AbsolutePath);
            if (file == null)
            {
                response.StatusCode = 404;
            }
            else
            {
                byte[] body = File.ReadAllBytes(file);
                response.StatusCode = 200;
                response.ContentType = ContentType(file);
                response.AddHeader("Access-Control-Allow-Origin", "*");
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("PythonWebServer: " + e.Message);
            response.StatusCode = 500;
        }
        finally
        {
            response.Close();
        }
    }

    private static string ContentType(string file)
    {
        switch (Path.GetExtension(file).ToLowerInvariant())
        {
            case ".html": case ".htm": return "text/html; charset=utf-8";
            case ".js": case ".mjs": return "application/javascript";
            case ".css": return "text/css";
            case ".json": case ".map": return "application/json";
            case ".svg": return "image/svg+xml";
            case ".png": return "image/png";
            case ".jpg": case ".jpeg": return "image/jpeg";
            case ".gif": return "image/gif";
            case ".wasm": return "application/wasm";
            case ".woff": return "font/woff";
            case ".woff2": return "font/woff2";
            case ".ttf": return "font/ttf";
            case ".mp3": return "audio/mpeg";
            case ".txt": case ".py": case ".cpp": case ".h": return "text/plain; charset=utf-8";
            default: return "application/octet-stream";
        }
    }

    /// <summary>
    /// Self-test: checks, one a frame, that every file of the served web code can be served, and
    /// logs the ones that cannot.
    /// </summary>
    public IEnumerator TestRequestAllStaticFiles()
    {
        string root = Path.Combine(UnityEngine.Application.persistentDataPath, ServerPath ?? string.Empty);
        if (!Directory.Exists(root))
        {
            Debug.LogWarning("PythonWebServer test: no web code at " + root);
            yield break;
        }
        int failed = 0;
        string[] files = Directory.GetFiles(root, "*", SearchOption.AllDirectories);
        foreach (string path in files)
        {
            string relative = Path.GetRelativePath(root, path).Replace('\\', '/');
            if (FileFor("/" + relative) == null)
            {
                failed++;
                Debug.LogWarning("PythonWebServer test: not served: " + relative);
            }
            yield return null;
        }
        Debug.Log("PythonWebServer test: " + (files.Length - failed) + "/" + files.Length + " files served");
    }

    /// <summary>
    /// Sends a native mouse click to the browser window at the given screen point (desktop
    /// players only); there is no native window here, so nothing is sent.
    /// </summary>
    public void SimulateMouseClick(int x, int y)
    {
    }

    /// <summary>Sends a native key event to the browser window; there is no native window here.</summary>
    public void KeyEvent()
    {
    }

    private void OnDestroy()
    {
        StopServer();
        if (_instance == this)
        {
            _instance = null;
        }
    }
}
