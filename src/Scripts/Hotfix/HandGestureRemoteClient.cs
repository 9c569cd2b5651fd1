/*
 * Sends one JPEG frame to a hand-detection service and turns the reply into a HandGestureResult.
 * The compile-time UseWebSocket constant chooses between the WebSocket client and an HTTP POST.
 * The HTTP path base64-encodes the bytes, rounds the timeout up to whole seconds and hands the
 * JSON to ParseResponse. On that path and in parsing, failures come back as results with a status
 * rather than as exceptions: NetworkError for transport problems, ParseError for bad JSON, and
 * NoHand when no usable hand remains.
 */
using System;
using System.Collections.Generic;
using LitJson;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 手势服务端客户端 — 默认交给 HandGestureWsClient.Instance 检测；
    /// UseWebSocket=false 时退回 HTTP POST（WebAPI.PostHandDetect）。
    /// 两种方式返回同样的 HandGestureResult, 调用方不用改。
    /// </summary>
    public class HandGestureRemoteClient
    {
        /// <summary>默认走 WebSocket，false 则退回 HTTP POST。</summary>
        public const bool UseWebSocket = true;

        /// <summary>默认 3 秒超时。</summary>
        private const int DEFAULT_TIMEOUT_MS = 3000;
        private const string TAG = "[HandGestureRemote] ";
        private static HandGestureRemoteClient s_instance;

        public static HandGestureRemoteClient Instance
        {
            // Created on first access and shared afterwards.
            get { return s_instance ?? (s_instance = new HandGestureRemoteClient()); }
        }

        /// <summary>检测一帧 JPEG。</summary>
        public async FSTask<HandGestureResult> DetectAsync(byte[] jpgBytes, int timeoutMs = DEFAULT_TIMEOUT_MS)
        {
            // The WebSocket path passes bytes and timeout through unchanged and returns that
            // client's result as is.
            if (UseWebSocket)
                return await HandGestureWsClient.Instance.DetectAsync(jpgBytes, timeoutMs);
            return await DetectHttpAsync(jpgBytes, timeoutMs);
        }

        /// <summary>HTTP POST 退路实现：base64 后上传。</summary>
        private async FSTask<HandGestureResult> DetectHttpAsync(byte[] jpgBytes, int timeoutMs = DEFAULT_TIMEOUT_MS)
        {
            // Empty input is reported as NetworkError before any request is made.
            if (jpgBytes == null || jpgBytes.Length == 0)
                return HandGestureResult.Fail(HandDetectStatus.NetworkError, "empty jpg bytes");

            string b64 = Convert.ToBase64String(jpgBytes);
            // Rounds milliseconds up to at least one second: 3000 gives 3, 2500 gives 3, 0 or a
            // negative value gives 1.
            int timeoutSec = Math.Max(1, (timeoutMs + 999) / 1000);
            string json;
            try
            {
                json = await WebAPI.Instance.PostHandDetect(b64, timeoutSec);
            }
            catch (Exception ex)
            {
                // A thrown request error becomes NetworkError carrying the exception message.
                HotLog.Warn(TAG + "网络异常: " + ex.Message);
                return HandGestureResult.Fail(HandDetectStatus.NetworkError, ex.Message);
            }

            // A null or empty body is treated as a transport failure, not a parse failure.
            if (string.IsNullOrEmpty(json))
            {
                HotLog.Warn(TAG + "响应为空");
                return HandGestureResult.Fail(HandDetectStatus.NetworkError, "empty response");
            }

            HandGestureResult result = ParseResponse(json);
            return result;
        }

        /// <summary>解析服务端返回的 JSON 字符串。</summary>
        public static HandGestureResult ParseResponse(string json)
        {
            if (string.IsNullOrEmpty(json))
                return HandGestureResult.Fail(HandDetectStatus.ParseError, "empty json");
            try
            {
                JsonData root = JsonMapper.ToObject(json);
                // 有 data 信封时取 data，否则直接用根节点
                JsonData payload = root;
                // For {"data":{...}} the inner object is read; a "data" that is missing, null or
                // not an object leaves the root as the payload.
                if (root != null && root.IsObject && root.ContainsKey("data") && root["data"] != null && root["data"].IsObject)
                {
                    payload = root["data"];
                }
                // A missing count is read as 0, which yields NoHand even when a "hands" array is
                // present.
                int numHands = payload.ContainsKey("num_hands_detected")
                    ? ReadInt(payload["num_hands_detected"])
                    : 0;

                if (numHands == 0 || !payload.ContainsKey("hands"))
                    return new HandGestureResult { Status = HandDetectStatus.NoHand, NumHands = 0 };

                // Anything thrown while walking these nodes ends in the catch below as ParseError.
                JsonData handsNode = payload["hands"];
                var keypoints = new List<HandKeypoints>();
                for (int i = 0; i < handsNode.Count; i++)
                {
                    JsonData h = handsNode[i];
                    // A hand without a keypoints array of at least 21 entries is skipped without
                    // failing the whole frame.
                    if (h == null || !h.ContainsKey("keypoints")) continue;
                    JsonData kps = h["keypoints"];
                    if (kps == null || !kps.IsArray) continue;
                    if (kps.Count < 21) continue;

                    var hk = new HandKeypoints();
                    // Optional fields that are absent or of the wrong JSON type keep the field's
                    // default.
                    if (h.ContainsKey("handedness") && h["handedness"].IsString)
                        hk.Handedness = (string)h["handedness"];
                    if (h.ContainsKey("handedness_score"))
                        hk.HandednessScore = ReadFloat(h["handedness_score"]);
                    // 手势分类
                    if (h.ContainsKey("gesture") && h["gesture"].IsString)
                        hk.Gesture = ParseGesture((string)h["gesture"]);
                    if (h.ContainsKey("gesture_zh") && h["gesture_zh"].IsString)
                        hk.GestureZh = (string)h["gesture_zh"];
                    if (h.ContainsKey("gesture_score"))
                        hk.GestureScore = ReadFloat(h["gesture_score"]);
                    if (h.ContainsKey("gesture_source") && h["gesture_source"].IsString)
                        hk.GestureSource = (string)h["gesture_source"];
                    // Only the first 21 points are read; each must be an object with x and y, and
                    // extra points are ignored.
                    for (int j = 0; j < 21; j++)
                    {
                        JsonData pt = kps[j];
                        hk.X[j] = ReadFloat(pt["x"]);
                        hk.Y[j] = ReadFloat(pt["y"]);
                    }
                    keypoints.Add(hk);
                }

                // If every hand was skipped the result is NoHand even though the server reported
                // hands. Otherwise NumHands counts the kept hands, not the server's number.
                if (keypoints.Count == 0)
                    return new HandGestureResult { Status = HandDetectStatus.NoHand, NumHands = 0 };

                return new HandGestureResult
                {
                    Status = HandDetectStatus.Ok,
                    NumHands = keypoints.Count,
                    Hands = keypoints,
                };
            }
            catch (Exception ex)
            {
                // The exception message is kept in Error for debugging.
                return HandGestureResult.Fail(HandDetectStatus.ParseError, ex.Message);
            }
        }

        private static HandGesture ParseGesture(string raw)
        {
            // Exact, case-sensitive match; any other label, such as "open_palm", becomes Unknown.
            switch (raw)
            {
                case "Open_Palm":   return HandGesture.OpenPalm;
                case "Closed_Fist": return HandGesture.ClosedFist;
                case "Thumb_Up":    return HandGesture.ThumbUp;
                case "Victory":     return HandGesture.Victory;
                case "OK":          return HandGesture.OK;
                case "Heart":       return HandGesture.Heart;
                case "666":         return HandGesture.SixSixSix;
                default:            return HandGesture.Unknown;
            }
        }

        // ==========================================================================
        // JsonData 读取小工具
        // ==========================================================================
        private static float ReadFloat(JsonData d)
        {
            // Accepts double, int and long; strings, booleans and null read as 0, so 1 gives 1f
            // and "1" gives 0f.
            if (d == null) return 0f;
            if (d.IsDouble) return (float)(double)d;
            if (d.IsInt) return (int)d;
            if (d.IsLong) return (long)d;
            return 0f;
        }

        private static int ReadInt(JsonData d)
        {
            if (d == null) return 0;
            if (d.IsInt) return (int)d;
            if (d.IsLong) return (int)(long)d;
            // Fractions are cut toward zero, so 1.9 gives 1.
            if (d.IsDouble) return (int)(double)d;
            return 0;
        }
    }
}
