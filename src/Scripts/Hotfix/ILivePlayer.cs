using System.Collections.Generic;
using Agora.Rtc;
using FairyGUI;
using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>
    /// rtc直播，打开麦克风，摄像头，也可以播放音频
    /// </summary>
    public interface ILivePlayer
    {
        /// <summary>
        /// Methods with bodies below are default implementations, so implementers may skip them;
        /// their default does nothing.
        /// </summary>
        bool Inited { get; set; }
        void Init();
        
        void UnInit();
        /// <summary>
        /// 设置用户信息
        /// </summary>
        /// <param name="_config"></param>
        void SetUserConfig(LiveRoomUserConfig _config);

        /// <summary>
        /// 设置老师视频组件
        /// </summary>
        /// <param name="_main"></param>
        /// <param name="_sub"></param>
        void SetVideoSurface(GLoader _main, GLoader _sub);

        /// <summary>
        /// 设置学生视频组件
        /// </summary>
        /// <param name="_self"></param>
        /// <param name="_students"></param>
        void SetStudentVideoSurface(GLoader _self, List<GLoader> _students);
        
        /// <summary>
        /// 加入直播房间
        /// </summary>
        /// <param name="_channelId"></param>
        /// <param name="_id"></param>
        void JoinLiveRoom(string _channelId, uint _id);
        /// <summary>
        /// 退出直播房间
        /// </summary>
        void ExitLiveRoom();
        
        /// <summary>
        /// 调整播放音量
        /// </summary>
        /// <param name="_volume"></param>
        void AdjustVolume(int _volume);
        /// <summary>
        /// 调整录音音量
        /// </summary>
        /// <param name="_volume"></param>
        void AdjustRecordingVolume(int _volume);
        
        /// <summary>
        /// 增加学生视频展示的窗口,0是自己的窗口
        /// </summary>
        /// <param name="_index"></param>
        void AddNewStudentVideoSurface(int _index);
        /// <summary>
        /// 设置学生的视频信息
        /// </summary>
        /// <param name="_index"></param>
        /// <param name="_uid"></param>
        /// <param name="_channel"></param>
        void SetStudentForUser(int _index, uint _uid, string _channel);

        /// <summary>
        /// 关闭自己的视频播放
        /// </summary>
        /// <param name="_mute"></param>
        void MuteLocalVideoStream(bool _mute);
        /// <summary>
        /// 关闭自己的麦克风音量
        /// </summary>
        /// <param name="_mute"></param>
        void MuteLocalAudioStream(bool _mute);
        /// <summary>
        /// 关闭远程视频播放
        /// </summary>
        /// <param name="_uid"></param>
        /// <param name="_mute"></param>
        void MuteRemoteVideoStream(uint _uid, bool _mute);
        /// <summary>
        /// 关闭远程音频播放
        /// </summary>
        /// <param name="_uid"></param>
        /// <param name="_mute"></param>
        void MuteRemoteAudioStream(uint _uid, bool _mute);
        
        /// <summary>
        /// 启用或禁用本地音频
        /// </summary>
        /// <param name="_mute"></param>
        void EnableLocalAudio(bool _mute);
        /// <summary>
        /// 启用或禁用本地视频
        /// </summary>  
        /// <param name="_mute"></param>
        void EnableLocalVideo(bool _mute);
        /// <summary>
        /// 获取可用的回放设备列表
        /// </summary>
        /// <returns></returns>
        DeviceInfo[] GetSoundDevice();
        /// <summary>
        /// 获取当前系统默认的播放设备
        /// </summary>
        /// <param name="_id"></param>
        /// <param name="_name"></param>
        void GetSoundDefaultDevice(ref string _id, ref string _name);
        /// <summary>
        /// 指定要使用的发声设备
        /// </summary>
        /// <param name="_id"></param>
        void SetSoundDevice(string _id);
        
        /// <summary>
        /// 获取可用的摄像头设备
        /// </summary>
        /// <returns></returns>
        DeviceInfo[] GetVideoDevice();
        /// <summary>
        /// 指定使用的摄像头设备
        /// </summary>
        /// <param name="_id"></param>
        void SetVideoDevice(string _id);

        /// <summary>
        /// 获取可用的麦克风设备列表
        /// </summary>
        /// <returns></returns>
        DeviceInfo[] GetMicDevice();
        /// <summary>
        /// 获取默认的麦克风设备
        /// </summary>
        /// <param name="_id"></param>
        /// <param name="_name"></param>
        void GetDefaultMicDevice(ref string _id, ref string _name);
        /// <summary>
        /// 设置麦克风设备
        /// </summary>
        /// <param name="_id"></param>
        void SetMicDevice(string _id);

        /// <summary>
        /// 启动视频
        /// </summary>
        void EnableVideo();
        /// <summary>
        /// 开启视频预览
        /// </summary>
        void StartPreview();
        /// <summary>
        /// 结束视频预览
        /// </summary>
        void StopPreview();

        /// <summary>
        /// 启动录音设备测试
        /// </summary>
        void StartRecordingDeviceTest();
        /// <summary>
        /// 结束录音设备测试
        /// </summary>
        void StopRecordingDeviceTest();
        
        /// <summary>
        /// 启动音频
        /// </summary>
        public void EnableAudio(){}
        /// <summary>
        /// 关闭音频
        /// </summary>
        public void DisableAudio(){}
        /// <summary>
        /// 启动播放设备测试
        /// </summary>
        /// <param name="_path"></param>
        public void StartPlaybackDeviceTest(string _path){}
        /// <summary>
        /// 结束播放设备测试
        /// </summary>
        public void StopPlaybackDeviceTest(){}

        /// <summary>
        /// 设置耳返设置
        /// </summary>
        /// <param name="_enabled"></param>
        /// <param name="_type"></param>
        public void EnableInEarMonitoring(bool _enabled, EAR_MONITORING_FILTER_TYPE _type){}
        /// <summary>
        /// 加入单独的房间
        /// </summary>
        /// <param name="_channelId"></param>
        /// <param name="_id"></param>
        public void JoinSingleLiveRoom(string _channelId, uint _id){}
        /// <summary>
        /// 退出单独的房间
        /// </summary>
        public void ExitSingleLiveRoom(){}
        
        /// <summary>
        /// 订阅流
        /// </summary>
        /// <param name="_rc"></param>
        public void JoinLiveRoomSub(RtcConnection _rc){}
        /// <summary>
        /// 取消订阅
        /// </summary>
        /// <param name="_rc"></param>
        public void LeaveLiveRoomSub(RtcConnection _rc){}
        
        /// <summary>
        /// 设置特殊视频阻塞
        /// </summary>
        /// <param name="_mute"></param>
        public void MuteLocalVideoStreamSub(bool _mute){}
        
        /// <summary>
        /// 设置角色
        /// </summary>
        /// <param name="_role"></param>
        public void SetClientRole(CLIENT_ROLE_TYPE _role){}
        /// <summary>
        /// 关闭本地视频
        /// </summary>
        /// <param name="_enabled"></param>
        public void SetSelfVideoEnabled(bool _enabled){}

        /// <summary>
        /// 加入频道
        /// </summary>
        /// <param name="_rc"></param>
        public void JoinLiveRoomGroup(RtcConnection _rc){}
        /// <summary>
        /// 退出频道
        /// </summary>
        /// <param name="_rc"></param>
        public void LeaveLiveRoomGroup(RtcConnection _rc){}
        /// <summary>
        /// 打开或关闭音频阻塞
        /// </summary>
        /// <param name="_mute"></param>
        public void MuteLocalAudioStreamGroup(bool _mute){}
        /// <summary>
        /// 打开或关闭视频阻塞
        /// </summary>
        /// <param name="_mute"></param>
        public void MuteLocalVideoStreamGroup(bool _mute){}
        
        /// <summary>
        /// 设置3d贴图
        /// </summary>
        /// <param name="_name"></param>
        public void SetVideoEffectObj(string _name){}

        /// <summary>
        /// By default no media player is created and null is returned, so callers must handle null.
        /// </summary>
        public IMediaPlayer CreateAgoraMediaPlayer(LiveReplayMediaPlayer _player, string _name)
        {
            return null;
        }

        public void DestroyAgoraMediaPlayer(IMediaPlayer _player){}
    }

    public class LivePlayerReport
    {
        public float OpenMicTime = 0f;
        public float SpeakTime=0;
        /// <summary>
        /// The begin times are taken when the report is constructed, so durations count from
        /// creation until they are reset.
        /// </summary>
        public float OpenMicBeginTime = Time.realtimeSinceStartup;
        public float TeacherAudioTotalFrozenTime = 0;
        public float TeacherVideoTotalFrozenTime = 0;
        
        public Dictionary<uint, float> StudentAudioTotalFrozenTime = new Dictionary<uint, float>();
        public Dictionary<uint, float> StudentVideoTotalFrozenTime = new Dictionary<uint, float>();

        public float OpenVideoTime = 0f;
        public float OpenVideoBeginTime = Time.realtimeSinceStartup;
        
        public float DragOpenMicTime = 0f;
        public float DragOpenMicBeginTime = Time.realtimeSinceStartup;
        public float DragBeginTime = Time.realtimeSinceStartup;
        public float DragSpeakTime = 0f;
        
        /// <summary>
        /// Returns the mean frozen time per student, not the sum, e.g. 2s and 4s give 3s. An empty
        /// map gives 0.
        /// </summary>
        public float GetStudentAudioTotalFrozenTime()
        {
            if (StudentAudioTotalFrozenTime.Count == 0)
                return 0f;
            float time = 0f;
            foreach (var kv in StudentAudioTotalFrozenTime)
            {
                time += kv.Value;
            }

            return time / StudentAudioTotalFrozenTime.Count;
        }
        public float GetStudentVideoTotalFrozenTime()
        {
            if (StudentVideoTotalFrozenTime.Count == 0)
                return 0f;
            float time = 0f;
            foreach (var kv in StudentVideoTotalFrozenTime)
            {
                time += kv.Value;
            }

            return time/StudentVideoTotalFrozenTime.Count;
        }

        public void OnLiveEnd()
        {
            // Open-mic time is closed off here only if the mic is still unmuted and unlocked at
            // the end.
            var self = LivePlayerManager.Instance.SelfStudentData;
            if (self.AudioMute == false && self.AudioLock == false)
            {
                OpenMicTime = Time.realtimeSinceStartup - OpenMicBeginTime;
            }
        }
    }
}
