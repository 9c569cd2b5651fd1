/*
 * Measures the latency of one video line by sending a HEAD request to its URL every half second
 * and keeping a short rolling average. Detect starts a new probe only when none is in flight.
 * StartPingAsync checks the request once per frame end, treats two seconds without completion as a
 * timeout and records the result. Its finally block clears the request so that the next probe can
 * start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    class LineDetector : VideoTroubleDetector
    {
        private const string TAG = "[LineDetector]";
        private const float INTERVAL_TIME = 0.5f;
        private const long TIMEOUT = 2000L;
        private const int MAX_COUNT = 5;

        public readonly int line;
        public readonly string name;

        private UnityWebRequest _request;
        private float _lastPing;
        private List<long> _pings = new List<long>();

        /// <summary>
        /// Integer mean of the kept samples; it stays 0 until a probe succeeds or times out, and
        /// the reporter reads 0 as no measurement.
        /// </summary>
        public long avgPing { get; private set; }

        public long Ping { get; private set; }

        public string url { get; private set; }

        public LineDetector(int line, string name)
        {
            this.line = line;
            this.name = name;
        }

        public override void Detect(IVideoPlayer player, float deltaTime)
        {
            if (null == _request)
            {
                float now = Time.time;
                // Because Reset zeroes _lastPing, the next Detect after a Reset sends a probe at
                // once.
                if (now - _lastPing >= INTERVAL_TIME)
                {
                    StartPingAsync();
                    _lastPing = now;
                }
            }
        }

        public override void Reset()
        {
            _pings.Clear();
            Ping = avgPing = 0;
            _lastPing = 0;

            if (null != _request)
            {
                // The running probe's finally block then disposes and clears the aborted request.
                _request.Abort();
            }
        }

        public void ChangeUrl(string url)
        {
            this.url = VideoPlayerType.ApplyVideoLine(line, url);
            Debug.Log(string.Format("{0} detect {1} with url = {2}", TAG, line, this.url));
        }

        private async void StartPingAsync()
        {
            try
            {
                long time = TimeSource.UnixTimeMilliseconds();
                string actualUrl = VideoPlayerType.ConvertHttpsToHttp(url);
                _request = UnityWebRequest.Head(actualUrl);
                _request.certificateHandler = new AppWebRequestCert();
                _request.SendWebRequest();

                long elapsed = 0L;
                bool timeout = false;
                while (!_request.isDone && !timeout)
                {
                    elapsed = TimeSource.UnixTimeMilliseconds() - time;
                    timeout = elapsed >= TIMEOUT;
                    await new WaitForEndOfFrame().AsTask();
                }

                // Timeouts are recorded too, so an unresponsive line adds a sample of at least
                // 2000 ms and its average rises.
                if (_request.result == UnityWebRequest.Result.Success || timeout)
                {
                    Ping = TimeSource.UnixTimeMilliseconds() - time;
                    _pings.Add(elapsed);
                    // The oldest sample is dropped once five are present, so at most four feed the
                    // average.
                    if (_pings.Count >= MAX_COUNT)
                    {
                        _pings.RemoveAt(0);
                    }
                    long ping = 0;
                    for (int i = 0; i < _pings.Count; i++)
                    {
                        ping += _pings[i];
                    }

                    avgPing = ping / _pings.Count;
                }
            }
            catch (Exception e)
            {
                Debug.Log(TAG + " " + line + " error = " + e + " at " + Time.frameCount);
            }
            finally
            {
                _request?.Dispose();
                _request = null;
            }
        }
    }
}
