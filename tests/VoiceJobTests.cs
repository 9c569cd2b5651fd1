using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using FairyGUI;
using LitJson;
using Scripts.Hotfix;
using Server;
using UnityEngine;
using VeryFS.Framework.Runtime;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// Voice recording as a lesson's web page asks for it: the microphone (silence) records for the
    /// time the frames take, and the clip is posted as WAV to the recognition address the page names
    /// (the server stand-in, answering from tests/data/voice).
    /// </summary>
    public class VoiceJobTests
    {
        private static string Root()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Hotfix.sln")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            return root;
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string Result(EmbeddedBrowser browser, string name)
        {
            string script = browser.EvaluatedScripts.LastOrDefault(s => s.Contains("\"" + name + "\""));
            if (script == null)
            {
                return null;
            }
            string base64 = script.Split('"')[3];
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }

        [Fact]
        public void AClipIsRecordedForTheTimeAskedAndPostedAsWavToTheRecognitionAddress()
        {
            string log = Path.GetTempFileName();
            using (var server = new StandInServer(Path.Combine(Root(), "tests", "data", "voice"), FreePort(), log))
            {
                server.Start();
                TestApp.Register();
                EmbeddedBrowser browser = EmbeddedBrowser.Create("https://h5.example/aigc/speak.html", new GImage());

                // Presses are taken 1.5 s apart (the app's clock starts with the process).
                while (Time.realtimeSinceStartup < 1.6f)
                {
                    Thread.Sleep(50);
                }
                H5MicrophoneRecordHelper.StartRecord(browser, JsonMapper.ToObject("{\"record\": true, \"second\": 10, \"frequency\": 16000}"));
                JsonData started = JsonMapper.ToObject(Result(browser, "startRecordResult"));
                Assert.Equal(0, (int)(double)started["errCode"]);
                Assert.Equal("录音开始", (string)started["msg"]);
                // A second press at once is too soon.
                H5MicrophoneRecordHelper.StartRecord(browser, JsonMapper.ToObject("{\"record\": true}"));
                Assert.Equal(1006, (int)(double)JsonMapper.ToObject(Result(browser, "startRecordResult"))["errCode"]);

                for (int i = 0; i < 60; i++)
                {
                    EngineLoop.Tick(1f / 30f);
                }
                string postUrl = Convert.ToBase64String(Encoding.UTF8.GetBytes(server.Url + "/asr/recognize"));
                H5MicrophoneRecordHelper.StopRecord(browser, JsonMapper.ToObject("{\"record\": true, \"needRecognize\": true, \"url\": \"" + postUrl + "\"}"));
                DateTime end = DateTime.UtcNow.AddSeconds(20);
                while (Result(browser, "stopRecordResult") == null && DateTime.UtcNow < end)
                {
                    EngineLoop.Tick(1f / 30f);
                    Thread.Sleep(20);
                }

                Assert.Equal("{\"code\": 0, \"text\": \"\", \"duration\": 2}", Result(browser, "stopRecordResult").Trim());
                string posted = File.ReadAllLines(log).Single(l => l.Contains(" /asr/recognize "));
                Assert.StartsWith("POST ", posted);
                // Two seconds of 16 kHz 16-bit mono after the 44-byte WAV header.
                int bytes = int.Parse(posted.Substring(posted.LastIndexOf('<') + 1).Split(' ')[0]);
                Assert.InRange(bytes, 44 + 2 * 16000 * 2 - 4000, 44 + 2 * 16000 * 2 + 4000);
            }
            File.Delete(log);
        }
    }
}
