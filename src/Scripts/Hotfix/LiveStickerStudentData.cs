/*
 * Tracks the local client's view of a live-room sticker draw. A static table, loaded from JSON by
 * LoadConfigs, maps sticker ids to a name, odds, cover image URL and SDK resource key. Instance
 * state (State, Id, GetStickerRes) and a per-user icon URL map are updated from room messages in
 * UpdateData or from heartbeat snapshots in UpdateStateDataByHeartbeat. Views learn of each change
 * through facade notifications. LoadConfigs must run before either update, because GetConfig
 * resolves icon URLs only from the loaded table.
 */
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.App;
using Random = UnityEngine.Random;
using Common;
using LitJson;

#pragma warning disable 1591

namespace Scripts.Hotfix
{
    public class LiveStickerStudentData
    {
        /// <summary>
        /// 贴纸数据
        /// </summary>

        public static Dictionary<int, string> StickerRes = new Dictionary<int, string>()
        {
            {1, "sticker_superbanzhang"},
            {2, "sticker_bianchengmofashi"},
            {3, "sticker_boshimao"},
            {4, "sticker_huangguan"},
            {5, "sticker_kaifeiji"},
            {6, "sticker_mofashi"},
            {7, "sticker_saiboyanjing"},
            {8, "sticker_tuerduo"},
            {9, "sticker_yuhangyuan"},
            {10, "sticker_zhongzixuanshou"},
            {11, "sticker_dianzan"},

        };

        /// <summary>
        /// Draw id as sent by the server. It is set on start or by a heartbeat, emptied on stop,
        /// and echoed back by SendPickStickerMsg.
        /// </summary>
        public string Id;
        /// <summary>
        /// 奖励资源
        /// </summary>
        public string GetStickerRes;

        /// <summary>
        /// 全局状态 状态 0:未开始 1:已经开始,可以抽取
        /// </summary>
        public int State = 0;

        // <userId,资源URL>
        private Dictionary<string, string> m_students_icon = new Dictionary<string, string>();

        /// <summary>
        /// 配置数据管理
        /// </summary>
        private static Dictionary<int, LiveStickerStudentConfig> m_configs =
            new Dictionary<int, LiveStickerStudentConfig>();

        public static Dictionary<int, LiveStickerStudentConfig> LiveStickerConfigs
        {
            get { return m_configs; }
        }

        //加载关卡配置表
        public static void LoadConfigs(JsonData _json)
        {
            // Clearing first makes a reload replace the table. A duplicate id within one payload
            // still makes Dictionary.Add throw.
            m_configs.Clear();
            if (_json != null)
            {
                for (int i = 0; i < _json.Count; i++)
                {
                    JsonData json = _json[i];
                    LiveStickerStudentConfig config = new LiveStickerStudentConfig();
                    config.Id = (int)json["id"];
                    config.Name = (string)json["name"];
                    // The detail field is itself a JSON string, so it is parsed a second time to
                    // reach odds and coverImage.
                    JsonData detail = JsonMapper.ToObject((string)json["detail"]);
                    config.Odds = detail.ReadFloat((string)"odds");
                    config.Url = (string)detail["coverImage"];
                    //对Sdk资源进行设置
                    if (StickerRes.ContainsKey(config.Id))
                        config.SdkResKey = StickerRes[config.Id];
                    m_configs.Add(config.Id, config);
                }
            }
            else
            {
                Debug.LogWarningFormat("没有视频贴花数据");
            }
        }


        /// <summary>
        /// Returns null for ids not loaded; every caller skips the icon update in that case.
        /// </summary>
        public static LiveStickerStudentConfig GetConfig(int _id)
        {
            if (m_configs.ContainsKey(_id))
                return m_configs[_id];
            return null;
        }

        ///发起:status 抽奖状态 发起时返回start
        //id 贴纸ID
        //"content": {
//            "poolId": 1,//贴纸id
//            "odds":0.257,//贴纸概率
//            "detail":{
//                "sticker":[],//特效
//                "coverImage":"1",//贴纸图片
//                "odds":0.3,权重占比
//                "tmpUrl":""//临时url
        //}
        //抽奖开始时间
        public void UpdateData(Msg _msg, JsonData _data)
        {
            // In recorded classes the whole message is ignored, so sticker state never changes
            // there.
            var tLiveProxy =
                VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            if (tLiveProxy.CurLiveClassInfo != null && tLiveProxy.CurLiveClassInfo.IsRecord)
                return;
            Debug.LogFormat("LiveStickerStudentData UpdateData {0}", _data.ToJson());
            // Only the statuses start, stop and partake are handled; any other status, or no
            // status, does nothing.
            if (_data.ContainsKey("status") && (string)_data["status"] == "start")
            {
                // Start opens the draw and announces it, then has AppProxy check the sticker zip.
                State = 1;
                Id = (string)_data["id"];
                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_STICKER_SEND");
                (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy)
                    .CheckStickerZip();
            }

            else if (_data.ContainsKey("status") && (string)_data["status"] == "stop")
            {
                // Stop resets every field and clears the video effect with an empty key. STOP is
                // sent before the icon map is cleared, and UPDATE_STUDENT is sent after it, with
                // no body.
                State = 0;
                Id = string.Empty;
                GetStickerRes = string.Empty;
                LivePlayerManager.Instance.SetVideoEffectObj(string.Empty);
                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_STICKER_STOP");
                m_students_icon.Clear();
                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_STUDENT");
            }
            else if (_data.ContainsKey("status") && (string)_data["status"] == "partake")
            {
                // A partake echoing the local user's own pick carries the user's sticker. A
                // partake from another user only updates that user's icon.
                if (_msg.From == LivePlayerManager.Instance.SelfStudentData.UserId)
                {
                    //roomStatus{"step":1,"result":1, "id":12, "stickerBoxUserStatus":{"id":1, "step":1, "result":1,//1.领取成功 0.领取已结束 2.已参与过
                    //stickerBoxUserStatus //userID 
                    JsonData stickerBoxUserStatus = _data["stickerBoxUserStatus"];
                    if (stickerBoxUserStatus != null)
                    {
                        var stickID = stickerBoxUserStatus.ReadInt("id");
                        //收到贴纸id保存
                        if (StickerRes.ContainsKey(stickID))
                        {
                            // The OPEN notification, which carries the status object, depends on
                            // StickerRes. The icon depends on the loaded configs. The two checks
                            // are independent, so either can happen without the other.
                            GetStickerRes = StickerRes[stickID];
                            VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_STICKER_OPEN",
                                stickerBoxUserStatus);
                        }

                        //获取ICON图片
                        LiveStickerStudentConfig config = GetConfig(stickID);
                        if (config != null)
                        {
                            _addStudentIcon(LivePlayerManager.Instance.SelfStudentData.UserId,
                                config.Url);
                        }
                    }
                }
                else //学生加入贴纸
                {
                    JsonData stickerBoxUserStatus = _data["stickerBoxUserStatus"];
                    if (stickerBoxUserStatus != null)
                    {
                        var stickID = stickerBoxUserStatus.ReadInt("id");
                        //获取ICON图片
                        LiveStickerStudentConfig config = GetConfig(stickID);
                        if (config != null)
                        {
                            // The icon is stored even if the student is unknown; the per-student
                            // notification goes out only when GetStudentData finds that student.
                            _addStudentIcon(_msg.From, config.Url);
                            LiveStudentData studentData =
                                LivePlayerManager.Instance.GetStudentData(_msg.From);
                            if (studentData != null)
                                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_STUDENT",
                                    studentData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 由 心跳更新状态
        /// </summary>
        public void UpdateStateDataByHeartbeat(JsonData _data)
        {
            Debug.LogFormat("LiveStickerStudentData UpdateStateDataByHeartbeat {0}",
                _data.ToJson());
            // Applies the snapshot only when no draw is active locally. This restores a client
            // that joined or reconnected mid-draw.
            if (State == 0 || string.IsNullOrEmpty(Id))
            {
                State = 1;
                Id = (string)_data["id"];

                // If the user already holds a sticker, it is restored straight into the video
                // effect without the OPEN notification. Otherwise SEND invites the user to draw.
                if (_data.ContainsKey("stickerBoxUserStatus") && _data["stickerBoxUserStatus"] != null)
                {
                    JsonData stickerBoxUserStatus = _data["stickerBoxUserStatus"];
                    if (stickerBoxUserStatus != null)
                    {
                        var stickID = stickerBoxUserStatus.ReadInt("id");
                        //收到贴纸id保存
                        if (StickerRes.ContainsKey(stickID))
                        {
                            GetStickerRes = StickerRes[stickID];
                            LivePlayerManager.Instance.SetVideoEffectObj(GetStickerRes);
                        }

                        //获取ICON图片
                        LiveStickerStudentConfig config = GetConfig(stickID);
                        if (config != null)
                        {
                            _addStudentIcon(LivePlayerManager.Instance.SelfStudentData.UserId,
                                config.Url);
                            VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_STUDENT",
                                LivePlayerManager.Instance.SelfStudentData);
                        }
                    }
                }
                else
                {
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_STICKER_SEND");
                }

                // Rebuilds every listed user's icon from boxId, skipping unknown ids. A single
                // UPDATE_STUDENT follows the loop.
                if (_data.ContainsKey("stickerBoxRoomStatus"))
                {
                    JsonData stickerBoxRoomStatus = _data["stickerBoxRoomStatus"];
                    if (stickerBoxRoomStatus != null)
                    {
                        //{"step":0, "result":3, "id":30, "stickerBoxUserStatus":null,
                        //"stickerBoxRoomStatus":[{"user":"", "step”:1, "result":1, "boxId":2}]}
                        for (int i = 0; i < stickerBoxRoomStatus.Count; i++)
                        {
                            string userId =
                                stickerBoxRoomStatus[i].ReadString("user");
                            int boxId = stickerBoxRoomStatus[i].ReadInt("boxId");
                            LiveStickerStudentConfig config = GetConfig(boxId);
                            if (config == null)
                                continue;
                            _addStudentIcon(userId, config.Url);
                        }

                        VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_UPDATE_STUDENT");
                    }
                }
            }
        }

        /// <summary>
        //抽取 "id":35, "status":"partake", "name":"stickerBox" 
        /// </summary>
        public void SendPickStickerMsg()
        {
            Debug.LogFormat("LiveStickerStudentData SendPickStickerMsg");
            // Message shape: status "partake", the current draw Id and name "stickerBox". The
            // server's partake reply comes back through UpdateData.
            JsonData msgData = new JsonData();
            msgData["status"] = "partake";
            msgData["id"] = Id;
            msgData["name"] = "stickerBox";
            LivePlayerManager.Instance.SendLiveMsg(ConversationType.ConversationType_ROOM,
                MsgType.MsgType_PartakeActivity,
                msgData);
        }


        /// <summary>
        /// Insert or overwrite, so a user's latest sticker replaces any earlier one.
        /// </summary>
        private void _addStudentIcon(string _id, string _url)
        {
            if (m_students_icon.ContainsKey(_id))
            {
                m_students_icon[_id] = _url;
            }
            else
            {
                m_students_icon.Add(_id, _url);
            }
        }

        /// <summary>
        /// Returns an empty string, not null, for users with no sticker.
        /// </summary>
        public string GetStudentStickerUrl(string _id)
        {
            if (m_students_icon.ContainsKey(_id))
                return m_students_icon[_id];
            return string.Empty;
        }

    }
}
