/*
 * Turns a raw URL string into resource fields and a load path that is local or remote. InitData
 * strips quotes, adds https: when neither scheme is present, and, for .jpg, .jpeg, .png or .mp3
 * endings, splits the last path segment into name and extension; an mp3 also starts a ResUrlUtils
 * download. GetResourcePath then prefers files cached under persistent storage.
 */
using System;
using System.IO;
using UnityEngine;
using VeryFS.Framework.Runtime;

namespace Dravilix.Morton3D.Player.Config
{
    public class WebRes : IOnlineRes
    {
        public string url;

        private void InitData(string curl)
        {
            curl = curl.Replace("\"", "");
            if (!curl.Contains("https:") && !curl.Contains("http:"))
            {
                url = "https:" + curl;
            }
            else
            {
                url = curl;
            }

            if (url.EndsWith(".jpg") || url.EndsWith(".jpeg") || url.EndsWith(".png"))
            {
                type = "image";
                var s = url.Split("/");
                // The suffix is kept without its dot: pic.png gives relativePath pic and suffix
                // png. A file name with several dots is cut at the first one.
                relativePath = s[s.Length - 1].Split(".")[0];
                suffix = s[s.Length - 1].Split(".")[1];
            }
            if (url.EndsWith(".mp3"))
            {
                type = "audio";
                var s = url.Split("/");
                relativePath = s[s.Length - 1].Split(".")[0];
                ResUrlUtils.DownloadAudioRes(url, relativePath);
            }
        }

        public WebRes(string curl)
        {
            InitData(curl);
        }

        public WebRes(IConfig config)
        {
            // Uses the config's text form as the URL; for a JsonConfig that is its JSON text,
            // whose quotes InitData strips.
            InitData(config.ToString());
        }

        public override string GetResourcePath()
        {
            // Audio returns the webaudio path whether or not the file exists yet; only a file that
            // exists is also registered as a local sound.
            if (type == "audio")
            {
                var localSoundFilepath = "webaudio/" + relativePath + ".mp3";
                var tempFileDir = Application.persistentDataPath + "/" + localSoundFilepath;
                if (File.Exists(tempFileDir + ".bytes"))
                {
                    MortonMistakeUtil.AddLocalSound(localSoundFilepath);
                    //url已经在JS侧根据AssetBundleEntitiesNative.isSoundExists判断过了，当音频预加载资源可能存在时会优先使用AssetBundleEntitiesNative.getSoundFilePath，因此这里不需要作默认处理
                    return localSoundFilepath;
                }
                else
                {
                    return localSoundFilepath;
                }
            }
            else if (type == "image")
            {
                var localImageFilepath = "webimage/" + relativePath + "." + suffix;
                var tempFileDir = Application.persistentDataPath + "/" + localImageFilepath;
                if (File.Exists(tempFileDir))
                {
                    return
                        ResourceModule.FileProtocol +
                        tempFileDir;
                }
                else
                {
                    // When no cached image exists, the remote URL is returned with _mistake
                    // appended.
                    return url + "_mistake";
                }
            }
            // Any other type, including a URL with no recognised ending whose type stays null,
            // returns the URL unchanged.
            return url;
        }

        public override string GetURL()
        {
            return url;
        }

    }
    
}
