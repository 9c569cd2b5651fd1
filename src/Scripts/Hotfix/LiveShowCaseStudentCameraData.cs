/*
 * Tracks the live room's on-stage video state from server messages in four stores. Datas holds the
 * current user's camera mask entry, Mp4Videos holds backup mp4 streams, MultiActiveVideos holds
 * multi-active slots, and TeacherIntroVideo holds one teacher intro player. UpdateData handles
 * add, change, del and clear, and UpdateStateDataByHeartbeat replays the full list. Both send each
 * list item through _updateItem and then run _checkMultiActiveSendGroup on the last multi-active
 * item remembered in m_cur_multi_active. Other states carry group assignments read by
 * _checkMultiActiveInGroup. Changes are followed by facade notifications so views can redraw.
 */
using System;
using System.Collections.Generic;
using Common;
using FairyGUI;
using LitJson;
using SensorsAnalytics;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class LiveShowCaseStudentCameraData
    {
        /// <summary>
        /// Keyed by user id, while removal and lookup by Id scan the values. _updateItem keys every
        /// entry it adds by the current user's id, so this class alone never creates more than one
        /// entry.
        /// </summary>
        public Dictionary<string, LiveDataVideoShowStudent> Datas = new Dictionary<string, LiveDataVideoShowStudent>();
        /// <summary>
        /// Keyed by the stream Uid read from the item, not by Id. The *ById helpers therefore scan
        /// the values.
        /// </summary>
        public Dictionary<string, LiveDataVideoShowMp4> Mp4Videos = new Dictionary<string, LiveDataVideoShowMp4>();
        /// <summary>
        /// Keyed by Id. Each value's Index is the item's position in the list that last carried it,
        /// and group slots are matched against that position.
        /// </summary>
        public Dictionary<string, LiveDataVideoMultiActive> MultiActiveVideos = new Dictionary<string, LiveDataVideoMultiActive>();
        public LiveDataTeacherIntroVideo TeacherIntroVideo = null;
        public LiveShowCaseStudentCameraData()
        {

        }

        /// <summary>
        /// Reset to null before each list pass and overwritten by every multi-active item, so only
        /// the last such item in a list decides the grouping step that follows the loop.
        /// </summary>
        private JsonData m_cur_multi_active = null;

        /// <summary>
        /// Each state string selects one branch. An unknown state falls through to the group
        /// handling at the end, so any message that is not add, change, del or clear is read as
        /// group info.
        /// </summary>
        public void UpdateData(string state, Msg _msg, JsonData _data)
        {
            Debug.LogFormat("LiveShowCaseStudentCameraData UpdateData {0}", _data.ToJson());
            if (state == "add")
            {
                if (_data.ContainsKey("list"))
                {
                    JsonData items = _data["list"];
                    if (items != null && items.IsArray)
                    {
                        // Cleared first, so a list with no multi-active item leaves
                        // _checkMultiActiveSendGroup with nothing to act on.
                        m_cur_multi_active = null;
                        for (int i = 0; i < items.Count; i++)
                        {
                            JsonData item = items[i];
                            // Passing true makes maskcamera items send the tracking event and a
                            // mask notification whose payload is true.
                            _updateItem(item, true, i);
                        }
                        // Runs only after the loop, so it sees the final multi-active item of the
                        // list.
                        _checkMultiActiveSendGroup();
                    }
                }
            }
            else if (state == "change")
            {
                // A missing id reads as an empty string. Every store is checked on its own, so one
                // message updates each entry whose Id matches.
                string id = _data.ReadString("id", "");
                LiveDataVideoShowStudent data = GetDataById(id);
                if(data != null)
                {
                    data.ReadDataMask(_data);
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_MASK_UPDATE", data);
                }
                LiveDataVideoShowMp4 data_mp4 = GetMp4DataById(id);
                if(data_mp4 != null)
                {
                    data_mp4.ReadData(_data);
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_MP4_UPDATE", null);
                }
                LiveDataVideoMultiActive data_multi_active = GetMultiActiveDataById(id);
                if (data_multi_active != null)
                {
                    data_multi_active.Data.ReadDataMask(_data);
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_MULTI_ACTIVE_UPDATE", null);
                }
                if (TeacherIntroVideo != null && TeacherIntroVideo.Id == id)
                {
                    // Once the intro has finished playing, later change messages for it are
                    // dropped, so the finished record is not overwritten.
                    if(TeacherIntroVideo.MainPlayer != null 
                        && TeacherIntroVideo.MainPlayer.State == LiveReplayMediaPlayerState.PlayComplete)
                    {
                        return;
                    }

                    TeacherIntroVideo.Data.ReadDataMask(_data);
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_TEACHER_INTRO_UPDATE", null);
                }
            }
            else if (state == "del")
            {
                if (_data.ContainsKey("ids"))
                {
                    JsonData items = _data["ids"];
                    if (items != null && items.IsArray)
                    {
                        // Fetched once for the whole loop and used to spot removal of the current
                        // user's own entry.
                        AppProxy appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
                        for (int i = 0; i < items.Count; i++)
                        {
                            string id = (string)items[i];
                            LiveDataVideoShowStudent data = GetDataById(id);
                            if (data != null)
                            {
                                _removeDatasById(id);
                                // Only removal of the current user's entry turns the drag state
                                // off and refreshes the mask view. Entries of other users are
                                // removed silently.
                                if (data.UserId == appProxy.UserId.ToString())
                                {
                                    LivePlayerManager.Instance.SetStudentInDrag(false, data.UserId, false);
                                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_MASK_UPDATE", null);
                                }
                            }
                            LiveDataVideoShowMp4 data_mp4 = GetMp4DataById(id);
                            if (data_mp4 != null)
                            {
                                _removeMp4DatasById(id);
                                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_MP4_UPDATE", null);
                            }

                            LiveDataVideoMultiActive data_multi_active = GetMultiActiveDataById(id);
                            if (data_multi_active != null)
                            {
                                _removeMultiActiveDatasById(id);
                                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_MULTI_ACTIVE_UPDATE", null);
                            }

                            if (TeacherIntroVideo != null && TeacherIntroVideo.Id == id)
                            {
                                // Passes false, so UnInit does not detach the container from its
                                // parent, unlike Clear, which passes true.
                                TeacherIntroVideo.UnInit(false);
                                TeacherIntroVideo = null;
                                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_TEACHER_INTRO_UPDATE", null);
                            }
                        }

                    }
                }
            }
            else if (state == "clear")
            {
                // The drag flag is reset only if the current user had an entry, while Datas is
                // emptied either way.
                if (Datas.ContainsKey(LivePlayerManager.Instance.SelfStudentData.UserId))
                    LivePlayerManager.Instance.SelfStudentData.IsShowInDrag = false;
                Datas.Clear();
                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_MASK_UPDATE", null);
                ClearMp4();
                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_MP4_UPDATE", null);

                ClearMultiActive();
                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_MULTI_ACTIVE_UPDATE", null);

                if (TeacherIntroVideo != null)
                {
                    TeacherIntroVideo.UnInit(false);
                    TeacherIntroVideo = null;
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_TEACHER_INTRO_UPDATE", null);
                }
            }
            else
            {
                // Group assignment messages are expected to arrive here, with inGroup, groupInfo
                // and groupId at the top level.
                _checkMultiActiveInGroup(_data);
            }
        }

        /// <summary>
        /// Items go through _updateItem with _add false, so no tracking event is sent and the mask
        /// notification payload is null.
        /// </summary>
        public void UpdateStateDataByHeartbeat(Msg _msg, JsonData _data)
        {
            Debug.LogFormat("LiveShowCaseStudentCameraData UpdateStateDataByHeartbeat {0}", _data.ToJson());
            if (_data.ContainsKey("list"))
            {
                JsonData items = _data["list"];
                if (items != null && items.IsArray)
                {
                    m_cur_multi_active = null;
                    for (int i = 0; i < items.Count; i++)
                    {
                        JsonData item = items[i];
                        _updateItem(item, false, i);
                    }
                    _checkMultiActiveSendGroup();
                }
                else
                {
                    // 停止
                    if (Datas.ContainsKey(LivePlayerManager.Instance.SelfStudentData.UserId))
                    {
                        // In this branch Datas is emptied and the mask update is sent only when
                        // the current user had an entry. The "clear" state empties Datas
                        // regardless.
                        LivePlayerManager.Instance.SelfStudentData.IsShowInDrag = false;
                        Datas.Clear();
                        VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_MASK_UPDATE", null);
                    }

                    ClearMp4();
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_MP4_UPDATE", null);

                    ClearMultiActive();
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_MULTI_ACTIVE_UPDATE", null);

                    if (TeacherIntroVideo != null)
                    {
                        // Releases the intro player the same way the "del" and "clear" states do,
                        // keeping the container attached.
                        TeacherIntroVideo.UnInit(false);
                        TeacherIntroVideo = null;
                        VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_TEACHER_INTRO_UPDATE", null);
                    }
                }
            }
        }

        /// <summary>
        /// Scans values because Datas is keyed by user id. It returns the first entry with a
        /// matching Id, or null when none exists.
        /// </summary>
        public LiveDataVideoShowStudent GetDataById(string _id)
        {
            foreach (KeyValuePair<string, LiveDataVideoShowStudent> data in Datas)
            {
                if (data.Value.Id == _id)
                {
                    return data.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Scans values because Mp4Videos is keyed by Uid. It returns the first match or null.
        /// </summary>
        public LiveDataVideoShowMp4 GetMp4DataById(string _id)
        {
            foreach (KeyValuePair<string, LiveDataVideoShowMp4> data in Mp4Videos)
            {
                if (data.Value.Id == _id)
                {
                    return data.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first entry whose Id matches, or null.
        /// </summary>
        public LiveDataVideoMultiActive GetMultiActiveDataById(string _id)
        {
            foreach (KeyValuePair<string, LiveDataVideoMultiActive> data in MultiActiveVideos)
            {
                if (data.Value.Id == _id)
                {
                    return data.Value;
                }
            }
            return null;
        }

        private void _removeDatasById(string _id)
        {
            foreach (KeyValuePair<string, LiveDataVideoShowStudent> data in Datas)
            {
                if (data.Value.Id == _id)
                {
                    // Removing during foreach is safe only because the break follows at once, so
                    // the enumerator never advances after the change.
                    Datas.Remove(data.Key);
                    break;
                }
            }
        }

        private void _removeMp4DatasById(string _id)
        {
            foreach (KeyValuePair<string, LiveDataVideoShowMp4> data in Mp4Videos)
            {
                if (data.Value.Id == _id)
                {
                    Mp4Videos.Remove(data.Key);
                    // The removed pair is still held in data, so its Uid can be muted after
                    // removal. uint.Parse throws if Uid is not a non-negative decimal number
                    // within uint range.
                    LivePlayerManager.Instance.MuteRemoteVideoStream(uint.Parse(data.Value.Uid), true);
                    LivePlayerManager.Instance.MuteRemoteAudioStream(uint.Parse(data.Value.Uid), true);
                    break;
                }
            }
        }

        private void _removeMultiActiveDatasById(string _id)
        {
            foreach (KeyValuePair<string, LiveDataVideoMultiActive> data in MultiActiveVideos)
            {
                if (data.Value.Id == _id)
                {
                    MultiActiveVideos.Remove(data.Key);

                    // A Uid starting with "4" is muted as a remote stream. "0" is the value the
                    // grouping code gives the slot showing the current user, so removing that slot
                    // leaves the video group instead.
                    if (data.Value.Uid.StartsWith("4"))
                    {
                        LivePlayerManager.Instance.MuteRemoteVideoStream(uint.Parse(data.Value.Uid), true);
                        LivePlayerManager.Instance.MuteRemoteAudioStream(uint.Parse(data.Value.Uid), true);
                    }
                    else if(data.Value.Uid == "0")
                    {
                        AppProxy appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
                        // The group flag is cleared before CheckIsJoinOrLeaveGroup is called, so
                        // that call runs with the flag already false.
                        appProxy.InEnterVideoGroup = false;
                        LivePlayerManager.Instance.CheckIsJoinOrLeaveGroup();
                        appProxy.SetShowingVideoGroup(false);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Full reset used outside the message flow. Unlike the "clear" state, it resets the drag
        /// flag unconditionally, sends no mp4 or multi-active notification, and disposes the intro
        /// container by passing true to UnInit.
        /// </summary>
        public void Clear()
        {
            LivePlayerManager.Instance.SelfStudentData.IsShowInDrag = false;
            Datas.Clear();
            VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_MASK_UPDATE", null);
            ClearMp4();
            ClearMultiActive();
            if (TeacherIntroVideo != null)
            {
                TeacherIntroVideo.UnInit(true);
                TeacherIntroVideo = null;
                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_TEACHER_INTRO_UPDATE", null);
            }
        }

        public void ClearMp4()
        {
            // Every mp4 stream is muted before the dictionary is emptied, mirroring the unmute
            // done when _updateItem adds it.
            foreach (KeyValuePair<string, LiveDataVideoShowMp4> data in Mp4Videos)
            {
                LivePlayerManager.Instance.MuteRemoteVideoStream(uint.Parse(data.Value.Uid), true);
                LivePlayerManager.Instance.MuteRemoteAudioStream(uint.Parse(data.Value.Uid), true);
            }
            Mp4Videos.Clear();
        }

        public void ClearMultiActive()
        {
            m_cur_multi_active = null;
            // With no slots it returns early, so group leave and CheckIsJoinOrLeaveGroup run only
            // when multi-active slots existed.
            if (MultiActiveVideos.Count == 0) return;
            foreach (KeyValuePair<string, LiveDataVideoMultiActive> data in MultiActiveVideos)
            {
                // Only Uids starting with "4" were unmuted as remote streams, so only those are
                // muted back.
                if (data.Value.Uid.StartsWith("4"))
                {
                    LivePlayerManager.Instance.MuteRemoteVideoStream(uint.Parse(data.Value.Uid), true);
                    LivePlayerManager.Instance.MuteRemoteAudioStream(uint.Parse(data.Value.Uid), true);
                }
            }
            MultiActiveVideos.Clear();

            AppProxy appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
            appProxy.InEnterVideoGroup = false;
            LivePlayerManager.Instance.CheckIsJoinOrLeaveGroup();
            appProxy.SetShowingVideoGroup(false);
        }

        /// <summary>
        /// Index is the list position stored by _updateItem. The first entry with that position is
        /// returned, or null.
        /// </summary>
        public LiveDataVideoMultiActive GetVideoMultiActiveByIndex(int _index)
        {
            foreach (KeyValuePair<string, LiveDataVideoMultiActive> data in MultiActiveVideos)
            {
                if (data.Value.Index == _index)
                {
                    return data.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// _index is stored only for multi-active items. _add is true for the "add" state and false
        /// for heartbeats.
        /// </summary>
        private void _updateItem(JsonData item, bool _add, int _index  = -1)
        {
            AppProxy appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
            string type = item.ReadString("type", "");
            string id = item.ReadString("id", "");
            if(type == "maskcamera")
            {
                JsonData info = item["info"];
                if(info != null)
                {
                    int scene = info.ReadInt("scene");
                    bool needupdate = false;
                    string backupStreamUid = string.Empty;
                    // For scene 2 the self camera is shown only when the hand-up count is above
                    // zero and both audio and video work. Otherwise the backup stream id is read
                    // so the mp4 is shown instead. For example, a count of 1 with broken video
                    // gives needupdate false plus a backup mp4. Other scenes always show the
                    // camera and never add an mp4.
                    if(scene == 2)
                    {
                        // 举手前的特殊画面看大班那边有没有课堂贡献类活动
                        LiveDataEngagement LiveDataEngagement = LivePlayerManager.Instance.GetLiveData<LiveDataEngagement>((MsgType)33, true);
                        if (LiveDataEngagement.QuickHandUpData.StudentHandUpTimes > 0)
                        {
                            LiveStudentData lsd = LivePlayerManager.Instance.SelfStudentData;
                            if (lsd.AudioWork && lsd.VideoWork)
                                needupdate = true;
                            else
                            {
                                needupdate = false;
                                backupStreamUid = info.ReadString("backupStreamUid");
                            }
                        }
                        else
                        {
                            backupStreamUid = info.ReadString("backupStreamUid");
                        }
                        // 上报埋点
                        if (_add)
                        {
                            // Wrapped so that a failure while building or sending the event is
                            // only logged and the item is still applied.
                            try
                            {
                                Dictionary<string, object> _properties = appProxy.BuildLiveTrackProperties();
                                // Records which source was chosen: the student's own camera or the
                                // recorded footage.
                                _properties["xs_content"] = needupdate ? "own_cam_video" : "video_footage";
                                _properties["xs_jushou"] = needupdate;
                                appProxy.FillCommonTrackProperties(_properties, false);
                                SensorsDataAPI.Track("wst_video", _properties);
                            }
                            catch(Exception e)
                            {
                                Debug.LogErrorFormat("send wst_video track error {0}", e.ToString());
                            }
                        }
                    }
                    else
                    {
                        needupdate = true;
                    }
                    // 如果是在初始化时的连麦视频，则不显示学生视频，只显示mp4
                    if(needupdate)
                    {
                        LiveDataVideoShowStudent data = new LiveDataVideoShowStudent();
                        data.UserId = appProxy.UserId.ToString();
                        data.ReadDataMask(item);
                        // Overwrites an existing key rather than calling Add, which would throw on
                        // a duplicate key during heartbeats.
                        if (Datas.ContainsKey(data.UserId))
                            Datas[data.UserId] = data;
                        else
                            Datas.Add(data.UserId, data);
                        LivePlayerManager.Instance.SetStudentInDrag(true, data.UserId, true);
                        // A true payload marks a fresh add, and null marks a heartbeat refresh.
                        if (_add)
                            VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_MASK_UPDATE", true);
                        else
                            VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_MASK_UPDATE", null);
                        if(scene == 2)
                            ((AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy")).TrackSelfVideoUpType("fake_raise_hand_stage");
                        else
                            ((AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy")).TrackSelfVideoUpType("fake_single_stage");
                    }

                    // mp4是一起的
                    if (!string.IsNullOrEmpty(backupStreamUid))
                    {
                        // Stored under the Uid read from the item, not under backupStreamUid
                        // itself. The unmute calls are undone by _removeMp4DatasById and ClearMp4.
                        LiveDataVideoShowMp4 data = new LiveDataVideoShowMp4();
                        data.ReadData(item);
                        if (Mp4Videos.ContainsKey(data.Uid))
                            Mp4Videos[data.Uid] = data;
                        else
                            Mp4Videos.Add(data.Uid, data);
                        VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_MP4_UPDATE", null);
                        LivePlayerManager.Instance.MuteRemoteVideoStream(uint.Parse(data.Uid), false);
                        LivePlayerManager.Instance.MuteRemoteAudioStream(uint.Parse(data.Uid), false);
                    }
                }

                
            }
            else if (type == "multi-active")
            {
                // A new object replaces any earlier one with the same Id, so Name and Uid values
                // set by the grouping code are dropped until the next group step.
                LiveDataVideoMultiActive data = new LiveDataVideoMultiActive();
                data.ReadData(item);
                data.Index = _index;
                if (MultiActiveVideos.ContainsKey(data.Id))
                    MultiActiveVideos[data.Id] = data;
                else
                    MultiActiveVideos.Add(data.Id, data);
                m_cur_multi_active = item;
            }
            else if(type == "teacher-intro-video")
            {
                // Only the first sighting creates the wrapper and starts the URL fetch. Later
                // items just refresh Data, so the fetch runs once per wrapper.
                if(TeacherIntroVideo == null)
                {
                    TeacherIntroVideo = new LiveDataTeacherIntroVideo();
                    TeacherIntroVideo.ReadData(item);
                    VeryFacade.Instance.SendNoLogNotification("EVENT_LIVE_ROOM_VIDEO_TEACHER_INTRO_UPDATE", null);
                    // Not awaited, so the rest of the list is processed while the address is
                    // fetched.
                    _requestTeacherIntroVideoUrl();
                }
                else
                {
                    TeacherIntroVideo.ReadData(item);
                    VeryFacade.Instance.SendNoLogNotification("EVENT_LIVE_ROOM_VIDEO_TEACHER_INTRO_UPDATE", null);
                }
            }
        }

        private void _checkMultiActiveSendGroup()
        {
            // Nothing to do when the last list carried no multi-active item.
            if (m_cur_multi_active == null) return;
            string _type = m_cur_multi_active.ReadString("type");
            if (_type == "multi-active")
            {
                JsonData info = m_cur_multi_active["info"];
                if (info != null)
                {
                    bool needGrouping = info.ReadBool("needGrouping");
                    // When grouping is needed, team info is requested for the engagement, unless
                    // InEnterVideoGroup is already set.
                    if (needGrouping)
                    {
                        Debug.Log("MultiActiveSendGroup 0");
                        if ((VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).InEnterVideoGroup)
                            return;

                        string engagementId = info.ReadString("engagementId");
                        JsonData msgData = new JsonData();
                        msgData["34"] = new JsonData()
                        {
                            ["status"] = "getTeamInfo",
                            ["engagementId"] = engagementId,
                        };
                        Debug.Log("MultiActiveSendGroup 1");
                        LivePlayerManager.Instance.SendLiveMsg(ConversationType.GPGroup, MsgType.EXTEND_DIY_DATA, msgData, "", false, "", false, true);
                    }
                    else
                    {
                        // Without grouping, the current user fills the first Real slot only if the
                        // hand-up count is above zero and both audio and video work. For example,
                        // a count of 0 leaves all slots as read. Either way, views refresh and "4"
                        // streams are unmuted.
                        bool isSelfVideoOk = false;
                        LiveStudentData lsd = LivePlayerManager.Instance.SelfStudentData;
                        if (lsd.AudioWork && lsd.VideoWork) isSelfVideoOk = true;

                        LiveDataEngagement LiveDataEngagement = LivePlayerManager.Instance.GetLiveData<LiveDataEngagement>((MsgType)33, true);
                        Debug.LogFormat("MultiActiveNoGroup {0} {1}", LiveDataEngagement.QuickHandUpData.StudentHandUpTimes, isSelfVideoOk);
                        if (LiveDataEngagement.QuickHandUpData.StudentHandUpTimes > 0 & isSelfVideoOk)
                        {
                            foreach (KeyValuePair<string, LiveDataVideoMultiActive> data in MultiActiveVideos)
                            {
                                if (data.Value.Real)
                                {
                                    AppProxy appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
                                    data.Value.Name = appProxy.UserInfo.nickname;
                                    // Setting Uid to "0" marks this slot as showing the current
                                    // user, which _removeMultiActiveDatasById treats as leaving
                                    // the group.
                                    data.Value.Uid = "0";
                                    appProxy.SetShowingVideoGroup(true);
                                    break;
                                }
                            }
                        }

                        VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_MULTI_ACTIVE_UPDATE", null);
                        MuteMultiActiveInGroupAudioAndVideo();
                    }
                }
            }
        }

        private void _checkMultiActiveInGroup(JsonData _json)
        {
            // Messages without an inGroup key are ignored, with no notification.
            if (_json.ContainsKey("inGroup"))
            {
                bool inGroup = _json.ReadBool("inGroup");
                if (inGroup && _json.ContainsKey("groupInfo"))
                {
                    JsonData groupInfo = _json["groupInfo"];
                    JsonData userIds = groupInfo["userIds"];
                    // Only groups with more than one user get per-slot mapping. A missing userIds
                    // array or one with a single user falls back to placing the current user in
                    // the first Real slot.
                    if(userIds!=null && userIds.IsArray && userIds.Count > 1)
                    {
                        AppProxy appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
                        JsonData slots = groupInfo["slots"];
                        // Slot i is matched to the entry whose Index is i. For example, if slot 1
                        // has videoSource "5" plus the current user's id, the entry at Index 1
                        // gets the nickname and Uid "0". Any other "5"-prefixed source is stored
                        // verbatim. Slots without that prefix leave entries unchanged.
                        for (int i = 0; i < slots.Count; i++)
                        {
                            JsonData slot = slots[i];
                            string videoSource = slot.ReadString("videoSource");
                            if ( videoSource != null && videoSource.StartsWith("5"))
                            {
                                LiveDataVideoMultiActive data = GetVideoMultiActiveByIndex(i);
                                if(data != null)
                                {
                                    data.Name = slot.ReadString("nickName");
                                    if(videoSource == "5" + appProxy.UserId.ToString())
                                        data.Uid = "0";
                                    else
                                        data.Uid = videoSource;
                                }
                            }
                        }
                        // 自己收到的流
                        for (int i = 0; i < userIds.Count; i++)
                        {
                            // The group channel is joined only when the current user appears in
                            // userIds and groupId is non-empty. The loop stops at the first match.
                            long uid = (long)userIds[i];
                            if (uid == appProxy.UserId)
                            {
                                string groupId = _json.ReadString("groupId");
                                if (!string.IsNullOrEmpty(groupId))
                                {
                                    appProxy.InEnterVideoGroup = true;
                                    // The channel id is assigned before CheckIsJoinOrLeaveGroup is
                                    // called, so that call runs with the new channel.
                                    LivePlayerManager.Instance.GroupLiveRoomRc.channelId = "gc_" + groupId;
                                    LivePlayerManager.Instance.CheckIsJoinOrLeaveGroup();
                                    appProxy.SetShowingVideoGroup(true);
                                }
                                break;
                            }
                        }
                        VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_MULTI_ACTIVE_UPDATE", null);
                        MuteMultiActiveInGroupAudioAndVideo();
                    }
                    else
                    {
                        foreach (KeyValuePair<string, LiveDataVideoMultiActive> data in MultiActiveVideos)
                        {
                            if (data.Value.Real)
                            {
                                AppProxy appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
                                data.Value.Name = appProxy.UserInfo.nickname;
                                data.Value.Uid = "0";
                                appProxy.SetShowingVideoGroup(true);
                                break;
                            }
                        }
                        VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_MULTI_ACTIVE_UPDATE", null);
                        MuteMultiActiveInGroupAudioAndVideo();
                    }
                }
                else
                {
                    // When inGroup is false or groupInfo is missing, only the views refresh and
                    // the "4" streams are unmuted.
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_MULTI_ACTIVE_UPDATE", null);
                    MuteMultiActiveInGroupAudioAndVideo();
                }
            }
        }

        /// <summary>
        /// Passes false to both calls, so it turns on the remote streams of every slot whose Uid
        /// starts with "4". Slots holding "0" or "5"-prefixed Uids are skipped.
        /// </summary>
        public void MuteMultiActiveInGroupAudioAndVideo()
        {
            foreach (KeyValuePair<string, LiveDataVideoMultiActive> data in MultiActiveVideos)
            {
                if (data.Value.Uid.StartsWith("4"))
                {
                    LivePlayerManager.Instance.MuteRemoteVideoStream(uint.Parse(data.Value.Uid), false);
                    LivePlayerManager.Instance.MuteRemoteAudioStream(uint.Parse(data.Value.Uid), false);
                }
            }
        }

        private async FSTask _requestTeacherIntroVideoUrl()
        {
            AppProxy appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
            int classId = 0;
            int unitSequence = 0;
            int courseLevel = 0;
            // Without course info, no request is made and the intro stays without a URL or player.
            if(appProxy.CurLiveClassInfo != null 
                && appProxy.CurLiveClassInfo.courseInfo != null)
            {
                classId = appProxy.CurLiveClassInfo.courseInfo.classId;
                unitSequence = appProxy.CurLiveClassInfo.courseInfo.unitSequence;
                courseLevel = appProxy.CurLiveClassInfo.courseInfo.courseLevel;
            }
            else
            {
                return;
            }

            string url = await appProxy.GetTeacherIntroVideo(classId, unitSequence, courseLevel);
            Debug.LogFormat("requestTeacherIntroVideoUrl {0}", url);

            // Checked after the await because the intro may have been removed or cleared while the
            // request was pending. In that case the result is dropped.
            if (TeacherIntroVideo == null) return;
            TeacherIntroVideo.Url = url;
            // Url is stored even when empty, but the player is created and opened only for a
            // non-empty address. Init leaves any existing player in place.
            if (string.IsNullOrEmpty(url)) return;
            TeacherIntroVideo.Init();
            TeacherIntroVideo.MainPlayer.OpenSrc(TeacherIntroVideo.Url, 0);
            VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_TEACHER_INTRO_UPDATE", true);
        }

    }

}
