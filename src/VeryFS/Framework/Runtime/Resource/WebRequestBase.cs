using System;
using UnityEngine;
using UnityEngine.Networking;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// A web request of the app, over a <see cref="UnityWebRequest"/> whose download handler is
    /// chosen when it is sent: a texture (<see cref="isTexture"/>), an audio clip
    /// (<see cref="AudioType"/>) or plain bytes. Its <see cref="result"/> compares with both its
    /// own and the engine's result values.
    /// </summary>
    public class WebRequestBase : IDisposable
    {
        /// <summary>How a request ended.</summary>
        public readonly struct Result : IEquatable<Result>
        {
            public static readonly Result InProgress = new Result(0);
            public static readonly Result Success = new Result(1);
            public static readonly Result ConnectionError = new Result(2);
            public static readonly Result ProtocolError = new Result(3);
            public static readonly Result DataProcessingError = new Result(4);

            /// <summary>The bytes arrived but could not be read as what was asked for (e.g. a GIF as a texture).</summary>
            public static readonly Result LocalInResource = new Result(5);

            private readonly int _code;

            private Result(int code)
            {
                _code = code;
            }

            public static bool operator ==(Result a, Result b)
            {
                return a._code == b._code;
            }

            public static bool operator !=(Result a, Result b)
            {
                return a._code != b._code;
            }

            public static bool operator ==(Result a, UnityWebRequest.Result b)
            {
                return a._code == (int)b;
            }

            public static bool operator !=(Result a, UnityWebRequest.Result b)
            {
                return a._code != (int)b;
            }

            public bool Equals(Result other)
            {
                return _code == other._code;
            }

            public override bool Equals(object obj)
            {
                return obj is Result && Equals((Result)obj);
            }

            public override int GetHashCode()
            {
                return _code;
            }

            public override string ToString()
            {
                switch (_code)
                {
                    case 0: return "InProgress";
                    case 1: return "Success";
                    case 2: return "ConnectionError";
                    case 3: return "ProtocolError";
                    case 4: return "DataProcessingError";
                    default: return "LocalInResource";
                }
            }
        }

        /// <summary>Whether requests may switch to another CDN host when one fails.</summary>
        public static bool IsEnable { get; set; }

        /// <summary>Told of each CDN switch: success, failure text, the URL before and after.</summary>
        public static Action<bool, string, string, string> TrackMultiCdnCallback;

        private WebRequestBase(string url, string method, bool useMultiCdn)
        {
            request = new UnityWebRequest(url, method);
            UseMultiCdn = useMultiCdn;
        }

        /// <summary>A GET request for <paramref name="url"/>.</summary>
        public static WebRequestBase Get(string url, bool useMultiCdn = false)
        {
            return new WebRequestBase(url, UnityWebRequest.kHttpVerbGET, useMultiCdn);
        }

        /// <summary>A HEAD request for <paramref name="url"/> (headers only).</summary>
        public static WebRequestBase Head(string url, bool useMultiCdn = false)
        {
            return new WebRequestBase(url, UnityWebRequest.kHttpVerbHEAD, useMultiCdn);
        }

        public static implicit operator UnityWebRequest(WebRequestBase webRequest)
        {
            return webRequest != null ? webRequest.request : null;
        }

        /// <summary>The engine request.</summary>
        public UnityWebRequest request { get; }

        /// <summary>Whether the request may switch CDN hosts (when <see cref="IsEnable"/>).</summary>
        public bool UseMultiCdn { get; }

        /// <summary>Whether the answer is read as a texture.</summary>
        public bool isTexture;

        /// <summary>The audio format the answer is read as (unknown: not audio).</summary>
        public AudioType AudioType = AudioType.UNKNOWN;

        public CertificateHandler certificateHandler
        {
            get { return request.certificateHandler; }
            set { request.certificateHandler = value; }
        }

        /// <summary>Seconds (0: none).</summary>
        public int timeout
        {
            get { return request.timeout; }
            set { request.timeout = value; }
        }

        public DownloadHandler downloadHandler
        {
            get { return request.downloadHandler; }
        }

        public ulong downloadedBytes
        {
            get { return request.downloadedBytes; }
        }

        public bool isDone
        {
            get { return request.isDone; }
        }

        public Result result
        {
            get
            {
                switch (request.result)
                {
                    case UnityWebRequest.Result.Success:
                        return Result.Success;
                    case UnityWebRequest.Result.ConnectionError:
                        return Result.ConnectionError;
                    case UnityWebRequest.Result.ProtocolError:
                        return Result.ProtocolError;
                    case UnityWebRequest.Result.DataProcessingError:
                        return request.downloadHandler != null && request.downloadHandler.data != null ? Result.LocalInResource : Result.DataProcessingError;
                    default:
                        return Result.InProgress;
                }
            }
        }

        /// <summary>Sends the request with the download handler its settings ask for.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (request.downloadHandler == null && request.method != UnityWebRequest.kHttpVerbHEAD)
            {
                if (isTexture)
                {
                    request.downloadHandler = new DownloadHandlerTexture(true);
                }
                else if (AudioType != AudioType.UNKNOWN)
                {
                    request.downloadHandler = new DownloadHandlerAudioClip(request.url, AudioType);
                }
                else
                {
                    request.downloadHandler = new DownloadHandlerBuffer();
                }
            }
            return request.SendWebRequest();
        }

        public string GetResponseHeader(string name)
        {
            return request.GetResponseHeader(name);
        }

        public void Dispose()
        {
            request.Dispose();
        }
    }
}
