/*
 * Parses the stage entries that show video and drives the teacher intro player. Each of the three
 * types reads its id and a few "info" fields, then hands the same JSON to
 * LiveDataVideoShowStudent.ReadDataMask. LiveDataTeacherIntroVideo also owns a media player: Init
 * creates it and wires its callbacks, and UnInit destroys it. Outside recorded classes, Init also
 * subscribes a per-frame update and records tracking, and UnInit reverses both. That update keeps
 * playback in step with the wall clock measured from StartTime.
 */
using LitJson;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.App;
using System;
using Scripts.Hotfix;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Stage entry for a file played from a backup stream; its uid and name come from different
    /// info keys than LiveDataVideoMultiActive uses.
    /// </summary>
    public class LiveDataVideoShowMp4
    {
        public string Id;
        public string Uid;
        public string Name;
        public LiveDataVideoShowStudent Data = new LiveDataVideoShowStudent();

        public void ReadData(JsonData _json)
        {
            Id = _json.ReadString("id", "");
            if (_json.ContainsKey("info") == true)
            {
                JsonData _info = _json["info"];
                Uid = _info.ReadString("backupStreamUid", "");
                Name = _info.ReadString("mediaFileName", "");
            }

            Data.ReadDataMask(_json);
        }
    }

    /// <summary>
    /// Stage slot entry; Real is true only when slotType is exactly "REAL", and any other value, or
    /// a missing key, gives false.
    /// </summary>
    public class LiveDataVideoMultiActive
    {
        public string Id;
        public bool Real;
        public string Uid;
        public string Name;
        public int Index;
        public bool AutoDownStage;
        /// <summary>
        /// Not read from JSON, so it stays true unless other code changes it.
        /// </summary>
        public bool Visible = true;
        public LiveDataVideoShowStudent Data = new LiveDataVideoShowStudent();

        public void ReadData(JsonData _json)
        {
            Id = _json.ReadString("id", "");
            if (_json.ContainsKey("info") == true)
            {
                JsonData _info = _json["info"];
                Uid = _info.ReadString("playerUid", "");
                Name = _info.ReadString("fileName", "");
                Real = _info.ReadString("slotType", "") == "REAL";
                AutoDownStage = _info.ReadBool("autoDownStage", false);
            }

            Data.ReadDataMask(_json);
        }
    }

    public class LiveDataTeacherIntroVideo
    {
        public string Id;
        public long StartTime;
        public string Url;

        /// <summary>
        /// Whole seconds of realtimeSinceStartup at Init; UnInit subtracts it to report how long
        /// the video stayed on stage.
        /// </summary>
        public int BeginPlayTime = 0;

        public LiveReplayMediaPlayer MainPlayer;
        public LiveDataVideoShowStudent Data = new LiveDataVideoShowStudent();

        /// <summary>
        /// Video length in milliseconds, filled when loading completes; it is 0 until then.
        /// </summary>
        private long m_duration;
        /// <summary>
        /// Time of the last sync check, used to run _onUpdate's work about once per second.
        /// </summary>
        private float m_last_update_time = 0f;

        public void ReadData(JsonData _json)
        {
            Id = _json.ReadString("id", "");
            if (_json.ContainsKey("info") == true)
            {
                JsonData _info = _json["info"];
                StartTime = _info.ReadLong("startTime", 0L);
            }
            Data.ReadDataMask(_json);
        }

        /// <summary>
        /// The player and its callbacks are set up before the recorded-class check, so recorded
        /// classes still get a player but no progress sync and no on-stage tracking.
        /// </summary>
        public void Init()
        {
            MainPlayer = new LiveReplayMediaPlayer();
            LivePlayerManager.Instance.CreateAgoraMediaPlayer(MainPlayer,"TeacherIntroVideo");
            MainPlayer.OnLoadComplete = _onVideoLoadComplete;
            MainPlayer.OnPlayComplete = _onVideoPlayComplete;
            AppProxy appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
            if (appProxy.CurLiveClassInfo != null && appProxy.CurLiveClassInfo.IsRecord)
                return;

            BeginPlayTime = (int)UnityEngine.Time.realtimeSinceStartup;
            AppModule.onUpdate += _onUpdate;
            var properties = appProxy.BuildLiveTrackProperties();
            properties["video_id"] = Url;
            appProxy.FillCommonTrackProperties(properties, false);
            SensorsAnalytics.SensorsDataAPI.Track("teacher_video_on_stage", properties);
        }

        /// <summary>
        /// Releases the player first, then repeats Init's recorded-class check so the unsubscribe
        /// and tracking mirror Init. With leave true the over-stage event is skipped, and tracking
        /// errors are logged rather than thrown.
        /// </summary>
        public void UnInit(bool leave = false)
        {
            if (MainPlayer != null)
            {
                LivePlayerManager.Instance.DestroyAgoraMediaPlayer(MainPlayer.Player);
                MainPlayer.UnInit();
            }
            MainPlayer = null;
            AppProxy appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
            if (appProxy.CurLiveClassInfo != null && appProxy.CurLiveClassInfo.IsRecord)
                return;
            AppModule.onUpdate -= _onUpdate;
            try
            {
                if (leave)
                    return;
                var properties = appProxy.BuildLiveTrackProperties();
                properties["video_id"] = Url;
                // Elapsed whole seconds: Init at 100.7 stores 100, and UnInit at 160.2 reports 60.
                properties["video_duration"] = (int)(UnityEngine.Time.realtimeSinceStartup - BeginPlayTime);
                appProxy.FillCommonTrackProperties(properties, false);
                SensorsAnalytics.SensorsDataAPI.Track("teacher_video_over_stage", properties);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogErrorFormat("track teacher_video_over_stage Error {0}", e.ToString());
            }
        }

        private void _onVideoLoadComplete()
        { 
            // Ignores a late callback after UnInit has cleared MainPlayer; the duration is read
            // before playback starts so _onUpdate can compare against it.
            if(MainPlayer!=null)
            {
                m_duration = 0;
                MainPlayer.Player.GetDuration(ref m_duration);
                MainPlayer.Play();
            }
        }

        private void _onVideoPlayComplete()
        { 
            if (MainPlayer != null)
            {
                // Skipped after UnInit, so a released player sends no end event.
                VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_VIDEO_TEACHER_INTRO_PLAY_END");
            }
        }

        private void _onUpdate()
        {
            //控制视频播放进度，因为老师行为可能会快进，倒退，断网期间waiting会跳一段帧
            if (Time.realtimeSinceStartup - m_last_update_time > 1)
            {
                // Checks run at most about once per second rather than on every frame.
                m_last_update_time = Time.realtimeSinceStartup;

                if (MainPlayer != null && MainPlayer.Player != null && MainPlayer.State == LiveReplayMediaPlayerState.Playing)
                {
                    long pos = 0;
                    MainPlayer.Player.GetPlayPosition(ref pos);
                    // Within 2000 ms of the end no correction is made, so playback can finish and
                    // raise the play-complete callback.
                    if (Mathf.Abs(pos - (float)m_duration) < 2000)
                        return;

                    // Target position is wall-clock milliseconds since StartTime. It seeks only
                    // when playback lags by more than 5000 ms; a position ahead of the target is
                    // left alone. Example: target 20000 and pos 12000 give 20000 > 17000, so it
                    // seeks to 20000; with m_duration 18000 it seeks to 17900 instead.
                    long curTimestamp = TimeUtil.GetTimestampMillisecond() - StartTime;
                    if (curTimestamp > pos + 5000)
                    {
                        long seekPos = curTimestamp;
                        if (seekPos > m_duration)
                        {
                            // Clamps to 100 ms before the end, so the video finishes from there.
                            MainPlayer.Seek(m_duration - 100);
                            UnityEngine.Debug.LogFormat("LiveDataTeacherIntroVideo End");
                        }
                        else
                        {
                            UnityEngine.Debug.LogFormat("LiveDataTeacherIntroVideo _onUpdate seekPos {0} pos1 {1} targetPos {2} duration {3}", seekPos, pos, curTimestamp,m_duration);
                            MainPlayer.Seek(seekPos);
                        }
                    }
                }
            }
        }
    }
}
