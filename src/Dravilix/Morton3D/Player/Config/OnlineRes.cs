/*
 * Describes one downloadable resource as a URL prefix, a relative path and a suffix, takes its
 * type from the suffix, and maps it to a load path that depends on the mode. Both constructors
 * register the instance in static tables: resources other than .mp4 go into S_OnlineResDict, keyed
 * by full URL, and .mp4 URLs are collected in S_VideoList. When MortonMistakeUtil.isMistake is
 * set, audio is also downloaded to local storage through ResUrlUtils, and GetResourcePath then
 * points at that local copy. AddRef and ReleaseRef keep, in S_OnlineResRefDict, a list of the
 * audio instances that share each path, and unload the sound when the last one is released.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dravilix.Morton3D.Runtime;
using Scripts.Hotfix;
using UnityEngine;
using VeryFS.Framework.Runtime;

namespace Dravilix.Morton3D.Player.Config
{
    public class OnlineRes : IOnlineRes
    {
        public const string TypeAudio = "audio";
        
        /// <summary>
        /// Returns null when httpPre, relativePath or suffix is missing or null, or when reading or
        /// construction throws, so callers must check for null.
        /// </summary>
        public static OnlineRes BuildOnlineRes(IConfig config, bool dynamic = false)
        {
            try
            {
                var httpPre = config.ReadString("httpPre", null);
                var relativePath = config.ReadString("relativePath", null);
                var suffix = config.ReadString("suffix", null);
                if (httpPre != null && relativePath != null && suffix != null)
                {
                    return new OnlineRes(config, dynamic);
                }

            }
            catch (Exception)
            {
                return null;
            }

            return null;
        }
        
        /// <summary>
        /// When not blank, GetResourcePath copies this into questionDirName, overriding any
        /// per-instance value.
        /// </summary>
        public static string previewQtId = string.Empty;
        /// <summary>
        /// Prefix for packed paths; for relativePath a with suffix .png, GetResourcePath gives
        /// course/xxx/image/a.png.
        /// </summary>
        public static string S_ResourcePath = "course/xxx/";

        public static readonly string[] S_ResourceTypes = {
            TypeAudio, //音频：mp3
            "image", //图片：png, jpg, jpeg
            "spine", //骨骼动画：zip（包含图集、skel文件和atlas文件）
            "bin", //二进制数据：bin
            "text"
        };
        
        public static readonly Dictionary<string, OnlineRes> S_OnlineResDict = new Dictionary<string, OnlineRes>(128);

        public static readonly List<string> S_VideoList = new List<string>(); //仅用于批量下载

        public bool dynamic = false;
        
        public OnlineRes(IConfig config, bool dynamic = false)
        {
            // The dynamic flag is kept only while AVGStage.EnableDynamicLoadSound is on.
            this.dynamic = dynamic && AVGStage.EnableDynamicLoadSound;
            httpPre = config.ReadString("httpPre");
            httpPre = httpPre.Replace("\"", "");
            // A prefix without https: gets it in front, so a prefix starting with // becomes an
            // https URL.
            if (!httpPre.Contains("https:"))
            {
                httpPre = "https:" + httpPre;
            }
            relativePath = config.ReadString("relativePath");
            suffix = config.ReadString("suffix");
            var fullURL = GetURL();
            // The first instance registered for a URL stays, unless the check below replaces it
            // with a dynamic one, so lookups find the latest dynamic instance.
            if (!S_OnlineResDict.ContainsKey(fullURL) && suffix != ".mp4")
            {
                S_OnlineResDict[fullURL] = this;
            }
            if (S_OnlineResDict.ContainsKey(fullURL) && suffix != ".mp4" && this.dynamic)
            {
                //可动态加载的资源需要进行替换
                S_OnlineResDict[fullURL] = this;
            }
            if (!S_VideoList.Contains(fullURL) && suffix == ".mp4")
            {
                S_VideoList.Add(fullURL);
            }

            // The suffix includes its dot and is matched ignoring case; any unlisted suffix, .mp4
            // among them, becomes bin.
            switch (suffix.ToLower())
            {
                case ".mp3":
                    type = TypeAudio;
                    break;
                case ".jpg":
                case ".jpeg":
                case ".png":
                    type = "image";
                    break;
                case ".zip":
                    type = "spine";
                    break;
                case ".txt":
                    type = "text";
                    break;
                default:
                    type = "bin";
                    break;
            }
            if (type == TypeAudio)
            {
                if (MortonMistakeUtil.isMistake)
                {
                    // The download is not awaited, and until the file is written GetResourcePath
                    // returns null for this audio.
                    ResUrlUtils.DownloadAudioRes(fullURL, relativePath);
                }
            }
        }

        public OnlineRes(string fullUrl)
        {
            // Splits at the last slash: for dir/b.mp3, httpPre is dir/, relativePath is b and
            // suffix is .mp3, so GetURL rebuilds the same string. This constructor leaves dynamic
            // false and adds no https: prefix.
            httpPre = fullUrl.Substring(0, fullUrl.LastIndexOf('/') + 1);
            relativePath = Path.GetFileNameWithoutExtension(fullUrl);
            suffix = Path.GetExtension(fullUrl);
            if (!S_OnlineResDict.ContainsKey(fullUrl) && suffix != ".mp4")
            {
                S_OnlineResDict[fullUrl] = this;
            }
            if (!S_VideoList.Contains(fullUrl) && suffix == ".mp4")
            {
                S_VideoList.Add(fullUrl);
            }
            switch (suffix.ToLower())
            {
                case ".mp3":
                    type = TypeAudio;
                    break;
                case ".jpg":
                case ".jpeg":
                case ".png":
                    type = "image";
                    break;
                case ".zip":
                    type = "spine";
                    break;
                case ".txt":
                    type = "text";
                    break;
                default:
                    type = "bin";
                    break;
            }
            if (type == TypeAudio)
            {
                if (MortonMistakeUtil.isMistake)
                {
                    ResUrlUtils.DownloadAudioRes(fullUrl, relativePath);
                }
            }
        }

        public override string GetURL()
        {
            return httpPre + relativePath + suffix;
        }

        /// <summary>
        /// 返回资源地址
        /// </summary>
        public override string GetResourcePath()
        {
            if (type == "spine")
            {
                // Spine zips load as prefabs inside a folder named after the resource, e.g.
                // course/xxx/spine/r/r.prefab, in every mode.
                return S_ResourcePath + type + "/" + relativePath +"/"+ relativePath + ".prefab";
            }
            else if(!MortonMistakeUtil.isMistake)
            {
                if(!String.IsNullOrWhiteSpace(previewQtId))
                {
                    // The assignment sticks to the instance, so later calls keep using the preview
                    // directory even after previewQtId is cleared.
                    questionDirName = previewQtId;
                }
                if (String.IsNullOrEmpty(questionDirName))
                {
                    return S_ResourcePath + type + "/" + relativePath + suffix;
                }
                else
                {
                    // Per-question files load from persistent storage through the file protocol,
                    // e.g. questions/q1/image/a.png.
                    string filePath = "questions/" + questionDirName + "/" + type + "/" + relativePath + suffix;
                    var tempFileDir =
                        Path.Combine(Application.persistentDataPath,
                            filePath);
                    return ResourceModule.FileProtocol + tempFileDir;
                    
                    
                }

            }else {
                // In mistake mode, audio gets the webaudio path only after ResUrlUtils has saved
                // its .mp3.bytes file, otherwise null; all other types load straight from the URL.
                if(type == TypeAudio)
                {
                    var webAudioPath = "webaudio/" + relativePath + ".mp3";
                    var tempFileDir = Application.persistentDataPath + "/" + webAudioPath;
                    if (File.Exists(tempFileDir + ".bytes"))
                    {
                        return webAudioPath;
                    }else {
                        return null;
                    }
                }else {
                    return GetURL();
                }
            }
        }

        public string GetOriginResourcePath()
        {
            // Ignores the mode and the question directory. Audio and bin get .bytes appended, e.g.
            // course/xxx/audio/a.mp3.bytes, matching GetPackExtensions.
            if (type == "spine")
            {
                return S_ResourcePath + type + "/" + relativePath + "/" + relativePath + ".prefab";
            }
            var path = S_ResourcePath + type + "/" + relativePath + suffix;
            
            //音频和二进制数据都转成了字节码
            if (type == TypeAudio || type == "bin")
            {
                return path + ".bytes";
            }
            return path;
        }

        /// <summary>
        /// Gives the file extensions a packed file of each type carries; any unknown type falls
        /// back to .bytes, as bin does.
        /// </summary>
        public static string[] GetPackExtensions(string type)
        {
            switch (type)
            {
                case TypeAudio:
                    return new string[] {".mp3.bytes"};
                case "image":
                    return new string[] {".jpg", ".png", ".jpeg"};
                case "spine":
                    return new string[] {".prefab"};
                case "text":
                    return new string[] {".txt"};
                default:
                    return new string[] {".bytes"};
            }
        }

        public void AddRef()
        {
            // Only audio is counted, and only while dynamic loading is enabled; each instance is
            // listed at most once per path.
            if (this.type != TypeAudio) return;
            if (!AVGStage.EnableDynamicLoadSound) return;
            
            List<OnlineRes> list = null;
            var resPath = this.GetResourcePath();
            // A null path, such as mistake-mode audio that has not been downloaded yet, is not
            // tracked.
            if (resPath == null) return;
            if (!S_OnlineResRefDict.ContainsKey(resPath))
            {
                list = new List<OnlineRes>();
                S_OnlineResRefDict[resPath] = list;
            }
            else
            {
                list = S_OnlineResRefDict[resPath];
            }

            if (!list.Contains(this))
            {
                list.Add(this);
            }
        }

        /// <summary>
        /// Scans by instance instead of calling GetResourcePath again, whose result can differ from
        /// the one AddRef stored, e.g. after previewQtId changes.
        /// </summary>
        private string FindRefPath()
        {
            foreach (var kvp in S_OnlineResRefDict)
            {
                if (kvp.Value.Contains(this)) return kvp.Key;
            }
            return null;
        }

        public void ReleaseRef()
        {
            if (this.type != TypeAudio) return;
            if (!AVGStage.EnableDynamicLoadSound) return;
            
            var resPath = this.FindRefPath();

            if (resPath != null && S_OnlineResRefDict.TryGetValue(resPath, out var list))
            {
                list.Remove(this);
                // The sound is unloaded only when the last instance sharing that path releases it.
                if (list.Count == 0)
                {
                    S_OnlineResRefDict.Remove(resPath);
                    if (this.type == TypeAudio)
                    {
                        if (AudioModule.IsSoundExists(resPath))
                        {
                            AudioModule.UnloadSound(resPath);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps each loaded sound path to the OnlineRes instances still holding it.
        /// </summary>
        public static readonly Dictionary<string, List<OnlineRes>> S_OnlineResRefDict = new Dictionary<string, List<OnlineRes>>();

        public static void LogRef()
        {
            HotLog.Debug($"[OnlineRes]Not unloaded object count={S_OnlineResRefDict.Count}");
            foreach (var kvp in S_OnlineResRefDict)
            {
                HotLog.Debug($"[OnlineRes]url={kvp.Key}, refCount={kvp.Value.Count}");
                foreach (var item in kvp.Value)
                {
                    HotLog.Debug($"[OnlineRes]url={kvp.Key}, dynamic={item.dynamic}");
                }
            }
        }
    }
    
    /// <summary>
    /// Fields shared by OnlineRes and WebRes; when set, questionDirName sends OnlineRes paths to a
    /// per-question directory.
    /// </summary>
    public abstract class IOnlineRes
    {
        public string httpPre;
        public string relativePath;
        public string suffix;
        public string type;

        public string questionDirName;

        public abstract string GetResourcePath();

        public abstract string GetURL();
    }
}
