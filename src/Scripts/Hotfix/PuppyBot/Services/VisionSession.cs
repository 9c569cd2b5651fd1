/*
 * Polls a capture function on frame updates until it times out or is disposed. Start hooks Tick
 * into AppModule.onUpdate. Tick enforces the overall timeout, limits captures to one per interval,
 * and hands each image string to the recognizer for the session's VisionType. Recognizers post to
 * WebAPI and call the found callback when the response holds a result; errors go to the error
 * callback as "code : message" strings. Dispose unhooks Tick and sets _canceled, which stops work
 * whose awaits finish later.
 */
using System;
using System.Collections.Generic;
using LitJson;
using Scripts.Hotfix.PuppyBot.Core;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix.PuppyBot.Services
{
    public class VisionSession : IDisposable
    {
        private readonly VisionType _type;
        private readonly long _userId;
        private readonly int _interval;
        private readonly int _timeoutMs;
        /// <summary>
        /// Face action recognition waits for this many captures and sends them as one batch.
        /// </summary>
        private const int MIN_FACE_ACITON_CAPTURE_COUNT = 4;
        private Func<VeryFS.Utilities.Async.FSTask<string>> _captureAsync;
        private Action<string> _found;
        private Action<string> _err;
        private Action _timeout;

        private bool _canceled;
        /// <summary>
        /// Both times are milliseconds taken from Time.realtimeSinceStartup, which time scale does
        /// not affect.
        /// </summary>
        private float _startMs;
        private float _lastTickTimeMs;
        private List<string> _captureList = new List<string>();
        /// <summary>
        /// Key read from the first detected face to decide whether an expression was found.
        /// </summary>
        readonly string _faceFilid = "emotion";

        public VisionSession(VisionType type, long userId, Func<VeryFS.Utilities.Async.FSTask<string>> captureAsync, Action<string> found, Action timeout, Action<string> onError, int interval, int timeoutMs)
        {
            _type = type;
            _userId = userId;
            _captureAsync = captureAsync;
            _found = found;
            _timeout = timeout;
            _err = onError;
            _interval = interval;
            _timeoutMs = timeoutMs;
        }

        public void Start()
        {
            // The timeout clock starts here, not at construction. Because _lastTickTimeMs is 0,
            // the first Tick captures at once whenever time since startup already exceeds the
            // interval.
            _startMs = Time.realtimeSinceStartup * 1000f;
            AppModule.onUpdate += Tick;
        }

        public void Dispose()
        {
            AppModule.onUpdate -= Tick;
            _lastTickTimeMs = 0;
            _startMs = 0;
            // _canceled lets awaits that finish after disposal return without touching the cleared
            // fields.
            _canceled = true;
            _captureList?.Clear();
            _captureList = null;
            _captureAsync = null;
            _found = null;
            _timeout = null;
            _err = null;
        }

        async private FSTask<string> Cap()
        {
            try
            {
                return await _captureAsync();
            }
            catch (Exception e)
            {
                Debug.LogError("[PuppyBotAPI] VisionSession capture 异常: " + e.Message);
                // The error is reported before Dispose clears _err.
                _err?.Invoke("3 : capture error");
                // A failed capture ends the session; the empty string returned here makes Tick
                // stop, because _canceled is now set.
                Dispose();
                return string.Empty;
            }
        }

        async private void Tick()
        {
            if (_canceled) return;
            var now = Time.realtimeSinceStartup * 1000f;

            // The timeout is checked before the interval. With _startMs 1000 and _timeoutMs 5000,
            // a frame at 6001 fires _timeout and disposes, even if a capture is due.
            if ((now - _startMs) > _timeoutMs)
            {
                _timeout?.Invoke();
                Dispose();
                return;
            }

            // With an interval of 500 and the last capture at 2000, a frame at 2300 returns, and
            // one at 2500 captures.
            if (now - _lastTickTimeMs < _interval) return;
            try
            {
                // The time is recorded before the capture is awaited, so frames during a slow
                // capture measure the interval from the capture's start.
                _lastTickTimeMs = now;
                string capture = await Cap();
                // Disposal may happen while the capture is awaited; this check keeps a finished
                // session from reporting results.
                if (_canceled) return;
                if (string.IsNullOrEmpty(capture))
                {
                    Debug.LogError("[PuppyBotAPI] VisionSession Tick error: capture is empty!");
                    _err?.Invoke("3 : capture error");
                    return;
                }


                // Recognizers are async void and not awaited, so Tick returns before their
                // requests finish, and their exceptions do not reach the catch below.
                switch (_type)
                {

                    case VisionType.FaceMatch:
                        FaceMatchLoop(capture, _found); ;
                        break;
                    case VisionType.FaceAction:
                        FaceActionLoop(capture, _found);
                        break;
                    case VisionType.FaceExpression:
                        RecognizeFaceExpressionLoop(capture, _found);
                        break;
                    case VisionType.Gesture:
                        RecognizeGestureLoopHT(capture, _found);
                        break;
                    default:
                        Debug.LogError($"[PuppyBotAPI] 不支持的类型: {_type}");
                        // An unsupported type reports a timeout but does not dispose, so it
                        // repeats every interval until the session is disposed or the overall
                        // timeout fires.
                        _timeout?.Invoke();
                        break;
                }

            }
            catch (Exception e)
            {
                Debug.LogError("[PuppyBotAPI] VisionSession Tick 异常: " + e.Message);
                _err?.Invoke("1 : tick error");

            }
        }

        async void FaceMatchLoop(string capture, Action<string> found)
        {
            var isMathch = await WebAPI.Instance.PostFaceMatch(_userId, capture);
            if (isMathch)
            {
                // Only a positive match is reported; a failed match is silent, and the next
                // interval tries again.
                found?.Invoke("success");
            }
        }

        async void FaceActionLoop(string capture, Action<string> found)
        {
            // After disposal _captureList is null; Tick returns before calling this once canceled.
            _captureList.Add(capture);
            // The first three captures only accumulate; the fourth sends a copy of all four and
            // empties the list for the next batch.
            if (_captureList.Count < MIN_FACE_ACITON_CAPTURE_COUNT) return;
            List<string> imgLisg = new List<string>(_captureList);
            _captureList.Clear();
            var resut = await WebAPI.Instance.PostRecognizeFaceAction(_userId, imgLisg);
            if (resut != null && resut.ContainsKey("results"))
            {
                found?.Invoke(resut["results"].ToJson());
            }
        }
        async void RecognizeGestureLoop(string capture, Action<string> found)
        {
            try
            {
                var url = $"{WebAPI.Instance.AipHost}/baidu/rest/2.0/image-classify/v1/gesture?feature=gesture&uid={_userId}";
                var resut = await WebAPI.Instance.PostRecognizeGesture(url, capture);
                if (WebAPI.Instance.errorCode != -1 && WebAPI.Instance.errorCode != 0)
                {
                    _err?.Invoke($"{WebAPI.Instance.errorCode} : {WebAPI.Instance.errorMsg ?? ""}");
                    return;
                }

                if (resut != null && resut.ContainsKey("result") && resut["result"].Count > 0)
                {
                    found?.Invoke(resut.ToJson());
                }
            }
            catch (Exception e)
            {
        
                Debug.LogError("[PuppyBotAPI] RecognizeGestureLoop 异常: " + e.Message);
            }
            
        }

        async void RecognizeGestureLoopHT(string capture, Action<string> found)
        {
            try
            {
                var url = $"{WebAPI.Instance.PyApiHost}/third-proxy-service/v1/ai/gesture?userId={_userId}";
                var resut = await WebAPI.Instance.PostRecognizeGesture(url, capture);
                // The error state is read from the shared WebAPI singleton after the await; -1 and
                // 0 both mean no error.
                if (WebAPI.Instance.errorCode != -1 && WebAPI.Instance.errorCode != 0)
                {
                    _err?.Invoke($"{WebAPI.Instance.errorCode} : {WebAPI.Instance.errorMsg ?? ""}");
                    return;
                }

                // The gesture result is nested under data, and found receives that data object
                // only when its result list is not empty.
                if (resut != null && resut.ContainsKey("data"))
                {
                    var resultData = resut["data"];
                    if (resultData != null && resultData.ContainsKey("result") && resultData["result"].Count > 0)
                    {
                        found?.Invoke(resultData.ToJson());
                    }
                }
            }
            catch (Exception e)
            {
        
                Debug.LogError("[PuppyBotAPI] RecognizeGestureLoop 异常: " + e.Message);
            }
            
        }

        async void RecognizeFaceExpressionLoop(string capture, Action<string> found)
        {
            var url = WebAPI.Instance.AipHost + "/baidu/rest/2.0/face/v3/detect?feature=action";
            var resut = await WebAPI.Instance.PostRecognizeFaceExpression(url, capture);
            if (WebAPI.Instance.errorCode != -1 && WebAPI.Instance.errorCode != 0)
            {
                _err?.Invoke($"{WebAPI.Instance.errorCode} : {WebAPI.Instance.errorMsg}");
                return;
            }

            if (resut != null && resut.ContainsKey("result"))
            {
                var result = resut["result"];

                if (result != null && result.ContainsKey("face_list") && result["face_list"].Count > 0)
                {
                    
                    var faseList = result["face_list"];
                    // Only the first face counts, and an emotion type of "none" means no
                    // expression was found.
                    if (faseList[0].ContainsKey(_faceFilid) && faseList[0][_faceFilid].ContainsKey("type") && faseList[0][_faceFilid].ReadString("type", "") != "none")
                    {
                        found?.Invoke(faseList[0].ToJson());
                    }
                }
            }
        }
    }
}
