/*
 * Tracks classroom engagement activities (hand-up, quick hand-up, sticker box and fake speech) by
 * routing each incoming message to one of four per-activity data holders. UpdateLiveData splits on
 * message type. Heartbeats carry a snapshot, with counters under "times" and active activities
 * under "runningList". Other messages name a single activity in their "name" field. The four name
 * constants are matched exactly against those JSON fields, and the holders are created once in the
 * constructor and only mutated afterwards. base.UpdateLiveData is not called.
 */
namespace Scripts.Hotfix
{
    using VeryFS.Framework.App;
    using Common;
    using UnityEngine;
    using LitJson;

    /// <summary>
    /// 举手 签到 贴图 假说话
    /// </summary>
    public class LiveDataEngagement : LiveDataBase
    {
        public const string HandUp = "handUp";
        public const string QuickHandUp = "quickHandUp";
        public const string StickerBox = "stickerBox";
        /// <summary>
        /// Lowercase, unlike the other three; the == comparisons below are ordinal and
        /// case-sensitive, so only this exact spelling matches.
        /// </summary>
        public const string FakeSpeech = "fakespeech";
        
        public LiveHandUpData HandUpData { get; private set; }
        
        public LiveHandUpData QuickHandUpData { get; private set; }

        public LiveStickerStudentData StickerData;

        public LiveFakeSpeechStudentData FakeSpeechData;
        
        public LiveDataEngagement()
        {
            HandUpData = new LiveHandUpData();
            QuickHandUpData = new LiveHandUpData();
            // Both hand-up holders share one type; the IsQuickHandUp flag set here is what
            // distinguishes the quick variant.
            QuickHandUpData.IsQuickHandUp = true;
            StickerData = new LiveStickerStudentData();
            FakeSpeechData = new LiveFakeSpeechStudentData();
        }
        
        public override void UpdateLiveData(Msg msg, JsonData expand)
        {
            // A null payload is ignored for every message type, so neither branch below has to
            // check it.
            if (expand == null)
            {
                return;
            }
            
            if (msg.MsgType == MsgType.Heartbeat)
            {
                UpdateDataByHeartbeat(msg, expand);
            }
            else
            {
                UpdateData(msg, expand);
            }
        }

        private void UpdateDataByHeartbeat(Msg msg, JsonData expand)
        {
            // The hand-up and quick hand-up counters in "times" are each applied when present.
            // A sticker count is recognised but has no effect.
            if (expand.ContainsKey("times"))
            {
                var times = expand["times"];
                if (times.ContainsKey(HandUp))
                {
                    HandUpData.UpdateHandUpTimesByHeartbeat(times.ReadInt(HandUp, 0));
                }
                if (times.ContainsKey(QuickHandUp))
                {
                    QuickHandUpData.UpdateHandUpTimesByHeartbeat(times.ReadInt(QuickHandUp, 0));
                }
                else if(times.ContainsKey(StickerBox))
                {
                }
            }
            
            // Each runningList entry is routed by its own "name"; entries with other names are
            // skipped, and so is a runningList that is null or not an array.
            if (expand.ContainsKey("runningList"))
            {
                var runningList = expand["runningList"];
                if (runningList != null && runningList.IsArray)
                {
                    for (var i = 0; i < runningList.Count; ++i)
                    {
                        var data = runningList[i];
                        var name = data.ReadString("name", "");
                        if (name == HandUp)
                        {
                            HandUpData.UpdateStateDataByHeartbeat(data);
                        }
                        else if (name == QuickHandUp)
                        {
                            QuickHandUpData.UpdateStateDataByHeartbeat(data);
                        }
                        else if (name == StickerBox)
                        {
                            StickerData.UpdateStateDataByHeartbeat(data);
                        }
                        else if (name == FakeSpeech)
                        {
                            FakeSpeechData.UpdateStateDataByHeartbeat(data);
                        }
                    }
                }
            }
        }

        private void UpdateData(Msg msg, JsonData expand)
        {
            // Defaults to empty when "name" is absent, which matches none of the constants, so the
            // message is dropped.
            var name = string.Empty;
            if (expand.ContainsKey("name"))
            {
                name = expand.ReadString("name", "");
            }

            if (name == HandUp)
            {
                HandUpData.UpdateData(msg, expand);
            }
            else if (name == QuickHandUp)
            {
                QuickHandUpData.UpdateData(msg, expand);
            }
            else if (name == StickerBox)
            {
                StickerData.UpdateData(msg, expand);
            }
            else if (name == FakeSpeech)
            {
                FakeSpeechData.UpdateData(msg, expand);
            }
        }

        /// <summary>
        /// Only the fake-speech holder is reset; hand-up, quick hand-up and sticker state carry
        /// over.
        /// </summary>
        public void ClearForReplay()
        {
            FakeSpeechData.Clear();
        }
    }
}
