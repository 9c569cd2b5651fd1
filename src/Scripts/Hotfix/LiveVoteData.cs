/*
 * Holds one classroom vote's state: id, status and type, option and correct-answer indices,
 * aggregate counts, per-option commit counts, paged voter lists and the local user's own answers.
 * UpdateData routes RoomStatus heartbeats to a snapshot refresh. Messages with a status go to the
 * start, stop, open and commit handlers, and messages with page 5 or 6 go to statistics or voter
 * lists. Each handler updates the properties, then sends an immediate facade notification so views
 * re-read them. Start, stop and commit also send an analytics event through SensorsDataAPI. Option
 * letters are stored as zero-based ints via Char2Int, so 'A' becomes 0.
 */
using System;
using System.Collections.Generic;
using Common;
using LitJson;
using SensorsAnalytics;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class LiveVoteData
    {
        /// <summary>
        /// Start while students can answer. Finish is set by stop, or by a heartbeat whose status
        /// is anything other than startVote.
        /// </summary>
        public enum VoteStatus
        {
            UnStart = 0,
            Start = 1,
            Finish = 2,
        }

        public enum VoteType
        {
            SingleChoice = 0,
            MultiChoice = 1,
            YesOrNo = 2,
        }
        /// <summary>
        /// Page size of the voter lists, used by AnswerUserPageCount.
        /// </summary>
        public const int k_PerPageUserCount = 21;
       
        public string Id { get; private set; }

        public VoteStatus Status { get; private set; }

        public bool IsInVote
        {
            get { return Status == VoteStatus.Start; }
        }

        public VoteType Type { get; private set; }

        public long StartTime { get; private set; }
        public long EndTime { get; private set; }

        /// <summary>
        /// Option indices in server order. Answers holds the correct indices; when Answers is
        /// empty, GetAnswerResult returns 3.
        /// </summary>
        public List<int> Options { get; private set; }

        public List<int> Answers { get; private set; }

        public int OpenNum { get; private set; }
        public int CommitNum { get; private set; }
        public int CorrectNum { get; private set; }

        /// <summary>
        /// Maps option index to number of submitters, always capped at CommitNum when written.
        /// UserDic maps option index to that option's paged voters.
        /// </summary>
        public Dictionary<int, int> OptionCommitNumDic { get; private set; }
        public Dictionary<int, AnswerUserInfo> UserDic { get; private set; }

        public bool SelfIsCommit { get; private set; }

        public List<int> SelfAnswers { get; private set; }

        #region 消息接收
     
        /// <summary>
        /// Collections are created once here; Reset and the handlers clear them in place. Id stays
        /// null until the first start or heartbeat.
        /// </summary>
        public LiveVoteData()
        {
            Status = VoteStatus.UnStart;
            Options = new List<int>();
            Answers = new List<int>();
            OptionCommitNumDic = new Dictionary<int, int>();
            UserDic = new Dictionary<int, AnswerUserInfo>();
            SelfAnswers = new List<int>();
        }

        /// <summary>
        /// Called only by StartVote. Heartbeats do not reset, so counts and voter pages survive
        /// them.
        /// </summary>
        private void Reset()
        {
            Id = string.Empty;
            Status = VoteStatus.UnStart;
            Type = VoteType.SingleChoice;
            StartTime = 0;
            EndTime = 0;
            Options.Clear();
            Answers.Clear();
            OpenNum = 0;
            CommitNum = 0;
            CorrectNum = 0;
            OptionCommitNumDic.Clear();
            UserDic.Clear();
            SelfIsCommit = false;
            SelfAnswers.Clear();
        }

        //接收心跳消息补充投票信息
        public void UpdateData(Msg msg, JsonData expand)
        {
            // A heartbeat is applied only when it carries a vote object.
            if (msg.MsgType == MsgType.MsgType_RoomStatus)
            {
                if (expand.ContainsKey("vote"))
                {
                    UpdateAnswerDataByHeartBeat(expand["vote"]);
                }
            }
            else
            {
                // Any status other than the four listed is ignored.
                if (expand.ContainsKey("status"))//学生接收
                {
                    string tStatus = expand.ReadString("status");

                    if (tStatus == "startVote")
                    {
                        StartVote(msg, expand);
                    }
                    else if (tStatus == "stopVote")
                    {
                        StopVote(msg, expand);
                    }
                    else if (tStatus == "openVote")
                    {
                        OpenVote(msg, expand);
                    }
                    else if (tStatus == "commitVote")
                    {
                        CommitVote(msg, expand);
                    }
                }
                else//老师接收
                {
                    // Only pages 5 (statistics) and 6 (voters of one option) are handled.
                    if (expand.ContainsKey("page"))
                    {
                        int tPage = expand.ReadInt("page");

                        //获取答题数据
                        if (tPage == 5)
                        {
                            //从语音消息获取到数据时，因为没答题的统计为空，不用特别处理
                            if (expand.ContainsKey("statisticData"))
                            {
                                // Passing true makes recorded classes ignore these network
                                // statistics.
                                UpdateAnswerDetail(expand["statisticData"], true);
                            }
                        }
                        //获取每个答案选择的同学
                        else if (tPage == 6)
                        {
                            UpdateAnswerUser(expand);
                        }
                    }
                }
            }
        }

        //{"option":"A", "data":{"currentPage":1,"list":[], "totalNum":0, "totalPage":2}}
        private void StartVote(Msg msg, JsonData expand)
        {
            // A new vote starts from a full Reset before any field is filled.
            Reset();
            Id = expand.ReadString("voteId");
            Status = VoteStatus.Start;
            string typeString = expand.ReadString("questionType");
            // Any type string other than single_choice or multi_choice becomes YesOrNo.
            Type = typeString == "single_choice"
                ? VoteType.SingleChoice
                : typeString == "multi_choice"
                    ? VoteType.MultiChoice
                    : VoteType.YesOrNo;
            // Uses the server's startTime when present; otherwise uses the local clock in seconds.
            if (expand.ContainsKey("startTime"))
            {
                StartTime = expand.ReadLong("startTime");
            }
            else
            {
                StartTime = TimeUtil.GetTimestampSecond();
            }

            //答案列表
            Options.Clear();
            OptionCommitNumDic.Clear();
            // Each entry's first letter becomes an index. For example, ["A","B","C"] gives Options
            // [0,1,2] and counts {0:0,1:0,2:0}; a repeated letter would make Add throw.
            JsonData tOptions = expand["options"];
            if (tOptions.IsArray)
            {
                for (int i = 0; i < tOptions.Count; i++)
                {
                    int tAnswer = Char2Int(tOptions[i].ToString());
                    Options.Add(tAnswer);
                    OptionCommitNumDic.Add(tAnswer, 0);
                }
            }

            //正确答案列表
            Answers.Clear();
            if (expand.ContainsKey("answers"))
            {
                JsonData tAnswers = expand["answers"];
                if (tAnswers.IsArray)
                {
                    for (int i = 0; i < tAnswers.Count; i++)
                    {
                        Answers.Add(Char2Int(tAnswers[i].ToString()));
                    }
                }
            }

            // The view is notified before the analytics event is built.
            VeryFacade.Instance.SendNotificationImmediately("EVT_VOTE_START");

            // 对于上课中状态变更，推送一条神策数据埋点
            AppProxy tLiveProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            var sensorTrackProps = tLiveProxy.BuildLiveTrackProperties();
            sensorTrackProps["correct_answer_whether"] = Answers.Count > 0;
            // The type becomes the analytics label select_single, select_mulit or judge.
            sensorTrackProps["toupiao_type"] = Type == VoteType.SingleChoice
                ? "select_single"
                : Type == VoteType.MultiChoice
                    ? "select_mulit"
                    : "judge";
            SensorsDataAPI.Track("coding_live_toupiao_start", sensorTrackProps);
        }

        //{"op":415, "roundType":2, "status":"stopVote", "voteId":6, "code":0, "message":"答题结束", "type":"single_choice", "result":{"openNum":1, "commitNum":1, "optionNums":{"A":1, "B":0, "C":0}, "correctNum":1}}
      
        //停止答题
        private void StopVote(Msg msg, JsonData expand)
        {
            // EndTime comes from the local clock, not the message.
            Status = VoteStatus.Finish;
            EndTime = TimeUtil.GetTimestampSecond();
            if (expand.ContainsKey("result"))
            {
                JsonData tResult = expand["result"];
                // Statistics are applied only when result has entries. Passing false means
                // recorded classes accept them too.
                if (tResult.Count > 0)//投票统计信息
                {
                    UpdateAnswerDetail(expand["result"], false);
                }
            }

            VeryFacade.Instance.SendNotificationImmediately("EVT_VOTE_STOP");

            // 对于上课中状态变更，推送一条神策数据埋点
            AppProxy tLiveProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            var sensorTrackProps = tLiveProxy.BuildLiveTrackProperties();
            sensorTrackProps["correct_answer_whether"] = Answers.Count > 0;
            sensorTrackProps["toupiao_type"] = Type == VoteType.SingleChoice
                ? "select_single"
                : Type == VoteType.MultiChoice
                    ? "select_mulit"
                    : "judge";
            sensorTrackProps["submit_information"] = MVCHelper.ListToString(SelfAnswers, '_');
            // Result 0 is logged as "true", 1 or 2 as "false", and 3 (no correct answer defined)
            // as "null".
            int result = GetAnswerResult();
            sensorTrackProps["correct_or_not"] =
                result == 0 ? "true" :
                    result < 3 ? "false" :
                        "null";
            // The stop event is tagged time_out, while a submit is tagged complete.
            sensorTrackProps["end_type"] = "time_out";
            SensorsDataAPI.Track("coding_live_toupiao_end", sensorTrackProps);
        }
        //{"op":414, "roundType":2, "status":"openVote", "voteId":6, "code":0, "message":"开始公布答案", "option":"A", "answer":{"openNum":1, "commitNum":1, "optionNums":{"A":1, "B":0, "C":0}, "correctNum":1}}
        //公布答案
        private void OpenVote(Msg msg, JsonData expand)
        {
        }

        //{"op":408, "roundType":2, "status":"commitVote", "voteId":6, "code":0, "message":"提交成功", "answers":["A"]}
        //投票答案
        private void CommitVote(Msg msg, JsonData expand)
        {
            // Replaces the local user's answers with the server's echo of the submission.
            SelfIsCommit = true;
            SelfAnswers.Clear();
            JsonData tSelfAnswer = expand["answers"];
            for (int i = 0; i < tSelfAnswer.Count; i++)
            {
                SelfAnswers.Add(Char2Int(tSelfAnswer[i].ToString()));
            }

            AppProxy liveProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            // Recorded classes ignore network statistics, so the submitter count is kept locally
            // instead.
            if (liveProxy.CurLiveClassInfo.IsRecord)
            {
                //录播，答题人数也累加
                CommitNum += 1;
            }
            //修改投票数量
            for (int i = 0; i < SelfAnswers.Count; i++)
            {
                // Each chosen option gains one, capped at CommitNum. In a live class with
                // CommitNum still 0, Min(0+1, 0) leaves the option at 0 until UpdateAnswerDetail
                // arrives. In a recorded class CommitNum first rises to 1, so Min(1, 1) gives 1.
                int tAnswer = SelfAnswers[i];
                //修正数量，分母大于0 才刷新数量
                OptionCommitNumDic[tAnswer] =
                    Math.Min(OptionCommitNumDic[tAnswer] + 1, CommitNum);
            }
            VeryFacade.Instance.SendNotificationImmediately("EVT_VOTE_COMMIT_ANSWER");

            // 对于上课中状态变更，推送一条神策数据埋点
            var sensorTrackProps = liveProxy.BuildLiveTrackProperties();
            sensorTrackProps["correct_answer_whether"] = Answers.Count > 0;
            sensorTrackProps["toupiao_type"] = Type == VoteType.SingleChoice
                ? "select_single"
                : Type == VoteType.MultiChoice
                    ? "select_mulit"
                    : "judge";
            sensorTrackProps["submit_information"] = MVCHelper.ListToString(SelfAnswers, '_');
            int result = GetAnswerResult();
            //correct_or_not： true,false,null
            sensorTrackProps["correct_or_not"] =
                result == 0 ? "true" :
                    result < 3 ? "false" :
                        "null";
            sensorTrackProps["end_type"] = "complete";
            SensorsDataAPI.Track("coding_live_toupiao_end", sensorTrackProps);
        }

        /// <summary>
        /// Refreshes the vote from a heartbeat snapshot without Reset. Options, answers and own
        /// answers are rebuilt, but counts and voter pages keep their values.
        /// </summary>
        private void UpdateAnswerDataByHeartBeat(JsonData expand)
        {
            Id = expand.ReadString("voteId");
            VoteStatus tLastStatus = Status;
            string tStatus = expand.ReadString("status");
            // Only startVote maps to Start; every other status counts as Finish.
            Status = tStatus == "startVote" ? VoteStatus.Start : VoteStatus.Finish;
            string tType = expand.ReadString("type");
            Type = tType == "single_choice"
                ? VoteType.SingleChoice
                : tType == "multi_choice"
                    ? VoteType.MultiChoice
                    : VoteType.YesOrNo;
            if (expand.ContainsKey("startTime"))
            {
                StartTime = expand.ReadLong("startTime");
            }
            else
            {
                StartTime = TimeUtil.GetTimestampSecond();
            }

            //答案列表
            Options.Clear();
            OptionCommitNumDic.Clear();
            if (expand.ContainsKey("options"))
            {
                JsonData tOptions = expand["options"];
                if (tOptions != null && tOptions.IsArray)
                {
                    for (int i = 0; i < tOptions.Count; i++)
                    {
                        int tAnswer = Char2Int(tOptions[i].ToString());
                        Options.Add(tAnswer);
                        OptionCommitNumDic.Add(tAnswer, 0);
                    }
                }
            }

            //正确答案列表
            Answers.Clear();
            if (expand.ContainsKey("answers"))
            {
                JsonData tAnswers = expand["answers"];
                if (tAnswers != null && tAnswers.IsArray)
                {
                    for (int i = 0; i < tAnswers.Count; i++)
                    {
                        Answers.Add(Char2Int(tAnswers[i].ToString()));
                    }
                }
            }

            // The user has submitted only when isCommit equals 1.
            SelfIsCommit = expand.ReadInt("isCommit") == 1;
            SelfAnswers.Clear();
            if (expand.ContainsKey("userAnswer"))
            {
                JsonData tSelfAnswer = expand["userAnswer"];
                if (tSelfAnswer != null && tSelfAnswer.IsArray)
                {
                    for (int i = 0; i < tSelfAnswer.Count; i++)
                    {
                        SelfAnswers.Add(Char2Int(tSelfAnswer[i].ToString()));
                    }
                }
            }

            // Notifies only on entering Start, such as when joining mid-vote. A user who already
            // submitted sees the submitted view; others see the question.
            if (Status == VoteStatus.Start && tLastStatus != VoteStatus.Start)
            {
                if (SelfIsCommit)
                {
                    VeryFacade.Instance.SendNotificationImmediately("EVT_VOTE_COMMIT_ANSWER");
                }
                else
                {
                    VeryFacade.Instance.SendNotificationImmediately("EVT_VOTE_START");
                }
            }
        }

        //{"openNum":0, "commitNum":1, "optionNums":{"A":0, "B":1, "C":0}, "correctNum":0}
        public void UpdateAnswerDetail(JsonData expand, bool fromNetMsg)
        {
            AppProxy liveProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;

            if (fromNetMsg && liveProxy.CurLiveClassInfo.IsRecord)
            {
                //录播的答题信息不从网络接收到的统计消息中获取
                return;

            }
            else
            {
                // The aggregate counts are overwritten, not accumulated.
                OpenNum = expand.ReadInt("openNum");
                CommitNum = expand.ReadInt("commitNum");
                CorrectNum = expand.ReadInt("correctNum");

                //修改投票数量
                JsonData optionNums = expand["optionNums"];

                //分母大于0 才刷新数量
                foreach (string _option in optionNums.Keys)
                {
                    // Letter keys become indices. For example, {"A":0,"B":1,"C":0} with commitNum
                    // 1 gives {0:0,1:1,2:0}; a count above CommitNum is cut to CommitNum. Options
                    // absent from optionNums keep their earlier values.
                    int _id = Char2Int(_option);
                    int tOptionNum = optionNums.ReadInt(_option);
                    OptionCommitNumDic[_id] = Math.Min(tOptionNum, CommitNum);
                }

                VeryFacade.Instance.SendNotificationImmediately("EVT_VOTE_UPDATE_ANSWER_INFO");
            }
        }

        //func notifyUpdateTeacherDetail start
        //{"openNum":0, "commitNum":1, "optionNums":{"A":0, "B":1, "C":0}, "correctNum":0}
        //notifyUpdateTeacherDetail end
        private void UpdateAnswerUser(JsonData expand)
        {
            // One AnswerUserInfo per option index, created the first time that option is queried.
            int answerId = Char2Int(expand.ReadString("option"));
            AnswerUserInfo tInfo = null;
            if (!UserDic.TryGetValue(answerId, out tInfo))
            {
                tInfo = new AnswerUserInfo();
                UserDic.Add(answerId, tInfo);
            }

            JsonData tData = expand["data"];
            tInfo.AnswerId = answerId;
            // totalNum is the option's whole voter count, across all pages.
            tInfo.AnswerUserCount = tData.ReadInt("totalNum");
            int tPage = tData.ReadInt("currentPage");
            if (!tInfo.UserDic.ContainsKey(tPage))
            {
                tInfo.UserDic.Add(tPage, new List<ChatUser>());
            }

            JsonData tList = tData["list"];
            if (tList.IsArray)
            {
                // A non-empty list replaces the page. An empty list clears the page only while
                // voting, so after the vote ends an empty reply keeps the users already shown.
                if (tList.Count > 0)//---以防闪烁---
                {
                    tInfo.UserDic[tPage].Clear();
                }
                else
                {
                    if (Status == VoteStatus.Start)//---还在答题阶段收不到投票者
                    {
                        tInfo.UserDic[tPage].Clear();
                    }
                }

                for (int i = 0; i < tList.Count; i++)
                {
                    long tUserId = tList[i].ReadLong("userId");
                    string tUserName = tList[i].ReadString("nickName");
                    tInfo.UserDic[tPage].Add(new ChatUser(tUserId, tUserName));
                }
            }
            // The payload is the page number and the page count computed from totalNum.
            VeryFacade.Instance.SendNotificationImmediately("EVT_VOTE_UPDATE_STUDENT_ANSWER",
                new object[] { tPage, tInfo.AnswerUserPageCount });
        }

        #endregion

        /// <summary>
        /// 获取自己当前题回答结果
        /// </summary>
        /// <returns>0-全对 1-全错 2-部分对 3-没有正确答案（有答）</returns>
        public int GetAnswerResult()
        {
            // In multi choice with Answers [0,2]: picking [0,2] gives 0; [0] gives 2; [1] gives 1;
            // [0,1,2] has two correct picks but three answers, so it gives 2.
            int result = 0;
            if (Answers.Count > 0)
            {
                if (Type == VoteType.MultiChoice)
                {
                    int correctCnt = 0;
                    for (int i = 0; i < SelfAnswers.Count; i++)
                    {
                        if (Answers.Contains(SelfAnswers[i]))
                        {
                            correctCnt++;
                        }
                    }

                    // 无人回答 or 全错
                    result = correctCnt <= 0 ? 1
                        // 全对
                        : (SelfAnswers.Count == Answers.Count && correctCnt == Answers.Count) ? 0
                            // 部分对
                            : 2;
                }
                else
                {
                    // Single choice and yes/no are correct only when there is exactly one correct
                    // answer and one pick that matches it; anything else gives 1.
                    if (Answers.Count == 1 && SelfAnswers.Count == Answers.Count && SelfAnswers[0] == Answers[0])
                    {
                        result = 0;
                    }
                    else
                    {
                        result = 1;
                    }
                }
            }
            else
            {
                result = 3;
            }

            return result;
        }


        #region 工具函数

        /// <summary>
        /// An empty string falls back to 'A', so it maps to index 0. Only the first character is
        /// used, so "AB" reads as 'A'.
        /// </summary>
        public static char String2Char(string str)
        {
            if (str.Length >= 1)
            {
                return str[0];
            }
            else
            {
                return 'A';
            }
        }

        public static int Char2Int(char letter)
        {
            // Upper-cases the letter, then subtracts 65 ('A'). So 'c' gives 2, while a non-letter
            // such as '1' gives -16.
            return char.ToUpper(letter) - 65;
        }

        public static int Char2Int(string str)
        {
            return Char2Int(String2Char(str));
        }

        public static char Int2Char(int id)
        {
            // Inverse of Char2Int for the upper-case letters: 2 becomes 'C'.
            return (char)(65 + id);
        }

        public class AnswerUserInfo
        {
            public int AnswerId;
            public int AnswerUserCount;
            public int AnswerUserPageCount
            {
                // Pages round up in steps of 21: 0 users give 0 pages, 21 give 1 and 22 give 2.
                get { return (int)Math.Ceiling(AnswerUserCount * 1.0f / k_PerPageUserCount); }
            }

            /// <summary>
            /// Maps page number to the users on that page. Pages are filled as replies arrive, so
            /// any of them may be missing.
            /// </summary>
            public Dictionary<int, List<ChatUser>> UserDic = new Dictionary<int, List<ChatUser>>();
        }
        #endregion
    }
}
