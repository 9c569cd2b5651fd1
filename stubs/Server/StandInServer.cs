// Stand-in for all the app's servers (HTTP API, CDN, cloud storage, IM, live rooms, the C++ judge):
// none of them is here. It knows none of their logic: an HTTP request is answered with the file at
// its path under the data folder (<path>, else <path>.json; 404 and an empty body when neither
// exists; query and host play no part), and a WebSocket at a path is sent the lines of
// <path>.ws, one message a line, each when its line says: a plain line at once, "after <s> <message>"
// <s> seconds after the line before, "on <text> <message>" once the app next sends a request or a
// socket message holding <text> (the two may follow one another: "on <text> after <s> <message>"),
// "every <s> <message>" every <s> seconds from then on, beside the lines after it. Every request
// and every message received is written, one line, to the console and to the requests log. It
// listens on 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Server
{
    /// <summary>Serves the files of a data folder as the app's servers' answers, and logs what the app sends.</summary>
    public sealed class StandInServer : IDisposable
    {
        /// <summary>The header in which the app's network stand-ins name the host a request was meant for.</summary>
        public const string OriginalHostHeader = "X-Original-Host";

        private readonly string data;
        private readonly string logFile;
        private readonly HttpListener listener = new HttpListener();
        private readonly object logLock = new object();

        /// <summary>Each line logged, for the socket lines that wait for what the app sends.</summary>
        private event Action<string> Logged;

        public StandInServer(string dataFolder, int port, string logFile)
        {
            data = Path.GetFullPath(dataFolder);
            this.logFile = logFile;
            Port = port;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public int Port { get; private set; }

        /// <summary>The address that HOTFIX_SERVER names for the app.</summary>
        public string Url
        {
            get { return "http://127.0.0.1:" + Port; }
        }

        public void Start()
        {
            listener.Start();
            Task.Run(Accept);
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task Accept()
        {
            while (listener.IsListening)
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
            HttpListenerRequest request = context.Request;
            string host = request.Headers[OriginalHostHeader] ?? request.UserHostName;
            string path = Uri.UnescapeDataString(request.Url.AbsolutePath);
            try
            {
                if (request.IsWebSocketRequest)
                {
                    await ServeSocket(context, host, path);
                    return;
                }
                byte[] body;
                using (MemoryStream read = new MemoryStream())
                {
                    await request.InputStream.CopyToAsync(read);
                    body = read.ToArray();
                }
                Log(request.HttpMethod, host, request.Url.PathAndQuery, body);
                string file = Find(path, ".json");
                HttpListenerResponse response = context.Response;
                string upload = file == null && request.HttpMethod == "PUT" && Path.HasExtension(path) ? Local(path) : null;
                if (upload != null)
                {
                    // A storage upload (a named object): kept at its path, as a bucket keeps it.
                    Directory.CreateDirectory(Path.GetDirectoryName(upload));
                    File.WriteAllBytes(upload, body);
                }
                else if (file == null)
                {
                    response.StatusCode = 404;
                }
                else
                {
                    byte[] answer = File.ReadAllBytes(file);
                    response.ContentType = ContentType(file);
                    response.ContentLength64 = answer.Length;
                    if (request.HttpMethod != "HEAD")
                    {
                        await response.OutputStream.WriteAsync(answer, 0, answer.Length);
                    }
                }
                response.Close();
            }
            catch (Exception e)
            {
                Log("ERROR", host, path, Encoding.UTF8.GetBytes(e.Message));
                context.Response.Abort();
            }
        }

        private async Task ServeSocket(HttpListenerContext context, string host, string path)
        {
            Log("WS", host, context.Request.Url.PathAndQuery, new byte[0]);
            string file = Find(path, ".ws");
            if (file == null || !file.EndsWith(".ws", StringComparison.Ordinal))
            {
                context.Response.StatusCode = 404;
                context.Response.Close();
                return;
            }
            WebSocket socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
            SemaphoreSlim sending = new SemaphoreSlim(1);
            CancellationTokenSource closed = new CancellationTokenSource();
            _ = Play(socket, File.ReadAllLines(file), sending, closed.Token);
            byte[] buffer = new byte[64 * 1024];
            MemoryStream message = new MemoryStream();
            while (socket.State == WebSocketState.Open)
            {
                WebSocketReceiveResult received = await socket.ReceiveAsync(buffer, CancellationToken.None);
                if (received.MessageType == WebSocketMessageType.Close)
                {
                    closed.Cancel();
                    await sending.WaitAsync();
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                    break;
                }
                message.Write(buffer, 0, received.Count);
                if (received.EndOfMessage)
                {
                    Log("WS>", host, path, message.ToArray());
                    message.SetLength(0);
                }
            }
        }

        /// <summary>Sends the lines of a .ws file, each when its line says (see the top of this file), until the socket closes.</summary>
        private async Task Play(WebSocket socket, IEnumerable<string> lines, SemaphoreSlim sending, CancellationToken closed)
        {
            try
            {
                foreach (string line in lines)
                {
                    string message = line;
                    string[] words = message.Split(' ', 3);
                    while (words.Length == 3 && (words[0] == "after" || words[0] == "on"))
                    {
                        if (words[0] == "after")
                        {
                            await Task.Delay(TimeSpan.FromSeconds(double.Parse(words[1], CultureInfo.InvariantCulture)), closed);
                        }
                        else
                        {
                            await Next(words[1], closed);
                        }
                        message = words[2];
                        words = message.Split(' ', 3);
                    }
                    if (words.Length == 3 && words[0] == "every")
                    {
                        _ = Play(socket, Enumerable.Repeat("after " + words[1] + " " + words[2], int.MaxValue), sending, closed);
                    }
                    else if (message.Length > 0)
                    {
                        await sending.WaitAsync(closed);
                        try
                        {
                            await socket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, CancellationToken.None);
                        }
                        finally
                        {
                            sending.Release();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The socket closed or broke: the rest of its lines is not sent.
            }
        }

        /// <summary>Ends when the server next logs a line (a request or a socket message from the app) holding <paramref name="text"/>.</summary>
        private async Task Next(string text, CancellationToken closed)
        {
            TaskCompletionSource<bool> seen = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Action<string> look = line =>
            {
                if (line.Contains(text, StringComparison.Ordinal))
                {
                    seen.TrySetResult(true);
                }
            };
            Logged += look;
            try
            {
                using (closed.Register(() => seen.TrySetCanceled()))
                {
                    await seen.Task;
                }
            }
            finally
            {
                Logged -= look;
            }
        }

        /// <summary>The content type of a served file, by its extension.</summary>
        private static string ContentType(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".json": return "application/json";
                case ".mp4": return "video/mp4";
                case ".png": return "image/png";
                case ".jpg": case ".jpeg": return "image/jpeg";
                case ".html": return "text/html";
                default: return "application/octet-stream";
            }
        }

        /// <summary>The file of <paramref name="path"/> under the data folder; null outside it.</summary>
        private string Local(string path)
        {
            string local = Path.GetFullPath(Path.Combine(data, path.TrimStart('/')));
            return local.StartsWith(data, StringComparison.Ordinal) ? local : null;
        }

        /// <summary>The file that answers <paramref name="path"/>: of that name, else with <paramref name="extension"/> added; null if neither.</summary>
        private string Find(string path, string extension)
        {
            string local = Local(path);
            if (local == null)
            {
                return null;
            }
            if (File.Exists(local) && extension != ".ws")
            {
                return local;
            }
            return File.Exists(local + extension) ? local + extension : null;
        }

        private void Log(string method, string host, string pathAndQuery, byte[] body)
        {
            string text = Array.IndexOf(body, (byte)0) >= 0 ? "<" + body.Length + " bytes>" : Encoding.UTF8.GetString(body);
            string line = method + " " + host + " " + pathAndQuery + " " + text.Replace("\r", "\\r").Replace("\n", "\\n");
            lock (logLock)
            {
                Console.WriteLine(line);
                File.AppendAllText(logFile, line + Environment.NewLine);
            }
            Logged?.Invoke(line);
        }
    }
}
