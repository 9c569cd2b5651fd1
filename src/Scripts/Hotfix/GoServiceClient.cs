using System;
using System.IO;
using System.Net.Http;
using UnityEngine;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class GoServiceClient
    {
        private readonly string exePath;
        private readonly string portFileName;

        public int Port => port;
        public bool IsReady => port > 0;

        private int port = -1;

        public GoServiceClient(
            string exePath,
            string portFileName = "port.txt")
        {
            this.exePath = exePath;
            this.portFileName = portFileName;
        }

        /// <summary>
        /// The timeout is split evenly between the two waits: the default 10000 gives 5000 ms to
        /// find the port and 5000 ms to get a ping. If a port is already known, it returns true at
        /// once without launching.
        /// </summary>
        public async FSTask<bool> StartAndWaitReady(int timeoutMs = 10000)
        {
            if (IsReady)
                return true;

            // Backslashes become forward slashes for the file URL. OpenURL passes the path to the
            // OS, so no process handle is kept here.
            string url = "file:///" + exePath.Replace("\\", "/");
            UnityEngine.Application.OpenURL(url);

            port = await WaitPort(timeoutMs / 2);

            if (port <= 0)
            {
                Debug.LogError("获取端口失败");
                return false;
            }

            bool ok = await WaitHttpReady(timeoutMs / 2);

            if (!ok)
            {
                Debug.LogError("服务未 ready");
                return false;
            }

            return true;
        }

        /// <summary>
        /// A failed shutdown request is ignored, and the port is reset either way.
        /// </summary>
        public async FSTask Stop()
        {
            if (!IsReady)
                return;

            try
            {
                await http.PostAsync(
                    $"http://127.0.0.1:{port}/shutdown",
                    null);
            }
            catch
            {
            }

            port = -1;
        }

        /// <summary>
        /// elapsed counts only the delays, so a 5000 ms budget means at most 25 checks of the file,
        /// 200 ms apart. A file that can't be read yet, or text that doesn't parse, is simply
        /// retried. Surrounding whitespace such as a trailing newline still parses. A parsed zero
        /// or negative number is returned, and the caller treats it as failure.
        /// </summary>
        private async FSTask<int> WaitPort(int timeoutMs)
        {
            string dir =
                Path.GetDirectoryName(exePath);

            string portPath =
                Path.Combine(dir, portFileName);

            int elapsed = 0;

            while (elapsed < timeoutMs)
            {
                if (File.Exists(portPath))
                {
                    try
                    {
                        string text =
                            File.ReadAllText(portPath);

                        if (int.TryParse(
                                text,
                                out int value))
                        {
                            return value;
                        }
                    }
                    catch
                    {
                    }
                }

                await FSTask.Delay(200);
                elapsed += 200;
            }

            return -1;
        }

        /// <summary>
        /// Connection errors while the service is still starting are swallowed and retried every
        /// 300 ms. The first success status ends the wait.
        /// </summary>
        private async FSTask<bool> WaitHttpReady(int timeoutMs)
        {
            int elapsed = 0;

            while (elapsed < timeoutMs)
            {
                try
                {
                    HttpResponseMessage resp =
                        await http.GetAsync(
                            $"http://127.0.0.1:{port}/ping");

                    if (resp.IsSuccessStatusCode)
                        return true;
                }
                catch
                {
                }

                await FSTask.Delay(300);
                elapsed += 300;
            }

            return false;
        }

        /// <summary>
        /// One HttpClient is shared by every instance for both the ping and shutdown requests.
        /// </summary>
        private static readonly
            HttpClient http =
            new HttpClient();
    }
}
