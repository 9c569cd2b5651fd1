using System;
using System.IO;
using IDEGUI;
using Storage;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;
using FSTask = VeryFS.Utilities.Async.FSTask;
using Object = System.Object;

namespace Scripts.Hotfix
{
    public class WebRequestUtil
    {
        /// <summary>
        /// Cache folder for GetAudioClip, built once from persistentDataPath when the class is
        /// first used.
        /// </summary>
        private static string AudioCacheDir = UnityEngine.Application.persistentDataPath + "/Cache/Audios";
        private static string ImgCacheDir = UnityEngine.Application.persistentDataPath + "/Cache/Images";

        public static async FSTask<AudioClip> GetAudioClip(string audioUrl,
            AudioType audioType = AudioType.MPEG, bool useMultiCdn = false,
            Action<DownloadHandlerAudioClip> downloadHandlerCallback = null, bool streamAudio = true)
        {
            try
            {
                var originalUrl = audioUrl;
                // Lowercased copy used for the extension and protocol checks, so "A.MP3" also
                // matches. The type is chosen here, not by the caller: ".wav" gives WAV and every
                // other ending gives MPEG.
                var audioFormat = audioUrl.ToLower();
                if (audioFormat.EndsWith(".mp3"))
                    audioType = AudioType.MPEG;
                else if (audioFormat.EndsWith(".wav"))
                    audioType = AudioType.WAV;
                else
                    audioType = AudioType.MPEG;

                if (!Directory.Exists(AudioCacheDir))
                {
                    Directory.CreateDirectory(AudioCacheDir);
                }

                var ossFileName = UtilityHelper.GetOssUrlFileName(audioUrl);
                var filePath = AudioCacheDir + "/" + ossFileName;
                // A cache hit needs a non-empty OSS file name, an existing file and a URL that is
                // not already a local file URL. The request then reads the cached file instead of
                // the network.
                if (!string.IsNullOrEmpty(ossFileName) && File.Exists(filePath) &&
                    !audioFormat.StartsWith(ResourceModule.FileProtocol))
                {
                    audioUrl = "file://" + filePath;
                }

                var uwr = WebRequestBase.Get(audioUrl, useMultiCdn);
                uwr.AudioType = audioType;
                uwr.certificateHandler = new AppWebRequestCert();
                uwr.SendWebRequest();
                // The request is polled every 20 ms rather than awaited, and it always runs to
                // completion.
                while (!uwr.isDone)
                {
                    await FSTask.Delay(20);
                }

                Debug.LogFormat("GetAudioClip {0} {1}", uwr.result, originalUrl);
                if (uwr.result == UnityWebRequest.Result.Success)
                {
                    AudioClip clip = null;
                    var hander = uwr.downloadHandler as DownloadHandlerAudioClip;
                    // audioFormat comes from the original URL, so this condition also holds after
                    // a cache hit, and the same bytes are written back to filePath.
                    if (!audioFormat.StartsWith(ResourceModule.FileProtocol) && !string.IsNullOrEmpty(ossFileName))
                    {
                        //cash file
                        File.WriteAllBytes(filePath, hander.data);
                    }

                    // The callback sees the handler before compressed and streamAudio are set and
                    // before it is disposed below, so it must not keep the handler.
                    if (downloadHandlerCallback != null)
                    {
                        downloadHandlerCallback(hander);
                    }

                    // These flags are set before audioClip is read. With streamAudio false,
                    // LoadAudioData loads the samples up front instead of on demand.
                    hander.compressed = true;
                    hander.streamAudio = streamAudio;
                    clip = hander.audioClip;
                    if (!streamAudio)
                        clip.LoadAudioData();
                    hander.Dispose();
                    uwr.Dispose();
                    clip.name = audioUrl;
                    return clip;
                }

                // The result name becomes the exception message. The catch below logs it, and the
                // method returns null.
                var msg = uwr.result.ToString();

                uwr.Dispose();
                throw new Exception(msg);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("GetAudioClip exception : {0}", e.ToString());
            }

            // Reached for every failure, whether it is a failed request or an exception.
            return null;
        }

        /// <summary>
        /// Single texture request with no disk cache. The texture comes from DownloadHandlerTexture
        /// on success; any other result is logged and yields null.
        /// </summary>
        public static async FSTask<Texture2D> LoadTexture2D(string imgUrl)
        {
            try
            {
                var uwr = UnityWebRequestTexture.GetTexture(imgUrl);
                uwr.certificateHandler = new AppWebRequestCert();
                await uwr.SendWebRequest().AsTask();

                if (uwr.result == UnityWebRequest.Result.Success)
                {
                    var tex = DownloadHandlerTexture.GetContent(uwr);
                    uwr.Dispose();
                    return tex;
                }

                throw new Exception(uwr.result.ToString());
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("LoadTexture2D exception : {0}", e.ToString());
            }

            return null;
        }

        public static async FSTask<AudioClip> DownloadAudioClip(string audioUrl, string audioDir)
        {
            // audioDir is relative to persistentDataPath. For example, "voice" becomes
            // persistentDataPath + "/voice".
            audioDir = UnityEngine.Application.persistentDataPath + "/" + audioDir;

            AudioType audioType = AudioType.MPEG;
            var audioFormat = audioUrl.ToLower();
            if (audioFormat.EndsWith(".mp3"))
                audioType = AudioType.MPEG;
            else if (audioFormat.EndsWith(".wav"))
                audioType = AudioType.WAV;
            else
                audioType = AudioType.MPEG;

            if (!Directory.Exists(audioDir))
            {
                Directory.CreateDirectory(audioDir);
            }

            var ossFileName = UtilityHelper.GetOssUrlFileName(audioUrl);
            var filePath = audioDir + "/" + ossFileName;

            if (File.Exists(filePath))
            {
                audioUrl = "file://" + filePath;
            }

            try
            {
                var uwr = UnityWebRequestMultimedia.GetAudioClip(audioUrl, audioType);
                uwr.certificateHandler = new AppWebRequestCert();
                await uwr.SendWebRequest().AsTask();
                Debug.LogFormat("GetAudioClip {0} {1}", uwr.result, audioUrl);
                if (uwr.result == UnityWebRequest.Result.Success)
                {
                    AudioClip clip = null;
                    var hander = uwr.downloadHandler as DownloadHandlerAudioClip;
                    // The downloaded bytes are saved under filePath with ".bytes" appended.
                    // Streaming is always enabled here, unlike GetAudioClip.
                    File.WriteAllBytes(filePath + ".bytes", hander.data);

                    hander.compressed = true;
                    hander.streamAudio = true;
                    clip = hander.audioClip;
                    hander.Dispose();
                    uwr.Dispose();
                    clip.name = audioUrl;
                    return clip;
                }

                var msg = uwr.result.ToString();
                uwr.Dispose();
                throw new Exception(msg);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("GetAudioClip exception : {0}", e.ToString());
            }

            return null;
        }

        /// <summary>
        /// Only writes files. The returned value is always null. imageDir is concatenated directly,
        /// so it needs a leading and trailing "/" for the main and "thumb/" folders to nest
        /// correctly.
        /// </summary>
        public static async FSTask<AudioClip> DownloadImage(string imageUrl, string imageDir)
        {
            try
            {
                bool isExist = false, thumbExist = false;
                string filePath, thumbFilePath;
                var url = imageUrl;
                var ossFileName = UtilityHelper.GetOssUrlFileName(url);

                var absFileDir = UnityEngine.Application.persistentDataPath + imageDir;
                var absThumbFileDir = absFileDir + "thumb/";

                if (!Directory.Exists(absFileDir))
                {
                    Directory.CreateDirectory(absFileDir);
                }

                if (!Directory.Exists(absThumbFileDir))
                {
                    Directory.CreateDirectory(absThumbFileDir);
                }

                filePath = absFileDir + ossFileName;
                thumbFilePath = absThumbFileDir + ossFileName;
                isExist = File.Exists(filePath);
                thumbExist = File.Exists(thumbFilePath);
                // Nothing is downloaded when the full image exists. In that case a missing
                // thumbnail is not regenerated either.
                if (!isExist)
                {
                    await LoadTexture2D(url, texture =>
                    {
                        if (texture == null) return;
                        // The image is re-encoded as JPG whatever the source format was.
                        if (!isExist)
                            File.WriteAllBytes(filePath, texture.EncodeToJPG());
                        //生成缩略图
                        var scaleX = texture.width / 340.0f;
                        var scaleY = texture.height / 167.0f;
                        var scale = Mathf.Max(scaleX, scaleY);
                        var texSmall = TextureUtil.Resize(texture, (int)(texture.width / scale),
                            (int)(texture.height / scale));
                        if (!thumbExist)
                            File.WriteAllBytes(thumbFilePath, texSmall.EncodeToJPG());
                    });
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("load image exception : {0}", e.ToString());
            }

            return null;
        }

        /// <summary>
        /// Callback form of LoadTexture2D: it passes the texture on success and null on a failed
        /// result or an exception. If the callback itself throws, the catch calls it again with
        /// null.
        /// </summary>
        public static async FSTask LoadTexture2D(string imgUrl, Action<Texture2D> callback)
        {
            try
            {
                using (var uwr = UnityWebRequestTexture.GetTexture(imgUrl))
                {
                    uwr.certificateHandler = new AppWebRequestCert();
                    await uwr.SendWebRequest().AsTask();

                    if (uwr.result == UnityWebRequest.Result.Success)
                    {
                        var tex = DownloadHandlerTexture.GetContent(uwr);
                        Debug.LogFormat("LoadTexture2D uwr.result {0}-{1}", uwr.result, imgUrl);
                        callback(tex);
                        uwr.Dispose();
                    }
                    else
                    {
                        Debug.LogFormat("LoadTexture2D -Error uwr.result {0}-{1}", uwr.result, imgUrl);
                        callback(null);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogFormat("LoadTexture2D-Exception : {0}", e.ToString());
                callback(null);
            }
        }

        /**
 * url是不带协议的字符串，一般是oss的地址
 * 优先读取缓存文件的数据
 */
        public static async FSTask<byte[]> DownLoadFile(string url, Action<long, long> downloadCallback = null,
            bool useMultiCdn = false, string saveDir = "")
        {
            // The cache key is the last directory name plus the file name. For example,
            // "host/a/b/c.bin" maps to "b/c.bin" under saveDir.
            var fileShortPath = GetFileShortPath(url);

            //加载缓存数据
            if (!string.IsNullOrEmpty(saveDir))
            {
                //加载缓存数据
                var tmpFile = UnityEngine.Application.persistentDataPath + "/" + saveDir + "/" + fileShortPath;
                // A cached file is returned without any network request, so saveDir must be
                // non-empty for caching to happen at all.
                if (File.Exists(tmpFile)) return File.ReadAllBytes(tmpFile);
            }

            //如果字符串开头不是 http 并且 也不是 //，加上 https://
            if (url.StartsWith("//"))
            {
                url = url.TrimStart('/');
                Debug.Log("移除开头的协议->" + url);
            }

            // The "http" prefix also covers "https". After the trim above, a URL can no longer
            // start with "//", so the second test never blocks the prefix.
            if (!url.StartsWith("http") && !url.StartsWith("//"))
            {
                url = "https://" + url;
            }

            Debug.LogFormat("Start download file {0}", url);

            try
            {
                // The HEAD request is used only for Content-Length. When the header is missing or
                // unparsable, TryParse leaves fileLength at 0, and that 0 is passed to the
                // progress callback as the total.
                var uwr = WebRequestBase.Head(url, useMultiCdn);
                uwr.certificateHandler = new IDEGUI.WebRequestDefaultCert();
                uwr.SendWebRequest();
                while (!uwr.isDone)
                {
                    await FSTask.Delay(20);
                }

                var contentLen = uwr.GetResponseHeader("Content-Length");
                var fileLength = 0L;
                long.TryParse(contentLen, out fileLength);

                //文件下载
                uwr = WebRequestBase.Get(url, useMultiCdn);
                uwr.certificateHandler = new AppWebRequestCert();
                uwr.SendWebRequest();
                while (!uwr.isDone)
                {
                    // Progress is reported only while the request is still running, about every 20
                    // ms. No final call is made once it completes.
                    downloadCallback?.Invoke((long)uwr.downloadedBytes, fileLength);
                    await FSTask.Delay(20);
                }

                if (uwr.result == UnityWebRequest.Result.Success)
                {
                    // Success with null data returns an empty array, while a failed result returns
                    // null. Callers can tell these two cases apart.
                    if (uwr.downloadHandler.data != null)
                    {
                        Debug.LogFormat("download {0} sucess data length = {1}", url, uwr.downloadHandler.data.Length);
                        //缓存数据
                        if (!string.IsNullOrEmpty(saveDir))
                        {
                            var tmpFile = UnityEngine.Application.persistentDataPath + "/" + saveDir + "/" + fileShortPath;
                            var dstDir = Path.GetDirectoryName(tmpFile);
                            if (!Directory.Exists(dstDir)) Directory.CreateDirectory(dstDir);
                            // The data is written to a "_tmp" file and then moved into place, so
                            // the existence check at the top never sees a half-written cache file.
                            File.WriteAllBytes(tmpFile + "_tmp", uwr.downloadHandler.data);
                            File.Move(tmpFile + "_tmp", tmpFile);
                        }

                        return uwr.downloadHandler.data;
                    }

                    return new byte[0];
                }
                else
                {
                    Debug.LogFormat("download {0} error {1}.", url, uwr.result);
                    return null;
                }
            }
            catch (Exception e)
            {
                Debug.LogFormat("download file request exception {0}", e);
                // Unlike the other methods here, exceptions propagate to the caller after being
                // logged.
                throw e;
            }
        }

        /**
*  url是不带协议的字符串，一般是oss的地址
* 优先读取缓存文件的数据
*/
        public static async FSTask<byte[]> DownLoadFileWithTimeout(string url,
            Action<long, long> downloadCallback = null, string saveDir = "", int timeOut = 0)
        {
            string fileShortPath = GetFileShortPath(url);

            //加载缓存数据
            if (!string.IsNullOrEmpty(saveDir))
            {
                //加载缓存数据
                var tmpFile = UnityEngine.Application.persistentDataPath + "/" + saveDir + "/" + fileShortPath;
                if (File.Exists(tmpFile)) return File.ReadAllBytes(tmpFile);
            }

            //如果字符串开头不是 http 并且 也不是 //，加上 https://
            if (url.StartsWith("//"))
            {
                url = url.TrimStart('/');
                Debug.Log("移除开头的协议->" + url);
            }

            if (!url.StartsWith("http") && !url.StartsWith("//"))
            {
                url = "https://" + url;
            }

            Debug.LogFormat("Start download file {0}", url);

            try
            {
                // The HEAD request only supplies the total length for progress reporting. A
                // missing or bad header leaves it at 0.
                var uwr = WebRequestBase.Head(url, true);
                uwr.certificateHandler = new IDEGUI.WebRequestDefaultCert();
                uwr.SendWebRequest();
                while (!uwr.isDone)
                {
                    await FSTask.Delay(20);
                }

                var contentLen = uwr.GetResponseHeader("Content-Length");
                var fileLength = 0L;
                long.TryParse(contentLen, out fileLength);

                //文件下载
                uwr = null;
                uwr = WebRequestBase.Get(url, true);
                uwr.certificateHandler = new AppWebRequestCert();
                uwr.SendWebRequest();
                //计算超时，设置下载大小未变化状态持续timeOut秒下载失败
                var lastDownloadedBytes = 0ul;
                var lastProgressTime = 0f;
                var lastValueChangeTime = Time.realtimeSinceStartup;
                while (!uwr.isDone)
                {
                    if (downloadCallback != null)
                    {
                        downloadCallback((long)uwr.downloadedBytes, fileLength);
                    }

                    await FSTask.Delay(20);
                    if (lastDownloadedBytes == uwr.downloadedBytes)
                    {
                        lastProgressTime += Time.realtimeSinceStartup - lastValueChangeTime;
                    }
                    else
                    {
                        lastDownloadedBytes = uwr.downloadedBytes;
                        lastProgressTime = 0f;
                    }

                    lastValueChangeTime = Time.realtimeSinceStartup;
                    // For example, with timeOut 5 the loop leaves once more than 5 seconds pass
                    // without new bytes. The request is then unfinished, its result is not
                    // Success, and the method logs and returns null. A timeOut of 0 or less
                    // disables this.
                    if (timeOut > 0 && lastProgressTime > timeOut) break;
                }

                if (uwr.result == UnityWebRequest.Result.Success)
                {
                    if (uwr.downloadHandler.data != null)
                    {
                        Debug.LogFormat("download {0} sucess data length = {1}", url, uwr.downloadHandler.data.Length);
                        //缓存数据
                        if (!string.IsNullOrEmpty(saveDir))
                        {
                            var tmpFile = UnityEngine.Application.persistentDataPath + "/" + saveDir + "/" + fileShortPath;
                            var dstDir = Path.GetDirectoryName(tmpFile);
                            if (!Directory.Exists(dstDir)) Directory.CreateDirectory(dstDir);
                            File.WriteAllBytes(tmpFile + "_tmp", uwr.downloadHandler.data);
                            File.Move(tmpFile + "_tmp", tmpFile);
                        }

                        return uwr.downloadHandler.data;
                    }

                    // An empty array means success with no data, while null means failure, as in
                    // DownLoadFile.
                    return new byte[0];
                }
                else
                {
                    Debug.LogFormat("download {0} error {1}.", url, uwr.result);
                    return null;
                }
            }
            catch (Exception e)
            {
                Debug.LogFormat("download file request exception {0}", e);
                throw e;
            }
        }

        /// <summary>
        /// cacheDir is appended to persistentDataPath and fileName to that without separators, so
        /// the caller supplies the slashes. downloadResize is appended to the request URL only; the
        /// cache file is always named fileName.
        /// </summary>
        public static async FSTask DownloadAllTypeImage(string fileName, string imageUrl, string cacheDir,
            Action<TextureAsset, byte[]> callback, string downloadResize = "")
        {
            try
            {
                // 路径初始化
                var url = imageUrl;
                var absFileDir = UnityEngine.Application.persistentDataPath + cacheDir;
                if (!Directory.Exists(absFileDir))
                {
                    Directory.CreateDirectory(absFileDir);
                }

                var filePath = absFileDir + fileName;
                var isExist = File.Exists(filePath);

                // On a cache miss the bytes are downloaded, written to filePath and then decoded.
                // On a hit they are read from disk, and both paths end in callback(texture,
                // bytes).
                if (!isExist)
                {
                    // 图片不存在时的下载
                    DownLoadFile(url + downloadResize, async texturebytes =>
                    {
                        if (texturebytes == null)
                        {
                            callback(null, null);
                            return;
                        }

                        if (!isExist)
                        {
                            File.WriteAllBytes(filePath, texturebytes);
                            // The decoder is chosen from filePath's extension, so fileName must
                            // carry ".svg", ".png", ".jpg" or ".jpeg" to get a texture.
                            var tex = await Bytes2Texture(filePath, texturebytes);
                            callback(tex, texturebytes);
                        }
                    });
                }
                else
                {
                    ReadFileFromDisk(filePath, callback);
                }
            }
            catch (Exception e)
            {
                callback(null, null);
                Debug.LogErrorFormat("load image exception : {0}", e.ToString());
            }
        }

        public static async FSTask ReadFileFromDisk(string filePath, Action<TextureAsset, byte[]> callback)
        {
            // The file is read asynchronously and decoded by the extension in its path, and then
            // the texture and raw bytes are passed on together.
            var data = await File.ReadAllBytesAsync(filePath);
            var texture = await Bytes2Texture(filePath, data);
            callback(texture, data);
        }

        /// <summary>
        /// Plain GET with a 30-second timeout and the multi-CDN option. It has no cache and no URL
        /// normalization. The callback gets the data on success, and null on a failed result or an
        /// exception.
        /// </summary>
        public static async FSTask DownLoadFile(string url, Action<byte[]> callback)
        {
            try
            {
                var uwr = WebRequestBase.Get(url, true);
                uwr.certificateHandler = new AppWebRequestCert();
                uwr.timeout = 30;
                await uwr.SendWebRequest().AsTask();

                if (uwr.result == UnityWebRequest.Result.Success)
                {
                    callback(uwr.downloadHandler.data);
                }
                else
                {
                    callback(null);
                }

                //清空uwr
                uwr = null;
            }
            catch (Exception e)
            {
                callback(null);
                Debug.LogErrorFormat("download file request exception {0}", e);
            }
        }

        public static string GetFileShortPath(string url)
        {
            // Backslashes are normalized because Path.GetDirectoryName may return platform
            // separators. A URL with no directory yields an empty dirName, so the result starts
            // with "/", as in "/c.bin".
            var dir = Path.GetDirectoryName(url);
            dir = dir.Replace("\\", "/");
            var dirName = dir.Substring(dir.LastIndexOf('/') + 1);
            var res = dirName + "/" + Path.GetFileName(url);
            return res;
        }

        /// <summary>
        /// The format is chosen by substring, not by suffix, so a name containing ".svg" anywhere
        /// takes the SVG branch. Other extensions produce a TextureAsset whose texture is null.
        /// </summary>
        private static async FSTask<TextureAsset> Bytes2Texture(string fileName, byte[] data)
        {
            Texture2D texture2D = null;
            Rect rect = new Rect();
            var isSVG = false;
            if (fileName.Contains(".svg"))
            {
                isSVG = true;
                var xmlStr = data.GetUTF8StringWithoutBOM();
              // The SVG markup is turned into a string and rendered, giving both a texture and a
              // rect. The rect is passed into the TextureAsset only in this branch.
              var result = await Blockly.SpriteTranslater.GetTexture2D(xmlStr, fileName);
                (texture2D, rect) = result;
                if (texture2D != null) texture2D.wrapMode = TextureWrapMode.Clamp;
                else Debug.LogError("Bytes2Texture SVG Error: " + fileName);
            }
            else if (fileName.Contains(".png") || fileName.Contains(".jpg") || fileName.Contains(".jpeg"))
            {
                // The 1x1 texture is only a starting size; LoadImage resizes it to the decoded PNG
                // or JPG dimensions.
                texture2D = new Texture2D(1, 1, TextureFormat.ARGB32, false);
                texture2D.LoadImage(data);
                if (texture2D != null) texture2D.wrapMode = TextureWrapMode.Clamp;
            }

            if (isSVG)
                return new TextureAsset(texture2D, rect);
            else
                return new TextureAsset(texture2D);
        }
    }
}
