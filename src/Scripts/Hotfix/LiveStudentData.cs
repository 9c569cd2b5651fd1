/*
 * Tracks one participant of a live room: identity and lock flags read from server JSON, device
 * mute and work flags, network states, and pending audio or video requests. ReadData applies only
 * the keys present, GetCurReqType expires requests older than a minute, and GetNetState combines
 * the two network states. The static fields hold values shared by all participants.
 */
using System;
using System.Linq;
using System.Security.Policy;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;


namespace Scripts.Hotfix
{
	public class LiveStudentData
	{
		
		/// <summary>
		/// Static, so there is one value for the whole room, not one per participant.
		/// </summary>
		public static bool AllAudioLock = false;
		public static bool AllVideoLock = false;
		public static float CameraRequestTime = 0.0f;
		public static float MicRequestTime = 0.0f;
		/// <summary>
		/// rtc用户id
		/// </summary>
		public uint Uid;
		public string ChannelId;
		//如果直播间已经存在子直播间，需要修改这个变量
		public bool IsJoinedSubLiveRoom = false;
		
		//以下来自另一个数据库
		public string UserId;
		public string Name;
		private string m_avatar;
		public bool AudioLock = false;
		public bool VideoLock = false;

		public string Avatar
		{
			get
			{
				return m_avatar;
			}
			set
			{
				// Every assigned avatar passes through AppProxy.AvatarAddSuffix, so the getter
				// returns the adjusted string.
				m_avatar = AppProxy.AvatarAddSuffix(value);
			}
		}

		public bool AudioMute = false;
		public bool VideoMute = false;
		public bool SoundWork = true;
		public bool AudioWork = true;
		public bool VideoWork = true;
		/// <summary>
		/// Times come from Time.realtimeSinceStartup, and 0 means no pending request.
		/// </summary>
		public float AudioReqTime = 0;
		public float VideoReqTime = 0;
		public int AudioNetState = 0;
		public int VideoNetState = 0;
		public bool AudioPermission = true;
		public bool IsShowInDrag = false;
		
		public void ReadData(JsonData _json, bool _self)
		{
			// Only keys that are present are applied, so a partial update keeps the other fields.
			if(_json.ContainsKey("id")) UserId = _json.ReadString("id", "");
			if(_json.ContainsKey("nickName")) Name = _json.ReadString("nickName", "");
			if(_json.ContainsKey("avatar")) Avatar = _json.ReadString("avatar", "");
			if(_json.ContainsKey("audioLock")) AudioLock = _json.ReadInt("audioLock", 0) == 1;
			if(_json.ContainsKey("videoLock")) VideoLock = _json.ReadInt("videoLock", 0) == 1;
			// For the local user, the mute and work flags are skipped and keep their current
			// values.
			if (_self) return;
			if(_json.ContainsKey("audioMute")) AudioMute = _json.ReadInt("audioMute", 0) == 1;
			if(_json.ContainsKey("videoMute")) VideoMute = _json.ReadInt("videoMute", 0) == 1;
			if(_json.ContainsKey("audioWork")) AudioWork = _json.ReadInt("audioWork", 0) == 1;
			if(_json.ContainsKey("videoWork")) VideoWork = _json.ReadInt("videoWork", 0) == 1;
		}

		/// <summary>
		/// Returns 0 when the newer pending request is audio, 1 when it is video, and -1 when there
		/// is none, and clears requests 60 s or older. For example, audio at 100 and video at 110
		/// with the clock at 130 give ages 30 and 20, so the result is 1; equal ages return 0.
		/// </summary>
		public int GetCurReqType()
		{
			var audioTime = Int32.MaxValue;
			if (AudioReqTime != 0)
			{
				audioTime = (int)(Time.realtimeSinceStartup - AudioReqTime);
				if (audioTime >= 60)
				{
					AudioReqTime = 0;
					audioTime = Int32.MaxValue;
				}
			}
			var videoTime = Int32.MaxValue;
			if (VideoReqTime != 0)
			{
				videoTime = (int)(Time.realtimeSinceStartup - VideoReqTime);
				if (videoTime >= 60)
				{
					VideoReqTime = 0;
					videoTime = Int32.MaxValue;
				}
			}

			if (audioTime <= videoTime && audioTime != Int32.MaxValue) return 0;
			if (videoTime <= audioTime && videoTime != Int32.MaxValue) return 1;
			return -1;
		}
		
		public int GetNetState()
		{
			var tempAudioNet = 0;
			// A stream counts only when it works and is unmuted; for example, muted audio at state
			// 3 and video at 1 give 1.
			if (AudioWork && !AudioMute)
			{
				tempAudioNet = AudioNetState;
			}
			var tempVideoNet = 0;
			if (VideoWork && !VideoMute)
			{
				tempVideoNet = VideoNetState;
			}
			return Math.Max(tempAudioNet, tempVideoNet);
		}

		public string GetSubLiveRoomId()
		{
			if (ChannelId == null) return string.Empty;
			// Replaces every "rc" in the id, so "rc12" becomes "sc12".
			return ChannelId.Replace("rc", "sc");
		}
	}
}
