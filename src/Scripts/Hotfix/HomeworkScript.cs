/*
 * Parses graded homework records from JSON and loads remote image or audio files through a local
 * disk cache. ScratchHomewrokInfo.TryParse reads one record's fields and turns its remarks string,
 * which is itself JSON, into a flat list of RemarkItem. Each RemarkItem is typed as text, image or
 * audio from its mime prefix. ScratchOnlineRes fetches a file by URL, reading from or filling a
 * cache keyed by file name under the persistent data path. It then hands audio bytes to the audio
 * module or decodes image bytes into a texture, and Dispose releases whichever of these it loaded.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Diagnostics;
using VeryFS.Framework.Runtime;
using strings = VeryFS.Utilities.I18NEx;
using DG.Tweening;
using FairyGUI;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Random = System.Random;
using UObject = UnityEngine.Object;
namespace Scripts.Hotfix
{
    public class RemarkItem
    {
        public RemarkItemType type = RemarkItemType.Text;
        public string content = "";
        public double length = 0;//音频时长

        /// <summary>
        /// Fills content with the localized default remark; TryParse below adds one of these when a
        /// homework has no remarks.
        /// </summary>
        public RemarkItem()
        {
            content = (string)strings.Str("DefaultRemark");
        }
        /// <summary>
        /// The result of TryParse is ignored, so an item that fails to parse keeps whatever fields
        /// were set before the failure, starting from Text type and empty content.
        /// </summary>
        public RemarkItem(JsonData json)
        {
            TryParse(json);
        }
        /// <summary>
        /// Returns false when any read or cast throws; fields assigned before the throw stay
        /// assigned.
        /// </summary>
        public bool TryParse(JsonData json)
        {
            try
            {
                // Starts empty so a missing mime key falls through to Text, since an empty string
                // starts with neither "image" nor "audio".
                string mime = "";
                if (json.ContainsKey("mime"))
                {
                    mime = (string)json["mime"];
                }
                content = (string)json["content"];

                if (mime.StartsWith("image"))
                {
                    type = RemarkItemType.Image;
                }
                else if (mime.StartsWith("audio"))
                {
                    type = RemarkItemType.Audio;
                    //audio还有meta信息
                }
                else
                {
                    type = RemarkItemType.Text;
                }
                //解析音频时长
                if (type == RemarkItemType.Audio)
                {
                    if (json.ContainsKey("meta"))
                    {
                        if (json["meta"].ContainsKey("length"))
                        {
                            JsonData len = json["meta"]["length"];
                            // The JSON number may be stored as double, long or int, and each needs
                            // its own explicit cast; for example a JSON 12 is read as int and
                            // widened to 12.0.
                            length = len.IsDouble ? (double)len : len.IsLong ? (long)len : (int)len;
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
    public class ScratchHomewrokInfo
    {
        public int id;
        public int unitId;
        public int chapterId;
        public int classId;
        public int courseId;
        public long commitTime; //作业提交时间
        public long ctime; //作业批改时间
        public string mpurl;
        public List<RemarkItem> comments;
        public int score; //得分
        public int teacherId; //作业批改老师id
        public string url; //作业地址
        public string teacherAvatarUrl; //作业批改老师头像
        public string scoreGrading; //作业评星描述
        public bool commented = false; //是否已批改

        /// <summary>
        /// The keys id, unitId, chapterId, classId, courseId, score, mpurl, url, remarks, teacherId
        /// and teacherAvatarUrl are read unconditionally, so if any one is missing or of the wrong
        /// type the method returns false with some fields set.
        /// </summary>
        public bool TryParse(JsonData json)
        {
            try
            {
                id = (int)json["id"];
                unitId = (int)json["unitId"];
                chapterId = (int)json["chapterId"];
                classId = (int)json["classId"];
                courseId = (int)json["courseId"];
                //提交日期为空时为批改阶段
                if (json.ContainsKey("commitTime"))
                {
                    // Left untouched when the key is absent, so a reused object keeps its earlier
                    // value.
                    commitTime = (long)json["commitTime"];
                }
                //批改日期为空时为提交阶段
                if (json.ContainsKey("ctime"))
                {
                    ctime = (long)json["ctime"];
                }
                score = (int)json["score"];
                mpurl = (string)json["mpurl"];
                url = (string)json["url"];
                string remarks = (string)json["remarks"];
                teacherId = (int)json["teacherId"];
                teacherAvatarUrl = (string)json["teacherAvatarUrl"];
                // Reset here so a reused object does not keep a previous record's grading text or
                // flag.
                scoreGrading = "";
                commented = false;
                if (json.ContainsKey("scoreGrading"))
                {
                    scoreGrading = (string)json["scoreGrading"]["description"];
                    string scoreFlag = (string)json["scoreGrading"]["gradingFlag"];
                    // Any grading flag other than "ToBeCommented" counts as graded; with no
                    // scoreGrading key, commented stays false.
                    if (scoreFlag != "ToBeCommented")
                    {
                        commented = true;
                    }
                }
                //comments整理成一个列表
                comments = new List<RemarkItem>();
                if (!string.IsNullOrEmpty(remarks))
                {
                    // The remarks string is parsed again as JSON. Its elements are either single
                    // items or arrays of items, flattened one level: [[a,b],c] yields a, b, c.
                    JsonData remark = JsonMapper.ToObject(remarks);
                    if (remark.IsArray && remark.Count > 0)
                    {
                        for (int i = 0; i < remark.Count; i++)
                        {
                            JsonData c = remark[i];
                            // An empty nested array takes the else branch and is passed whole to
                            // RemarkItem as one entry.
                            if (c.IsArray && c.Count > 0)
                            {
                                for (int j = 0; j < c.Count; j++)
                                {
                                    comments.Add(new RemarkItem(c[j]));
                                }
                            }
                            else
                            {
                                comments.Add(new RemarkItem(c));
                            }
                        }
                    }
                }
                // Guarantees the list is never empty after a successful parse: at least the
                // localized default remark is present.
                if (comments.Count == 0)
                {
                    RemarkItem defaultRemark = new RemarkItem();
                    comments.Add(defaultRemark);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
    }

    public class ScratchOnlineRes
    {
        /// <summary>
        /// Shared by every instance, so all resources cache into one flat folder.
        /// </summary>
        private static readonly string cacheDirectory = UnityEngine.Application.persistentDataPath + "/fileCache/";

        public ScratchOnlineResType Type { get; private set; }
        public string Url { get; private set; }

        public Texture2D Tex { get; set; }

        public ScratchOnlineRes(ScratchOnlineResType type, string url)
        {
            Type = type;
            Url = url;
        }

        /// <summary>
        /// Tries the disk cache first, then downloads on a miss. Returns true only when bytes were
        /// obtained and decoding did not throw.
        /// </summary>
        public async FSTask<bool> LoadRes()
        {
            byte[] data = null;

            // 根据 URL 取文件名作为缓存文件名
            string fileName = Url.Substring(Url.LastIndexOf('/') + 1);
            // Only the part after the last slash is kept, so two URLs ending in the same file name
            // share one cache file.
            string localPath = cacheDirectory + fileName;
            // 读本地缓存目录
            try
            {
                if (!Directory.Exists(cacheDirectory))//是否存在此目录，如果不存在则建立一个文件目录
                    Directory.CreateDirectory(cacheDirectory);

                // A read error is logged and leaves data null, which sends control to the download
                // path.
                if (File.Exists(localPath))
                {
                    data = File.ReadAllBytes(localPath);
                }
            }
            catch (Exception e)
            {
                HotLog.Error("ScratchOnlineRes.LoadRes, Read LocalCache Exception: " + e.Message);
            }

            if (data == null)
            {
                try
                {
                    // The prefix is added only for the request; the cache name and the audio key
                    // still use the bare Url.
                    using (UnityWebRequest webRequest = UnityWebRequest.Get(WebAPI.AddHttpPrefix(Url)))
                    {
                        webRequest.downloadHandler = new DownloadHandlerBuffer();
                        await webRequest.SendWebRequest().AsTask();
                        // On any non-success result data stays null, nothing is cached and the
                        // method returns false.
                        if (webRequest.result == UnityWebRequest.Result.Success)
                        {
                            // data is assigned before the cache write, so a failed write is logged
                            // but the downloaded bytes are still decoded below.
                            data = webRequest.downloadHandler.data;
                            // 保存远程获取的数据到本地缓存目录
                            File.WriteAllBytes(localPath, data);
                        }
                    }
                }
                catch (Exception e)
                {
                    HotLog.Error("ScratchOnlineRes.LoadRes, Download file Exception: " + e.Message);
                }
            }

            if (data != null)
            {
                try
                {
                    if (Type == ScratchOnlineResType.Audio)
                    {
                        // Registered under Url, the same key Dispose uses to unload it.
                        VeryFS.Framework.Runtime.AudioModule.LoadSound(Url, data);
                    }
                    else if (Type == ScratchOnlineResType.Image)
                    {
                        // The 1x1 size is only a starting point; LoadImage resizes the texture to
                        // the decoded image.
                        Tex = new Texture2D(1, 1);
                        Tex.LoadImage(data);
                    }
                    return true;
                }
                catch (Exception e)
                {
                    HotLog.Error("ScratchOnlineRes.LoadRes, load file Exception: " + e.Message);
                }
            }
            return false;
        }

        /// <summary>
        /// Releases the resource loaded by LoadRes; for images, Tex is cleared so a second call
        /// does nothing.
        /// </summary>
        public void Dispose()
        {
            if (Type == ScratchOnlineResType.Audio)
            {
                VeryFS.Framework.Runtime.AudioModule.UnloadSound(Url);
            }
            else if (Type == ScratchOnlineResType.Image)
            {
                if (Tex != null)
                {
                    Object.Destroy(Tex);
                    Tex = null;
                }
            }
        }
    }
}
