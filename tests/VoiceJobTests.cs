using System;
using System.IO;
using System.Linq;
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
    /// Voice recording: as a lesson's web page asks for it (the microphone, silence, records for the
    /// time the frames take, and the clip is posted as WAV to the recognition address the page names,
    /// the server stand-in answering from tests/data/voice), and from the start as the course
    /// player's speaking question records, plays back and uploads a clip (tests/data/speaking).
    /// </summary>
    public class VoiceJobTests
    {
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
            using (var server = new StandInServer(Path.Combine(AppRun.Root, "tests", "data", "voice"), AppRun.FreePort(), log))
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

        [Fact]
        public void ASpeakingQuestionRecordsAClipPlaysItBackAndUploadsItWithTheAnswer()
        {
            const string Audio = "PopupSpeaking.Morton/PopupSpeaking/audio";
            using (var app = new AppRun("player-questions"))
            {
                AppRun.Copy(Path.Combine(AppRun.Root, "tests", "data", "speaking"), app.Data);
                app.Start();
                app.SignIn();
                app.Do("click HomepageView.Universal/root/contentList/n0/recommend/btnStart");
                app.WaitFor("txtStem [GRichTextField] \"Say hello to the robot.\"", 90);

                app.Do("click " + Audio + "/btnRecord/btnRecord");
                app.WaitForOutput("[Recording] StartRecording 0 5500 STREAM_TYPE_AUDIO", 30);
                Thread.Sleep(2000);
                app.Do("click " + Audio + "/btnRecord/comEndRecord");
                // The clip is loaded for playing back.
                app.WaitForOutput("GetAudioClip Success file://", 30);
                string stopped = app.Output.Split('\n').First(l => l.StartsWith("[Log] [Recording] StopRecording "));
                float seconds = float.Parse(stopped.Substring(stopped.LastIndexOf(' ') + 1), System.Globalization.CultureInfo.InvariantCulture);
                Assert.InRange(seconds, 2f, 5.5f);
                app.Do("click " + Audio + "/btnPlay");

                // Submitted: the clip (16 kHz 16-bit silence after the WAV header) is put in storage
                // and the answer names it.
                app.Do("click " + Audio + "/btnSubmit");
                string put = app.WaitForRequest("PUT works.oss.example /appUploads/10001/ <");
                int bytes = int.Parse(put.Substring(put.LastIndexOf('<') + 1).Split(' ')[0]);
                Assert.InRange(bytes, 44 + (int)(seconds * 16000) * 2 - 3200, 44 + (int)(seconds * 16000) * 2 + 3200);
                app.WaitForRequest("\\\"audio\\\":{\\\"url\\\":\\\"https://works.example/appUploads/10001/\\\"");
            }
        }
    }
}
