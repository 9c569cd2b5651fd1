using System;
using System.Collections.Generic;
using LitJson;
using SensorsAnalytics;
using Storage;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix.Proxies
{
    /// <summary>
    /// What the code IDEs (C++, Python) ask of the learning proxy: the API host's reachability,
    /// their project and draft downloads, the class-enter track and the questions' snapshots.
    /// </summary>
    public partial class MortonLearningProxy
    {
        /// <summary>The snapshot (thumbnail) of each question, by question id.</summary>
        private readonly Dictionary<int, TextureAsset> _questionSnapshots = new Dictionary<int, TextureAsset>();

        /// <summary>Asks the API host once (the answer is not read), so a failing network shows and is logged.</summary>
        public async FSTask ping()
        {
            await HttpRequest.Instance.SendRequest(WebAPI.Instance.strHost + "/ping", (JsonData)null, "GET", true);
        }

        /// <summary>
        /// Downloads a project draft (a zip); completes with its bytes, or null when it could not
        /// be had (<paramref name="failCallback"/> is told why). <paramref name="progressCallback"/>
        /// is told when the download is done.
        /// </summary>
        public async FSTask<byte[]> GetProjectDraftByUrl(string url, Action<string> progressCallback, Action<string> failCallback)
        {
            if (string.IsNullOrEmpty(url))
            {
                failCallback?.Invoke("no url");
                return null;
            }
            HttpRequest.RequestData data = await HttpRequest.Instance.AsyncRequest(url);
            byte[] bytes = data.request != null && data.request.downloadHandler != null ? data.request.downloadHandler.data : null;
            if (data.response == null || bytes == null)
            {
                failCallback?.Invoke(data.request != null ? data.request.error : "no answer");
                return null;
            }
            progressCallback?.Invoke("1");
            return bytes;
        }

        /// <summary>
        /// Asks the code IDE's project (by project id, or by the homework it belongs to);
        /// completes with the answer's "data", or null when the request failed.
        /// </summary>
        public async FSTask<JsonData> HttpSentGetProject(string projectId, string homeworkId)
        {
            JsonData body = new JsonData();
            body["projectId"] = projectId ?? string.Empty;
            body["homeworkId"] = homeworkId ?? string.Empty;
            body["userId"] = AppProxyHandle.UserId;
            string url = WebAPI.Instance.strHost + "/learning-business-gateway/v1/codeIde/project";
            string response = await HttpRequest.Instance.SendRequest(url, body, "POST", true);
            if (string.IsNullOrEmpty(response))
            {
                return null;
            }
            try
            {
                JsonData answer = JsonMapper.ToObject(response);
                return answer != null && answer.IsObject && answer.ReadInt("code", -1) == 0 && answer.ContainsKey("data") ? answer["data"] : null;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// Keeps <paramref name="asset"/> as the snapshot of the current question (the one it
        /// replaces is disposed); nothing is kept without a current question.
        /// </summary>
        public void SaveQuestionSnapshot(TextureAsset asset)
        {
            int questionId = CourseProxy != null && CourseProxy.CurQuestion != null ? CourseProxy.CurQuestion.id : -1;
            if (questionId < 0 || asset == null)
            {
                return;
            }
            TextureAsset old;
            if (_questionSnapshots.TryGetValue(questionId, out old) && !ReferenceEquals(old, asset))
            {
                old.Dispose();
            }
            _questionSnapshots[questionId] = asset;
        }

        /// <summary>The shared click sound of buttons.</summary>
        private const string ButtonClickSound = "audio/button_click.mp3";

        /// <summary>
        /// Plays the click sound of the kind given ("audio/button_click{kind}.mp3" when that
        /// sound is loaded, else the shared click sound) on the effect channel.
        /// </summary>
        public void PlayButtonClickSoundEffect(int kind)
        {
            string sound = "audio/button_click" + kind + ".mp3";
            AudioModule.PlaySound(AudioModule.IsSoundExists(sound) ? sound : ButtonClickSound, AudioChannel.Effect);
        }

        /// <summary>
        /// Asks the current question again (its resources' URLs, after the old ones expired);
        /// <paramref name="onSuccess"/> runs when the server gave it, else <paramref name="onFail"/>.
        /// </summary>
        public async void RequestCommonQuestion(Action onSuccess, Action onFail)
        {
            JsonData body = new JsonData();
            body["userId"] = AppProxyHandle.UserId;
            body["questionId"] = CourseProxy != null && CourseProxy.CurQuestion != null ? CourseProxy.CurQuestion.id : 0;
            body["chapterId"] = _chapterId;
            string url = WebAPI.Instance.strHost + "/learning-business-gateway/v1/question/common";
            string response = await HttpRequest.Instance.SendRequest(url, body, "POST", true);
            bool ok = false;
            if (!string.IsNullOrEmpty(response))
            {
                try
                {
                    JsonData answer = JsonMapper.ToObject(response);
                    ok = answer != null && answer.IsObject && answer.ReadInt("code", -1) == 0;
                }
                catch (JsonException)
                {
                    ok = false;
                }
            }
            if (ok)
            {
                onSuccess?.Invoke();
            }
            else
            {
                onFail?.Invoke();
            }
        }

        /// <summary>
        /// Tracks an error the code IDE's page reported: the question's page, the code in the
        /// editor, the kind of error and its text, and the submit's lost parameters.
        /// </summary>
        public void TrackErrors(string questionUrl, object editorCode, string errorType, string errorValue, string submitLoseParam)
        {
            Dictionary<string, object> properties = AppProxyHandle.BuildCommonTrackProperties();
            properties["questionUrl"] = questionUrl ?? string.Empty;
            properties["editorCode"] = editorCode != null ? editorCode.ToString() : string.Empty;
            properties["errorType"] = errorType ?? string.Empty;
            properties["errorValue"] = errorValue ?? string.Empty;
            properties["submitLoseParam"] = submitLoseParam ?? string.Empty;
            SensorsDataAPI.Track("coding_ide_error", properties);
        }
    }
}
