/*
 * Handles timed-answer question messages and sends the student's answer back. Every payload first
 * goes to VoteData. UpdateLiveData then reads the question from the payload itself, or from its
 * "timeAnswer" child on heartbeats, builds an LRQuestionData and posts it with the open-question
 * notification. CommitAnswer scores the chosen options against the question's answers into result
 * and sends them as a Question message.
 */
namespace Scripts.Hotfix  {
    using System;
    using System.Collections.Generic;
    using Common;
	using UnityEngine;
	using LitJson;
	using VeryFS.Framework.App;

	public class LiveDataQuestion : LiveDataBase {
        /// <summary>
        /// Set by CommitAnswer and reset to false whenever a new question starts.
        /// </summary>
        public bool result { get; private set;}
        
        public LiveVoteData VoteData { get; private set; }//投票数据
        
        /// <summary>
        /// Both constructors create VoteData, which UpdateLiveData relies on.
        /// </summary>
        public LiveDataQuestion() {
            VoteData = new LiveVoteData();
        }

        public LiveDataQuestion(string _version) : base(_version) {
            VoteData = new LiveVoteData();
        }

        public override void UpdateLiveData(Common.Msg _msg, LitJson.JsonData _expand) {
            if (_expand == null) return;
            VoteData.UpdateData(_msg, _expand);
            LRQuestionData data = default(LRQuestionData);
            if (_msg.MsgType == MsgType.Heartbeat)
            {
                data.id = _expand.ReadInt("id");
                // On heartbeats the id comes from the outer payload and the rest from timeAnswer;
                // without timeAnswer only VoteData is updated.
                _expand = _expand.ContainsKey("timeAnswer") ? _expand["timeAnswer"] : null;
                if (_expand == null) return;
            }
            Debug.Log("[LiveDataQuestion]expand data=>"+_expand.ToJson());
            string _state = _expand.ReadString("status");//start 答题开始 commit 提交 rsult 结果等
            // "start" maps to 0, "commit" to 1, and anything else, including a missing status, to
            // 2.
            data.state = _state == "start" ? 0: _state == "commit" ? 1: 2;

            // Only the start state fills options, answers, type and role; other states post the
            // struct with those fields left at their defaults.
            if (data.state == 0) { //答题开始
                result = false;
                data.options = ReadStringArray(_expand, "options");
                // Falls back to the heartbeat id, so a timeAnswer without its own id keeps the
                // outer one.
                data.id = _expand.ReadInt("id", data.id);
                data.role = (byte)(int)_msg.Role;
                data.type = _expand.ReadString("questionType");
                data.answers = ReadStringArray(_expand, "answers");
            }

            Facade.SendNotification(W_LiveRoomModule.EVENT_LIVE_ROOM_OPEN_QUESTION, data);

            base.UpdateLiveData(_msg, _expand);
        }

        public void CommitAnswer(LRQuestionData data, List<int> selections) {

            List<string> _list = new List<string>();
            for (int i = 0; i < selections.Count; i++) {
                // Each selection is an index into data.options; this lookup runs outside the try
                // block below.
                _list.Add(data.options[selections[i]]);
            }

            JsonData _json = new JsonData();
            _json.SetJsonType(JsonType.Array);
            for (int i = 0; i < selections.Count; i++) {
                _json.Add(_list[i]);
            }

            result = false;
            // Correct only when the counts match and every expected answer is among the chosen
            // options. For example, answers [A,B] with choices [B,A] scores true, while choices
            // [A] scores false.
            if (data.answers != null && data.answers.Length == selections.Count) {
                result = true;
                 foreach (string answer in data.answers) {
                    if (!_list.Contains(answer)) {
                        result = false;
                        break;
                    }
                }
            }

            try {
                JsonData _commitData = new JsonData();
                _commitData["status"] = "commit";
                _commitData["answers"] = _json;
                _commitData["id"] = data.id;
                _commitData["role"] = (int)data.role;
                LivePlayerManager.Instance.SendLiveMsg(ConversationType.Student, MsgType.Question, _commitData);
            } catch (Exception) {
                // A failure while building or sending the commit shows a refresh hint instead of
                // propagating; result is already set by then.
                Facade.ShowHint("直播间异常，请尝试刷新再试！");
            }
        }

        private string[] ReadStringArray(JsonData data, string key) {
            List<string> _list = new List<string>();
            if (data.ContainsKey(key)) {
                var ele = data[key];
                if (ele.IsArray) {
                    for (var i = 0; i < ele.Count; ++i) {
                        var eles = ele[i].ToString();
                        if (eles != null) {
                            _list.Add(eles);
                        }
                    }
                }
            }

            return _list.ToArray();
        }

    }
}
