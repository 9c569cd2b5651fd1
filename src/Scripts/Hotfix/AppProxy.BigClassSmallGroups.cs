/*
 * Manages two live-class features: a sticker resource zip kept under persistentDataPath/live, and
 * the video windows shown during a windowed quiz. CheckStickerZip compares the extracted folder
 * with the name stored in PlayerPrefs and, when they differ, starts _downloadStickerZip. That
 * method measures the file with a HEAD request, resumes it with a range request and passes the
 * bytes to _unZipStickerFile, which records the folder name per RTC type and posts
 * EVENT_LIVE_ROOM_STICKER_RES_OK. Quiz windows are driven by OnTeacherCourseStartQuiz and torn
 * down by LeaveVideoGroup. Both share m_big_class_small_group_datas and the static counters on
 * StudentBigClassSmallGroupData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using UnityEngine;
using Common;
using LitJson;
using VeryFS.Framework.App;
using Task = System.Threading.Tasks.Task;
using VeryFS.Utilities;
using VeryFS.Framework.Runtime;
using UnityEngine.Video;
using FairyGUI;
using UnityEngine.Networking;
using static UnityEngine.Networking.UnityWebRequest;
using System.Text;
using System.Linq.Expressions;
using DG.Tweening;
using System.Security.Cryptography;
using System.Net.NetworkInformation;
using NativePlatformPlugin;
using DownloadHandler = VeryFS.Framework.App.DownloadHandler;
using LiveCourseNode = Scripts.Hotfix.LiveCourseMorton.LiveCourseNode;
using CourseInfo = Scripts.Hotfix.LiveCourseMorton.CourseInfo;
using Agora.Rtc;


namespace Scripts.Hotfix
{
    public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle
    {
        /// <summary>
        /// Picks the sticker zip URL for the current student RTC type. Any type other than Agora or
        /// Tencent yields an empty string, and CheckStickerZip then reports false without starting
        /// a download.
        /// </summary>
        public string StickerZipUrl { get {
                if (LivePlayerManager.Instance.StudentRtcType == eStudentRtcType.eStudentRtcType_Agora)
                    return m_agora_sticker_zip_url;
                else if (LivePlayerManager.Instance.StudentRtcType == eStudentRtcType.eStudentRtcType_Tencent)
                    return m_tencent_sticker_zip_url;
                return string.Empty;
            } }

        //监测文件是否存在
        public bool CheckStickerZip()
        {
            // An empty URL means there is nothing to fetch, so no download starts.
            if (string.IsNullOrEmpty(StickerZipUrl))
                return false;
            // The zip file and its extracted folder both sit in this directory. For a URL ending
            // in "pack.zip", the zip is live/pack.zip and the folder is live/pack.
            string streamUrl = UnityEngine.Application.persistentDataPath + "/live/";
            if (!Directory.Exists(streamUrl))
            {
                Directory.CreateDirectory(streamUrl);
            }
            string tmpFileName = Path.GetFileName(StickerZipUrl);
            string zipPath = streamUrl + tmpFileName;
            UnityEngine.Debug.LogFormat("CheckStickerZip dir {0} {1}", zipPath, File.Exists(zipPath));
            // When the zip is missing, a download starts. Because _downloadStickerZip is async
            // void, this method returns false at once; completion is announced only through the
            // EVENT_LIVE_ROOM_STICKER_RES_OK notification.
            if (!File.Exists(zipPath))
            {
                _downloadStickerZip(LivePlayerManager.Instance.StudentRtcType);
                return false;
            }
            else
            {
                string unzipFile = Path.GetFileNameWithoutExtension(tmpFileName);
                String unzipPath = streamUrl + unzipFile;
                if (!Directory.Exists(unzipPath))
                {
                    // The zip is present but was never extracted, or the folder was removed.
                    // The download resumes it if it is short, then extracts it.
                    _downloadStickerZip(LivePlayerManager.Instance.StudentRtcType);
                    return false;
                }
                else
                {
                    // True is returned only when the zip exists, its folder exists, and the last
                    // successful extraction for this RTC type stored the same base name. An
                    // extraction that threw midway leaves the stored name unchanged, so the
                    // resource is fetched and extracted again on the next check.
                    if (GetStickerResName() == unzipFile)
                    {
                        return true;
                    }
                    // The folder exists but the stored name differs, for example after the URL
                    // changed. Downloading again re-extracts and rewrites the stored name.
                    _downloadStickerZip(LivePlayerManager.Instance.StudentRtcType);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Downloads the sticker zip, resuming from any partial file, and then extracts it.
        /// isLoadingStickerZip prevents overlapping runs. It is cleared on every exit path after it
        /// has been set: on failure, just before extraction, or in the outer catch.
        /// </summary>
        private async void _downloadStickerZip(eStudentRtcType _type)
        {
            try
            {
                // A second call made while a download is running returns here, so CheckStickerZip
                // can be called repeatedly without starting parallel downloads.
                if (isLoadingStickerZip)
                    return;
                isLoadingStickerZip = true;
                // The URL is read again here, so it follows the RTC type at the moment the
                // download starts. _type only selects the PlayerPrefs key written after
                // extraction.
                string url = StickerZipUrl;
                Debug.LogFormat("downloadStickerZip 开始下载{0}", url);
                string fileName = Path.GetFileName(url);
                string save_dir = UnityEngine.Application.persistentDataPath + "/live/";
                string save_path = save_dir + fileName;
                Debug.LogFormat("downloadStickerZip 下载到{0}", save_path);
                string tmpDir = Path.GetDirectoryName(save_path);
                if (!string.IsNullOrEmpty(tmpDir))
                {
                    if (!Directory.Exists(tmpDir))
                        Directory.CreateDirectory(tmpDir);
                }
                // Total size from the server. It stays 0 when Content-Length is absent or not
                // numeric, and that case is treated as an error below.
                long tmpTotlaSize = 0;

                //发送HEAD获取文件长度
                var req = System.Net.WebRequest.Create(url) as System.Net.HttpWebRequest;
                // A HEAD request returns headers only. Content-Length gives the full size, which
                // decides whether a local file is already complete and scales the progress value.
                req.Method = "HEAD";
                req.AllowWriteStreamBuffering = true;
                using (var resp = req.GetResponse())
                {
                    if (long.TryParse(resp.Headers.Get("Content-Length"), out long ContentLength))
                    {
                        tmpTotlaSize = ContentLength;
                    }
                }
                // Without a known size, completion and progress cannot be judged. The exception is
                // caught below and shown as an error hint.
                if (tmpTotlaSize == 0)
                {
                    throw new Exception("can't find download file");
                }

                bool success = false;

                //检查文件存在
                long curStreamLength = 0;
                // The local length is read once, before the loop. A file as long as the server's
                // size skips the network request and goes straight to extraction.
                if (File.Exists(save_path))
                {
                    FileStream fileStream = new FileStream(save_path, FileMode.Open, FileAccess.Read);
                    curStreamLength = fileStream.Length;
                    fileStream.Close();
                }

                DownloadHandler downloadHandler = null;
                // The loop body ends with an unzip once the file is complete. A failed pass shows
                // the hint and stops, leaving the partial file to be resumed by a later call.
                while (!success)
                {
                    float progress = 0;
                    // Only a file shorter than the remote size triggers a request. A local file
                    // that is equal or longer counts as complete.
                    if (curStreamLength < tmpTotlaSize)
                    {
                        UnityWebRequest request = UnityWebRequest.Get(url);
                        request.timeout = 900;
                        request.disposeDownloadHandlerOnDispose = true;
                        // The custom DownloadHandler is given the save path. The range header
                        // below starts from its CurrLength, so only the missing bytes are
                        // requested.
                        downloadHandler = new DownloadHandler(save_path, null, null, null);
                        // The header asks for bytes from CurrLength to the end. With 4000 bytes
                        // already saved, it reads "bytes=4000-".
                        request.SetRequestHeader("range", $"bytes={downloadHandler.CurrLength}-");
                        request.downloadHandler = downloadHandler;
                        request.SendWebRequest();
                        try
                        {
                            int intProgress = 0;
                            // Polls once per frame until the request finishes or reports an error,
                            // so the download does not block the main thread.
                            while (!request.isDone && request.error == null)
                            {
                                await new WaitForEndOfFrame().AsTask();
                                // Progress is a percentage of the HEAD size. For example,
                                // 2,500,000 of 10,000,000 bytes gives 25, and a new line is logged
                                // only when the whole-number part changes.
                                progress = downloadHandler.CurrLength / (float)tmpTotlaSize * 100;
                                if (intProgress != (int)progress)
                                {
                                    intProgress = (int)progress;
                                    Debug.LogFormat("downloadStickerZip 下载进度{0}%", intProgress);
                                }
                            }
                            // A request that finished without an error counts as success. The file
                            // is not compared against the HEAD size again.
                            if (request.error == null)
                            {
                                success = true;
                                progress = 1;
                            }
                            else
                            {
                                success = false;
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Info("ForeUpdate wrong " + e.Message);
                        }
                        // The handler is closed before the request is aborted and disposed, so the
                        // partial file is released and a later call can reopen it to resume.
                        downloadHandler.Close();
                        request.Abort();
                        request.Dispose();
                    }
                    else
                    {
                        success = true;
                        progress = 1;
                    }
                    // The body runs at most once. Failure breaks out here, and success falls
                    // through to extraction with success already true, which ends the loop.
                    if (!success)
                    {
                        if (isInLiveCourse)
                            VeryFacade.Instance.ShowHint("下载视频特效失败，请检查网络！", true);
                        isLoadingStickerZip = false;
                        break;
                    }
                    Debug.LogFormat("downloadStickerZip 下载完成{0}", save_path);
                    // The flag is cleared before extraction so that an exception thrown while
                    // reading the file cannot leave it set.
                    isLoadingStickerZip = false;
                    // The whole zip is read into memory. The folder name passed on is the zip name
                    // without its extension, which matches what CheckStickerZip compares against.
                    _unZipStickerFile(File.ReadAllBytes(save_path), Path.GetFileNameWithoutExtension(fileName), _type);
                }
            }
            catch (System.Exception e)
            {
                // Clearing the flag here lets a later CheckStickerZip call retry after a HEAD
                // failure or any other exception.
                isLoadingStickerZip = false;
                Debug.LogErrorFormat("downloadStickerZip error {0} {1}", e.Message, e.StackTrace);
                if (isInLiveCourse)
                    VeryFacade.Instance.ShowHint("下载视频特效错误: " + e.Message, false);
            }
        }
        /// <summary>
        /// Extracts the zip bytes into live/&lt;_fileName&gt;. It then records _fileName under the
        /// PlayerPrefs key for _type and posts EVENT_LIVE_ROOM_STICKER_RES_OK. Any exception is
        /// logged, and it skips both the record and the notification.
        /// </summary>
        private void _unZipStickerFile(byte[] _data, string _fileName, eStudentRtcType _type)
        {
            try
            {
                UnityEngine.Debug.LogFormat("_unZipStickerFile");
                string zipFolder = UnityEngine.Application.persistentDataPath + "/live/" + _fileName;
                // Removes an earlier extraction first, so files that are no longer in the new zip
                // do not remain beside the new ones.
                if (Directory.Exists(zipFolder))
                {
                    Directory.Delete(zipFolder, true);
                }
                using (Stream stream = new MemoryStream(_data))
                {
                    // Entry names are decoded with GB2312 through the ZipArchive encoding
                    // parameter, so names stored in that code page come out as the intended file
                    // names.
                    var encoding = System.Text.Encoding.GetEncoding("GB2312"); //这里一定要传入Encoding类型的参数，不然会出错
                    using (System.IO.Compression.ZipArchive archive = new System.IO.Compression.ZipArchive(stream, System.IO.Compression.ZipArchiveMode.Read, false, encoding))
                    {
                        // Each entry's resolved path must start with this full path. An entry such
                        // as "../x.png" resolves outside the folder and is skipped.
                        string rootPrefix = Path.GetFullPath(zipFolder + "/");
                        foreach (var entry in archive.Entries)
                        {
                            // Backslashes are turned into forward slashes so that entries written
                            // with Windows separators still form subfolders.
                            string fullname = entry.FullName.Replace("\\", "/");
                            FileInfo fileInfo = new FileInfo(zipFolder + "/" + fullname);
                            UnityEngine.Debug.LogFormat("fullname {0}, fileInfo {1}", fullname, fileInfo.FullName);
                            if (!fileInfo.FullName.StartsWith(rootPrefix, StringComparison.Ordinal))
                            {
                                Debug.LogErrorFormat("_unZipStickerFile skip entry outside folder {0}", fullname);
                                continue;
                            }
                            // The entry's parent folder is created even for directory entries, so
                            // empty folders in the zip still appear on disk.
                            if (!fileInfo.Directory.Exists)
                            {
                                fileInfo.Directory.Create();
                            }
                            //获取文件名
                            string filen = Path.GetFileName(fullname);
                            // Directory entries end in a separator and have no file name. They
                            // have nothing to write.
                            if (string.IsNullOrEmpty(filen))
                            {
                                continue;
                            }
                            using (Stream temp = entry.Open())
                            {
                                using (MemoryStream ts = new MemoryStream())
                                {
                                    //temp copy重写，读取流中数据,写入ts流
                                    temp.CopyTo(ts);
                                    //将ts流转换为byte[]类型的数组
                                    byte[] decompressBytes = ts.ToArray();
                                    //使用IO中的文件流写入类
                                    File.WriteAllBytes(fileInfo.FullName, decompressBytes);
                                }
                            }
                        }
                    }
                }
                // The key depends on the RTC type, and GetStickerResName reads it with the same
                // split: Tencent uses its own key and every other type shares the default key.
                if (_type == eStudentRtcType.eStudentRtcType_Tencent)
                    PlayerPrefs.SetString("LiveStickerResFileTencent", _fileName);
                else
                    PlayerPrefs.SetString("LiveStickerResFile", _fileName);
                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_STICKER_RES_OK");
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat(" UnZip prefile exception {0}", ex.ToString());
            }
        }
        /// <summary>
        /// Returns the folder name recorded by the last successful extraction for the current RTC
        /// type, or an empty string if none was recorded.
        /// </summary>
        public string GetStickerResName()
        {
            if (LivePlayerManager.Instance.StudentRtcType == eStudentRtcType.eStudentRtcType_Tencent)
                return PlayerPrefs.GetString("LiveStickerResFileTencent", string.Empty);
            return PlayerPrefs.GetString("LiveStickerResFile", string.Empty);
        }
        /// <summary>
        /// Builds the analytics properties for live events on top of the common set. If any step
        /// throws, the error is logged and the partly filled dictionary is still returned.
        /// </summary>
        public Dictionary<string, object> BuildLiveTrackProperties()
        {
            var dic = BuildCommonTrackProperties(false);
            try
            {
                if (CurLiveClassInfo != null)
                {
                    dic["liveid"] = CurLiveClassInfo.liveId;
                    // class_id is set here and then overwritten in both branches below. When
                    // courseInfo exists, the course's class id takes its place.
                    dic["class_id"] = CurLiveClassInfo.classId;
                    dic["live_sessionid"] = LivePlayerManager.Instance.SessionId;
                    dic["watch_mode"] = CurLiveClassInfo.IsRecord ? "replay" : "live";
                    dic["live_type"] = _getLiveTypeTrackName(CurLiveClassInfo);
                    if (CurLiveClassInfo.courseInfo != null)
                    {
                        dic["class_id"] = CurLiveClassInfo.courseInfo.classId;
                        dic["subject_id"] = CurLiveClassInfo.courseInfo.subject;
                        dic["reference_lesson_moban"] = CurLiveClassInfo.courseInfo.templateId;
                        dic["reference_lesson_unit"] = CurLiveClassInfo.courseInfo.unitId;
                        dic["relevancy_lesson"] = CurLiveClassInfo.courseInfo.unitId;
                    }
                    else
                    {
                        dic["class_id"] = CurLiveClassInfo.classId;
                        dic["subject_id"] = 0;
                        dic["reference_lesson_moban"] = 0;
                        dic["reference_lesson_unit"] = 0;
                        dic["relevancy_lesson"] = 0;
                    }
                    var data = LivePlayerManager.Instance.SelfStudentData;
                    // Microphone state is "no_device" when audio does not work, "close" when it is
                    // muted or locked, and "open" otherwise. The camera state below uses the same
                    // rule.
                    if (!data.AudioWork)
                        dic["mic_state"] = "no_device";
                    else
                        dic["mic_state"] = (data.AudioMute || data.AudioLock) ? "close" : "open";
                    if (!data.VideoWork)
                        dic["cam_state"] = "no_device";
                    else
                        dic["cam_state"] = (data.VideoMute || data.VideoLock) ? "close" : "open";
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("BuildLiveTrackProperties error {0}", e.ToString());
            }
            return dic;
        }
        /// <summary>
        /// Posts EVT_STUDENT_PARTAKE_HAND_UP only when the flag actually changes, so repeated calls
        /// with the same value send nothing.
        /// </summary>
        public void SetShowingVideoGroup(bool _in)
        {
            if (IsShowingVideoGroup != _in)
            {
                IsShowingVideoGroup = _in;
                VeryFacade.Instance.SendNotification("EVT_STUDENT_PARTAKE_HAND_UP");
            }
        }
        /// <summary>
        /// Applies a group assignment to the current quiz node's windows. It first clears the
        /// previous surfaces, then creates one data entry per slot, binds a surface to the window
        /// whose id matches the slot's objectId, and resets the static tallies used by the
        /// stop-quiz report.
        /// </summary>
        public void UpdateBigClassSmallGroupMsg(JsonData _json)
        {
            // Messages without both keys are ignored without logging.
            if (_json.ContainsKey("groupId") && _json.ContainsKey("groupInfo"))
            {
                // Replies are accepted only while InEnterVideoGroup is true.
                // OnTeacherCourseStartQuiz and _waitLiveCourseNode set it before a group request
                // goes out.
                if (!InEnterVideoGroup)
                {
                    Debug.LogErrorFormat("UpdateBigClassSmallGroupMsg error InEnterVideoGroup false");
                    return;
                }
                Debug.LogFormat("UpdateBigClassSmallGroupMsg {0}", _json.ToJson());
                ClearVideoGroup();
                // The node is looked up only during quiz status. Outside it, curNode is null, so
                // slots are still recorded but bound to no window.
                LiveCourseNode curNode = isInQuizStatus ? GetLiveCourseNode(currentQuizNodeId) : null;
                string groupid = _json.ReadString("groupId", "");
                // The group channel name is "gc_" followed by the server group id. For example,
                // group 12 becomes "gc_12". The one group connection is renamed in place, so a
                // new group's channel is joined only after the old one is left.
                if (LivePlayerManager.Instance.GroupLiveRoomRc.channelId != "gc_" + groupid)
                    LivePlayerManager.Instance.CurLivePlayer?.LeaveLiveRoomGroup(LivePlayerManager.Instance.GroupLiveRoomRc);
                LivePlayerManager.Instance.GroupLiveRoomRc.channelId = "gc_" + groupid;
                JsonData _data = _json["groupInfo"];
                JsonData slots = _data["slots"];
                // These tallies are static and are rebuilt on every update. AllCount counts the
                // node's windows, RealCount counts slots whose source does not start with "4", and
                // RealUids collects a comma-separated list of source names.
                StudentBigClassSmallGroupData.AllCount = 0;
                StudentBigClassSmallGroupData.RealCount = 0;
                StudentBigClassSmallGroupData.RealUids = string.Empty;
                if (curNode != null && curNode.soLiveWindows != null)
                {
                    foreach (var window in curNode.soLiveWindows)
                    {
                        Debug.LogFormat("curNode window objectId {0}", window.id);
                        StudentBigClassSmallGroupData.AllCount++;
                    }
                }
                else
                {
                    Debug.LogFormat("没有soLiveWindows数据  curNode {0} curNode.soLiveWindows {1}", curNode != null, curNode?.soLiveWindows != null);
                }
                for (int i = 0; i < slots.Count; i++)
                {
                    var info = slots[i];
                    StudentBigClassSmallGroupData data = new StudentBigClassSmallGroupData();
                    data.ObjectId = info.ReadInt("objectId", 0);
                    data.VideoSourceName = info.ReadString("videoSource", "");
                    data.Name = info.ReadString("nickName", "");
                    data.Avatar = info.ReadString("avatar", "");
                    m_big_class_small_group_datas.Add(data);
                    // Every slot is added to the list and counted here, whether or not a window
                    // matches its objectId.
                    if (!data.VideoSourceName.StartsWith("4"))
                    {
                        StudentBigClassSmallGroupData.RealCount++;
                    }
                    if (curNode != null && curNode.soLiveWindows != null)
                    {
                        foreach (var window in curNode.soLiveWindows)
                        {
                            // A slot is bound only to a window that has a loader. Several windows
                            // with the same id would each get the same surface rebound in turn.
                            if (window.id == data.ObjectId && window.gLoader != null)
                            {
                                if (data.Video == null)
                                    data.Video = LivePlayerManager.Instance.CreateVideoSurface();
                                data.Video.SetFGUILoader(window.gLoader);
                                data.Com = window.gLoader.parent;
                                // The student's own slot is the one whose source equals "5"
                                // followed by UserId, for example "51001" for user 1001. It shows
                                // the local primary camera with uid 0 and no channel, and it uses
                                // the profile's nickname and avatar instead of the slot's.
                                if (data.VideoSourceName == "5" + UserId.ToString())
                                {
                                    SetShowingVideoGroup(true);
                                    data.Video.SetForUser(0, string.Empty, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY);
                                    window.textField.text = UserInfo.nickname;
                                    window.icon.url = UserInfo.childAvatar;
                                    StudentBigClassSmallGroupData.RealUids += data.VideoSourceName + ",";
                                    TrackSelfVideoUpType("modun_fake_raise_hand_stage");
                                }
                                else if (data.VideoSourceName.StartsWith("4"))
                                {
                                    window.textField.text = data.Name;
                                    window.icon.url = data.Avatar;
                                    uint tmpUid = uint.Parse(data.VideoSourceName);
                                    data.Video.SetForUser(tmpUid, CurLiveClassInfo.liveId, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE);
                                    LivePlayerManager.Instance.MuteRemoteVideoStream(tmpUid, false);
                                    LivePlayerManager.Instance.MuteRemoteAudioStream(tmpUid, false);
                                }
                                else
                                {
                                    window.textField.text = data.Name;
                                    window.icon.url = data.Avatar;
                                    uint tmpUid = uint.Parse(data.VideoSourceName);
                                    data.Video.SetForUser(tmpUid, LivePlayerManager.Instance.GroupLiveRoomRc.channelId, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE);
                                    StudentBigClassSmallGroupData.RealUids += data.VideoSourceName + ",";
                                }
                                data.Video.SetEnable(true);
                            }
                        }
                    }
                }
                // Joining or leaving is checked only when the student is listed and at least one
                // other user is in the group.
                var userIds = _data["userIds"];
                bool isSelfInGroup = false;
                for (int i = 0; i < userIds.Count; i++)
                {
                    long uid = ((long)userIds[i]);
                    if (uid == UserId)
                    {
                        isSelfInGroup = true;
                    }
                }
                if (isSelfInGroup && userIds.Count > 1)
                {
                    LivePlayerManager.Instance.CheckIsJoinOrLeaveGroup();
                }

                // Start time for the durations reported by _sendBigClassSmallGroupTrack.
                StudentBigClassSmallGroupData.BeginTime = Time.realtimeSinceStartup;
            }
        }
        /// <summary>
        /// Fills the quiz windows without a server group, using the node's objWindows tuples. Item4
        /// is matched against the window id, Item1 equal to "REAL" marks the student's own camera,
        /// and Item5 is the remote uid for every other match.
        /// </summary>
        public void UpdateBigClassSmallNoGroup()
        {
            // Grouping is off on this path. This also undoes the true value that
            // _waitLiveCourseNode sets before calling here.
            InEnterVideoGroup = false;
            ClearVideoGroup();
            if (currentQuizNode == null || currentQuizNode.courseInfo == null || currentQuizNode.courseInfo.objWindows == null)
            {
                Debug.LogErrorFormat("UpdateBigClassSmallNoGroup null");
                return;
            }
            LiveCourseNode curNode = isInQuizStatus ? GetLiveCourseNode(currentQuizNodeId) : null;

            // objWindows comes from currentQuizNode's course info, while the windows come from the
            // node looked up by currentQuizNodeId.
            List<(string, string, string, int, long, string)> vids = currentQuizNode.courseInfo.objWindows;
            StudentBigClassSmallGroupData.AllCount = 0;
            StudentBigClassSmallGroupData.RealCount = 0;
            // RealUids stays empty on this path. AllCount counts every window, and RealCount
            // counts only the windows that show the student's own camera.
            StudentBigClassSmallGroupData.RealUids = string.Empty;
            if (curNode != null && curNode.soLiveWindows != null && vids != null)
            {
                foreach (var window in curNode.soLiveWindows)
                {
                    StudentBigClassSmallGroupData.AllCount++;
                    foreach (var item in vids)
                    {
                        if (item.Item4 == window.id && window.gLoader != null)
                        {
                            //现实自己
                            if (item.Item1 != null && item.Item1 == "REAL")
                            {
                                // A "REAL" match is skipped once RealCount is above 1. The first
                                // two such windows show the camera and later ones do not. Because
                                // continue moves to the next tuple, another tuple with the same
                                // window id can still fill that window.
                                if (StudentBigClassSmallGroupData.RealCount > 1)
                                {
                                    continue;
                                }
                            }
                            StudentBigClassSmallGroupData data = new StudentBigClassSmallGroupData();
                            data.ObjectId = window.id;
                            data.Com = window.gLoader.parent;
                            m_big_class_small_group_datas.Add(data);
                            if (data.Video == null)
                                data.Video = LivePlayerManager.Instance.CreateVideoSurface();
                            data.Video.SetFGUILoader(window.gLoader);
                            if (item.Item1 != null && item.Item1 == "REAL")
                            {
                                data.Name = UserInfo.nickname;
                                data.Avatar = UserInfo.childAvatar;
                                data.Video.SetForUser(0, string.Empty, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY);
                                data.Video.SetEnable(true);
                                SetShowingVideoGroup(true);
                                StudentBigClassSmallGroupData.RealCount++;
                                TrackSelfVideoUpType("modun_fake_raise_hand_stage");
                            }
                            else
                            {
                                data.VideoSourceName = item.Item5.ToString();
                                data.Name = window.virtualUser != null ? window.virtualUser.name : string.Empty;
                                data.Avatar = window.virtualUser != null ? window.virtualUser.avatarUrl : string.Empty;
                                // Item5 is printed as text and parsed back to uint, so a value
                                // outside the uint range would throw here.
                                uint tmpUid = uint.Parse(data.VideoSourceName);
                                data.Video.SetForUser(tmpUid, CurLiveClassInfo.liveId, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE);
                                data.Video.SetEnable(true);
                                LivePlayerManager.Instance.MuteRemoteVideoStream(tmpUid, false);
                                LivePlayerManager.Instance.MuteRemoteAudioStream(tmpUid, false);
                            }
                            window.textField.text = data.Name;
                            window.icon.url = data.Avatar;
                            // Each window takes only its first usable tuple. The break leaves the
                            // inner loop and moves on to the next window.
                            break;
                        }
                    }
                }
            }
            else
            {
                Debug.LogFormat("没有soLiveWindows数据  curNode {0} curNode.soLiveWindows {1}", curNode != null, curNode?.soLiveWindows != null);
            }

            StudentBigClassSmallGroupData.BeginTime = Time.realtimeSinceStartup;
        }
        /// <summary>
        /// Starts the windowed-quiz display for a course. Only LiveWindow courses with at least one
        /// objWindow get past the first check. Replays show only the student's own camera, grouped
        /// courses request a group from the server, and the rest fill windows locally.
        /// </summary>
        public void OnTeacherCourseStartQuiz(CourseInfo _info)
        {
            if (_info == null || _info.businessType != "LiveWindow" || _info.objWindows == null || _info.objWindows.Count == 0)
                return;
            Debug.LogFormat("OnTeacherCourseStartQuiz {0}", _info.needGrouping);
            if (CurLiveClassInfo != null && CurLiveClassInfo.IsRecord)
            {
                //回放
                if (_info.businessType == "LiveWindow")
                {
                    // In replay, both branches end in _waitLiveCourseNode with the same action.
                    // The first branch only sets InEnterVideoGroup earlier.
                    if (isInQuizStatus && GetLiveCourseNode(currentQuizNodeId) != null)
                    {
                        InEnterVideoGroup = true;
                        _waitLiveCourseNode(_info, () =>
                        {
                            _bigClassSmallGroupForReplay();
                        });
                    }
                    else
                    {
                        _waitLiveCourseNode(_info, () =>
                        {
                            _bigClassSmallGroupForReplay();
                        });
                    }
                }
            }
            else if (_info.needGrouping)
            {
                // If the node is already there, the flag is set before sending so that the reply
                // passes the InEnterVideoGroup check in UpdateBigClassSmallGroupMsg. Otherwise,
                // _waitLiveCourseNode sets the flag once the windows are ready.
                if (isInQuizStatus && GetLiveCourseNode(currentQuizNodeId) != null)
                {
                    InEnterVideoGroup = true;
                    SendBigClassSmallGroupMsg(_info);
                }
                else
                {
                    _waitLiveCourseNode(_info, () =>
                    {
                        SendBigClassSmallGroupMsg(_info);
                    });
                }

            }
            else
            {
                InEnterVideoGroup = false;
                if (isInQuizStatus && GetLiveCourseNode(currentQuizNodeId) != null)
                {
                    UpdateBigClassSmallNoGroup();
                }
                else
                {
                    _waitLiveCourseNode(_info, () =>
                    {
                        UpdateBigClassSmallNoGroup();
                    });
                }
            }
        }
        /// <summary>
        /// Polls once a second until the current quiz node exists and at least one of its windows
        /// has a loader. It then sets InEnterVideoGroup and runs _action once. If quiz status ends
        /// first, the loop exits and _action never runs.
        /// </summary>
        private async void _waitLiveCourseNode(CourseInfo _info, Action _action)
        {
            while (isInQuizStatus)
            {
                if (GetLiveCourseNode(currentQuizNodeId) == null)
                {
                    Debug.Log("GetLiveCourseNode null 等待有了 再请求");
                    await FSTask.Delay(1000);
                    continue;
                }
                // The node is looked up again after the null check because the quiz node can
                // change between polls.
                LiveCourseNode curNode = GetLiveCourseNode(currentQuizNodeId);
                bool init = false;
                if (curNode != null && curNode.soLiveWindows != null)
                {
                    foreach (var window in curNode.soLiveWindows)
                    {
                        if (window.gLoader != null)
                        {
                            init = true;
                            break;
                        }
                    }
                }
                if (!init)
                {
                    Debug.Log("GetLiveCourseNode window.gLoader null 等待有了 再请求");
                    await FSTask.Delay(1000);
                    continue;
                }
                InEnterVideoGroup = true;
                _action();
                break;
            }
        }
        /// <summary>
        /// Stopping the quiz always goes through LeaveVideoGroup, which reports the session before
        /// clearing it.
        /// </summary>
        public void OnTeacherCourseStopQuiz()
        {
            Debug.LogFormat("OnTeacherCourseStopQuiz");
            LeaveVideoGroup();
        }
        /// <summary>
        /// Destroys every surface, mutes the "4" sources again after they were unmuted for display,
        /// empties the list and clears the showing flag. An empty list makes this a no-op, so the
        /// flag is not touched.
        /// </summary>
        public void ClearVideoGroup()
        {
            if (m_big_class_small_group_datas.Count > 0)
            {
                foreach (var data in m_big_class_small_group_datas)
                {
                    if (data.Video != null)
                    {
                        data.Video.Destroy();
                        data.Video = null;
                    }
                    if (data.VideoSourceName.StartsWith("4"))
                    {
                        uint tmpUid = uint.Parse(data.VideoSourceName);
                        LivePlayerManager.Instance.MuteRemoteVideoStream(tmpUid, true);
                        LivePlayerManager.Instance.MuteRemoteAudioStream(tmpUid, true);
                    }
                }
                m_big_class_small_group_datas.Clear();
                SetShowingVideoGroup(false);
            }
        }
        /// <summary>
        /// The report is sent before ClearVideoGroup because it only runs while the list still has
        /// entries. The join or leave check runs only when a group had been entered.
        /// </summary>
        public void LeaveVideoGroup()
        {
            if (m_big_class_small_group_datas.Count > 0)
            {
                _sendBigClassSmallGroupTrack();
            }
            ClearVideoGroup();
            if (InEnterVideoGroup)
            {
                InEnterVideoGroup = false;
                LivePlayerManager.Instance.CheckIsJoinOrLeaveGroup();
            } 
        }
        /// <summary>
        /// Resets the group state without muting remote streams or checking the group connection.
        /// Unlike ClearVideoGroup, it clears both flags even when the list is empty.
        /// </summary>
        public void UnInitVideoGroup()
        {
            InEnterVideoGroup = false;
            SetShowingVideoGroup(false);
            if (m_big_class_small_group_datas.Count > 0)
            {
                foreach (var data in m_big_class_small_group_datas)
                {
                    if (data.Video != null)
                    {
                        data.Video.Destroy();
                        data.Video = null;
                    }
                }
                m_big_class_small_group_datas.Clear();
            }
        }
        /// <summary>
        /// Sends the grouping request built from the course info into the group live-room
        /// conversation. sourceId is filled from chapterId, and role is the live role as an
        /// integer.
        /// </summary>
        public void SendBigClassSmallGroupMsg(CourseInfo _info)
        {
            Debug.Log("SendBigClassSmallGroupMsg");
            var sourceData = new JsonData
            {
                ["page"] = 7,
                ["classId"] = _info.classId,
                ["unitId"] = _info.unitId,
                ["chapterId"] = _info.chapterId,
                ["sourceId"] = _info.chapterId,
                ["parentSourceId"] = _info.parentSourceId,
                ["questionStage"] = _info.questionStage,
                ["businessKey"] = _info.businessKey,
                ["businessType"] = _info.businessType,
            };
            var groupMsgParam = new JsonData
            {
                ["25"] = sourceData,
                ["math"] = 0,
                ["role"] = (int)CurLiveClassInfo.LiveRole,
            };
            LivePlayerManager.Instance.SendLiveMsg(ConversationType.ct_GrpLiveRoom, MsgType.mt_TeacherPPTFeedback, groupMsgParam, "", false, "", false, true);
        }
        /// <summary>
        /// Every entry whose surface uid matches gets the new enable state. Tencent surfaces also
        /// have Changed set before SetEnable is called.
        /// </summary>
        public void OnGroupUserVideoEnable(uint _id, bool _enable)
        {
            foreach (var data in m_big_class_small_group_datas)
            {
                if (data.Video != null && data.Video.Uid == _id)
                {
                    if (data.Video is RtcTencentVideoSurface tencentSurface)
                    {
                        tencentSurface.Changed = true;
                        tencentSurface.SetEnable(_enable);
                    }
                    else
                        data.Video.SetEnable(_enable);
                }
            }
        }
        /// <summary>
        /// Hides and destroys the first entry whose surface uid matches and which has a container.
        /// The break is needed because removing an item from a List while a foreach runs over it
        /// would make the next step of the loop throw.
        /// </summary>
        public void OnMp4Offline(uint _id)
        {
            foreach (var data in m_big_class_small_group_datas)
            {
                if (data.Video != null && data.Video.Uid == _id && data.Com != null)
                {
                    data.Com.visible = false;
                    data.Video.Destroy();
                    m_big_class_small_group_datas.Remove(data);
                    break;
                }
            }
        }
        /// <summary>
        /// Reports the finished quiz session. Nothing is sent without class info or during a
        /// replay.
        /// </summary>
        private void _sendBigClassSmallGroupTrack()
        {
            if (CurLiveClassInfo == null)
                return;
            if (CurLiveClassInfo.IsRecord)
                return;
            Dictionary<string, object> properties = BuildLiveTrackProperties();
            // fy_time is 0 when no real participant was shown. Otherwise, like tl_time, it is the
            // time elapsed since BeginTime; for example, BeginTime 100.0 and now 160.5 give 60.5.
            if (StudentBigClassSmallGroupData.RealCount == 0)
                properties["fy_time"] = 0;
            else
                properties["fy_time"] = Time.realtimeSinceStartup - StudentBigClassSmallGroupData.BeginTime;
            properties["tl_time"] = Time.realtimeSinceStartup - StudentBigClassSmallGroupData.BeginTime;
            properties["tm_yq_number"] = StudentBigClassSmallGroupData.AllCount;
            properties["tm_sj_number"] = StudentBigClassSmallGroupData.RealCount;
            // The remaining windows are AllCount minus RealCount. For example, 6 windows with 2
            // real participants give 4.
            properties["tm_sc_number"] = StudentBigClassSmallGroupData.AllCount - StudentBigClassSmallGroupData.RealCount;
            properties["fz_uid"] = StudentBigClassSmallGroupData.RealUids;
            SensorsAnalytics.SensorsDataAPI.Track("lk_fz_exercises", properties);
        }
        /// <summary>
        /// Replay shows only the student's own camera in the first window that has a loader, and
        /// hides the containers of all later windows that have one. The data entry is added before
        /// the loop, so it stays in the list without a surface when no window has a loader.
        /// </summary>
        private void _bigClassSmallGroupForReplay()
        {
            Debug.Log("_bigClassSmallGroupForReplay");
            LiveCourseNode curNode = isInQuizStatus ? GetLiveCourseNode(currentQuizNodeId) : null;
            if (curNode != null && curNode.soLiveWindows != null)
            {
                StudentBigClassSmallGroupData data = new StudentBigClassSmallGroupData();
                m_big_class_small_group_datas.Add(data);
                int count = 0;
                foreach (var window in curNode.soLiveWindows)
                {
                    if (window.gLoader == null)
                        continue;
                    if (count == 0)
                    {
                        if (data.Video == null)
                            data.Video = LivePlayerManager.Instance.CreateVideoSurface();
                        data.Video.SetFGUILoader(window.gLoader);
                        data.Com = window.gLoader.parent;
                        // This uses childNickname, while the live paths show nickname.
                        window.textField.text = UserInfo.childNickname;
                        window.icon.url = UserInfo.childAvatar;
                        data.Video.SetForUser(0, string.Empty, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA_PRIMARY);
                        data.Video.SetEnable(true);
                        data.Com.visible = true;
                    }
                    else
                    {
                        (window.gLoader.parent as GObject).visible = false;
                    }
                    count++;
                }
            }
        }
        /// <summary>
        /// Sends the st_video_on_stage event with the live properties plus the given stage type.
        /// </summary>
        public void TrackSelfVideoUpType(string _type)
        {
            var properties = BuildLiveTrackProperties();
            properties["type_on_stage"] = _type;
            SensorsAnalytics.SensorsDataAPI.Track("st_video_on_stage", properties);
        }
    }
}
