/*
 * Keeps the positions of users whose video is shown on stage, and keeps each student's drag flag
 * in LivePlayerManager in step with them. LiveDataVideoShowStudent holds one user's rectangle and
 * stage size, and Datas maps user id to it. Heartbeats replace the whole map, and VideoShow
 * messages add, change, delete or clear entries; each change posts the video-drag update
 * notification. A payload whose version equals Version is skipped. Version is updated after each
 * applied payload, and also in big-class rooms, where nothing else is done.
 */
namespace Scripts.Hotfix  {
	using System.Collections.Generic;
    using LitJson;
    using VeryFS.Framework.App;

    public class LiveDataVideoShowStudent {
        public string UserId;
        public string Id;
        public int X;
        public int Y;
        public int Width;
        public int Height;
        public int StageWidth;
        public int StageHeight;

        /// <summary>
        /// Reads the flat layout used by userPositions, keyed by "user"; Id is left unchanged.
        /// </summary>
        public void ReadData(JsonData _json) {
            UserId = _json.ReadString("user");
            X = _json.ReadInt("x");
            Y = _json.ReadInt("y");
            Width = _json.ReadInt("width");
            Height = _json.ReadInt("height");
            StageWidth = _json.ReadInt("stageWidth");
            StageHeight = _json.ReadInt("stageHeight");
        }

        /// <summary>
        /// Reads the layout whose coordinates sit in a nested "position" object and whose key is
        /// "id"; UserId is left unchanged.
        /// </summary>
        public void ReadDataMask(JsonData _json) {
            Id = _json.ReadString("id");
            JsonData _position = _json["position"];
            X = _position.ReadInt("x");
            Y = _position.ReadInt("y");
            Width = _position.ReadInt("width");
            Height = _position.ReadInt("height");
            StageWidth = _position.ReadInt("stageWidth");
            StageHeight = _position.ReadInt("stageHeight");
        }
    }

    public class LiveDataVideoShow : LiveDataBase {
        /// <summary>
        /// Keyed by UserId; IsTeacherShowInDrag looks up the class's own userId here.
        /// </summary>
        public Dictionary<string, LiveDataVideoShowStudent> Datas = new Dictionary<string, LiveDataVideoShowStudent>();
        public LiveDataVideoShow() {}
		public LiveDataVideoShow(string _version) : base(_version) {}

        public override void UpdateLiveData(Common.Msg _msg, LitJson.JsonData _expand) {
            // Version is a string, so the int version is converted before comparing: with Version
            // "5", a payload of version 5 is dropped and 6 is processed.
            if (_expand == null || Version == ((int)_expand["version"]).ToString()) {
                UnityEngine.Debug.Log("video show return");
                return;
            }

            //特殊处理: 大班课不处理视频投屏消息
            if (_appProxy.CurLiveClassInfo != null && _appProxy.CurLiveClassInfo.isBigClassLive) {
                Version = ((int)_expand["version"]).ToString();
                return;
            }

            UnityEngine.Debug.LogFormat("video show {0} {1}", _msg.MsgType, _expand.ToJson());
            if (_msg.MsgType == Common.MsgType.Heartbeat) {
                // A heartbeat without userPositions leaves Datas and drag flags unchanged but
                // still advances Version.
                if (_expand.ContainsKey("userPositions")) {
                    var _datas = _expand["userPositions"];
                    Datas.Clear();
                    if (_datas != null) {
                        // The map is rebuilt from scratch; a user id repeated within one list
                        // makes Dictionary.Add throw.
                        for (int i = 0; i < _datas.Count; i++) {
                            var _data = new LiveDataVideoShowStudent();
                            _data.ReadData(_datas[i]);
                            Datas.Add(_data.UserId, _data);
                            //更改主机拖拽状态
                            if (_appProxy.CurLiveClassInfo.userId.ToString() != _data.UserId)
                                LivePlayerManager.Instance.SetStudentInDrag(true, _data.UserId);
                        }
                        Facade.SendNotification(W_LiveRoomModule.EVENT_LIVE_ROOM_VIDEO_DRAG_UPDATE);
                    } else {
                        // If userPositions is present but null, every student currently flagged
                        // IsShowInDrag is un-flagged, with one notification per student.
                        var _students = LivePlayerManager.Instance.LiveStudentDatas;
                        foreach (var _student in _students) {
                            if (_student.IsShowInDrag) {
                                LivePlayerManager.Instance.SetStudentInDrag(false, _student.UserId);
                                Facade.SendNotification(W_LiveRoomModule.EVENT_LIVE_ROOM_VIDEO_DRAG_UPDATE);
                            }
                        }
                    }
                }
            } else if (_msg.MsgType == Common.MsgType.VideoShow) {
                if (_expand.ContainsKey("status")) {
                    string _status = _expand.ReadString("status");
                    if (_status == "add") {
                        var _datas = _expand["userPositions"];
                        for (int i = 0; i < _datas.Count; i++) {
                            var _data = new LiveDataVideoShowStudent();
                            _data.ReadData(_datas[i]);
                            // add upserts, so a repeated user id replaces the earlier entry
                            // instead of throwing.
                            if (Datas.ContainsKey(_data.UserId)) Datas[_data.UserId] = _data;
                            else Datas.Add(_data.UserId, _data);
                            //更改主机拖拽状态
                            if (_appProxy.CurLiveClassInfo.userId.ToString() != _data.UserId)
                                LivePlayerManager.Instance.SetStudentInDrag(true, _data.UserId);
                        }
                        Facade.SendNotification(W_LiveRoomModule.EVENT_LIVE_ROOM_VIDEO_DRAG_UPDATE);
                    } else if (_status == "change") {
                        var _datas = _expand["userPositions"];
                        for (int i = 0; i < _datas.Count; i++) {
                            // change only updates users already in Datas, reusing their objects,
                            // and posts one notification per user carrying that entry.
                            if (Datas.ContainsKey(_datas[i].ReadString("user"))) {
                                var _data = Datas[_datas[i].ReadString("user")];
                                _data.ReadData(_datas[i]);
                                Facade.SendNotification(W_LiveRoomModule.EVENT_LIVE_ROOM_VIDEO_DRAG_UPDATE, _data);
                            }
                        }
                    } else if (_status == "del") {
                        if (_expand.ContainsKey("users")) {
                            var _users = _expand["users"];
                            for (int i = 0; i < _users.Count; i++) {
                                // del un-flags each listed user except the class's own userId,
                                // whether or not the user was in Datas.
                                string _user = (string)_users[i];
                                if (Datas.ContainsKey(_user)) {
                                    Datas.Remove(_user);
                                }
                                //更改主机拖拽状态
                                if (_appProxy.CurLiveClassInfo.userId.ToString() != _user)
                                    LivePlayerManager.Instance.SetStudentInDrag(false, _user);
                            }
                            Facade.SendNotification(W_LiveRoomModule.EVENT_LIVE_ROOM_VIDEO_DRAG_UPDATE);
                        }
                    } else if (_status == "clear") {
                        foreach (var _data in Datas) {
                            // clear un-flags every entry, with no exception for the class's own
                            // userId.
                            LivePlayerManager.Instance.SetStudentInDrag(false, _data.Value.UserId);
                        }
                        Datas.Clear();
                        Facade.SendNotification(W_LiveRoomModule.EVENT_LIVE_ROOM_VIDEO_DRAG_UPDATE);
                    }
                }
            }

            // Recorded only after handling, so an exception above leaves Version unchanged and the
            // same version is processed again.
            Version = ((int)_expand["version"]).ToString();
            base.UpdateLiveData(_msg, _expand);
        }

        public override void Clear() {
            Datas.Clear();
            base.Clear();
        }

        public bool IsTeacherShowInDrag() {
            return Datas.ContainsKey(_appProxy.CurLiveClassInfo.userId.ToString());
        }
	}
}
