/*
 * Pre-downloads a video through a local streaming proxy and reports its progress for polling.
 * Start takes the playback URL from the quality manager and stops at once if the proxy isn't
 * running or the local cached file already exists. Otherwise it reads the size with a HEAD
 * request, then streams the GET through the proxy URL while updating progress every frame. Start
 * is async void, so callers read isDone, success and progress; Dispose drops the video and
 * disposes any request still in flight.
 */
using System;
using System.IO;
using VeryFS.Framework.Runtime;
using Dravilix.Morton3D.Player.Config;
using Scripts.Hotfix;
using UnityEngine;
using UnityEngine.Networking;

namespace Dravilix.Morton3D.Player
{
    internal class VideoCacheTrigger
    {
        public const string TAG = "[VideoPlayerStreaming]";
        private UnityWebRequest                     _request;
        private SoVideo                             _video;
        private VideoQualityManage                  _qualityManage;
        public string                               fileName {  get; private set; }


        /// <summary>
        /// Percentage from 0 to 100, not a 0–1 fraction.
        /// </summary>
        public float                                progress { get; private set; }
        public bool                                 success { get; private set; }
        public bool                                 isDone { get; private set; }
        public SoVideo                              video { get { return _video; } }

        public async void Start(StreamingVideoProxy proxy, SoVideo video, VideoQualityManage qualityManage)
        {
            if (!proxy.IsRunning)
            {
                HotLog.Debug("[VideoPlayerStreaming]Start cache video failed, proxy is not running!");
                isDone = true;
                success = false;
                return;
            }

            _video = video;
            _qualityManage = qualityManage;
            //设置播放视频的url
            _qualityManage.SetVideoUrl(video.videoRes.GetURL(), VideoPlayerType.VideoQuality);
            // The URL is read back from the quality manager after SetVideoUrl, so the cached file
            // matches the quality it selected.
            string originUrl = _qualityManage.getVideoUrl();
            string localUrl = proxy.BuildLocalUrl(originUrl);
            string url = proxy.BuildUrl(originUrl);
            HotLog.Debug("[VideoPlayerStreaming]Start cache video, localUrl=" + localUrl + ", proxyUrl=" + url);

            fileName = Path.GetFileName(originUrl);
            // A file already at the local path counts as fully cached, so no request is made.
            if (File.Exists(localUrl))
            {
                isDone = success = true;
                progress = 100;
                return;
            }

            //先拉取视频的长度
            try
            {
                long contentLength = 0;
                using (UnityWebRequest request = UnityWebRequest.Head(originUrl))
                {
                    await request.SendWebRequest().AsTask(null);
                    string length = request.GetResponseHeader("Content-Length");
                    // If the header is missing or not a number, TryParse leaves contentLength at 0
                    // and the loop below uses Unity's own downloadProgress instead.
                    long.TryParse(length, out contentLength);
                }

                // The request is kept in a field so Dispose can dispose it while the loop below is
                // still waiting between frames.
                using (_request = UnityWebRequest.Get(url))
                {
                    _request.SendWebRequest();
                    while (!_request.isDone)
                    {
                        if (contentLength > 0)
                        {
                            // Example: 500,000 of 2,000,000 bytes gives 25.
                            progress = (float)_request.downloadedBytes / contentLength * 100;
                        }
                        else
                        {
                            progress = _request.downloadProgress * 100;
                        }
                        // Yields once per frame so the polling does not block the main thread.
                        await new WaitForEndOfFrame().AsTask();
                    }
                    isDone = true;
                    success = _request.result == UnityWebRequest.Result.Success;
                    if (success)
                    {
                        progress = 100;
                    }
                }

            }
            catch(Exception e) 
            {
                // On an exception, isDone becomes true and success stays false.
                HotLog.Debug(TAG + "Start cache error=" + e);
                isDone = true;
                success = false;
            }
            // Cleared after both the normal and the exception path, so a later Dispose skips a
            // request the using block has already disposed.
            _request = null;
        }

        public void Dispose()
        {
            _video = null;
            if (_request != null)
            {
                _request.Dispose();
                _request = null;
            }
        }
    }
}
