/*
 * Wraps an Agora IMediaPlayer and the VideoSurface it draws into for one replay clip. Offset is
 * added to every position passed to Open and Seek, so callers work in clip-relative positions.
 * OnState stores each reported state, and Play, Pause and Resume read that stored State to pick
 * the player call. Callbacks are raised from OnState and CheckPlayState; UnInit clears them and
 * destroys the surface. Player is not null-checked outside OnState, so it must be assigned before
 * the other calls.
 */
using System;
using Agora.Rtc;
using FairyGUI;
using UnityEngine;

namespace Scripts.Hotfix
{
	public class LiveReplayMediaPlayer
	{
		public string Src;
		public long Offset;
		public long EndOffset;
		public LiveReplayMediaPlayerState State;
		public IMediaPlayer Player;
		public VideoSurface Video;

		public Action OnLoadComplete;
		public Action OnStop;
		public Action OnPlayComplete;
		public Action<long> OnPositionChange;
		public Action<string> OnError;
		/// <summary>
		/// Stores the realtimeSinceStartup value, in seconds, at which the current freeze began.
		/// </summary>
		public float FreezingBeginTime = 0;

		public void UnInit()
		{
			if (Video != null)
			{
				Video.SetEnable(false);
				GameObject.Destroy(Video);
				Video = null;
			}

			OnLoadComplete = null;
			OnStop = null;
			OnPlayComplete = null;
			OnPositionChange = null;
			OnError = null;
		}

		public void SetLoader(GLoader _loader)
		{
			// Reuses a VideoSurface already on the loader's game object, so calling SetLoader
			// twice on the same loader does not add a second component.
			Video = _loader.displayObject.gameObject.GetComponent<VideoSurface>();
			if (Video == null)
				Video = _loader.displayObject.gameObject.AddComponent<VideoSurface>();
			Video.SetFGUILoader(_loader);
		}

		public void OpenSrc(string _src, long _start)
		{
			// With Offset 3000 and _start 500, the player opens at 3500. The returned code is only
			// logged, never checked.
			int code = Player.Open(_src, _start + Offset);
			Debug.LogFormat("OpenSrc code {0}", code);
		}

		public void Play()
		{
			// From LoadComplete, playback starts; from Pause, it resumes. In any other state,
			// including Playing, nothing happens.
			if (State == LiveReplayMediaPlayerState.LoadComplete)
				Player.Play();
			else if (State == LiveReplayMediaPlayerState.Pause)
				Player.Resume();
		}

		public void Pause()
		{
			if (State == LiveReplayMediaPlayerState.Playing)
				Player.Pause();
		}

		public void Resume()
		{
			if (State == LiveReplayMediaPlayerState.Pause)
				Player.Resume();
		}

		public void Seek(long _pos)
		{
			// Applies the same shift as OpenSrc: Seek(500) with Offset 3000 seeks to 3500.
			var p = _pos + Offset;
			Player.Seek(p);
		}

		public void OnPositionChanged(long _pos)
		{
			OnPositionChange?.Invoke(_pos);
		}

		public void AdjustPlayoutVolume(int _v)
		{
			Player.AdjustPlayoutVolume(_v);
		}

		public void OnState(LiveReplayMediaPlayerState _state)
		{
			State = _state;
			switch (_state)
			{
				case LiveReplayMediaPlayerState.LoadComplete:
				{
					// The state is already stored, but without both Player and Video the surface
					// is not bound and OnLoadComplete is not raised.
					if (Player == null || Video == null)
						return;
					// Binds the surface to this player's id as a media-player source before
					// enabling it.
					Video.SetForUser((uint)Player.GetId(), "", VIDEO_SOURCE_TYPE.VIDEO_SOURCE_MEDIA_PLAYER);
					Video.SetEnable(true);
					OnLoadComplete?.Invoke();
					break;
				}
				case LiveReplayMediaPlayerState.Playing:
				{
					break;
				}
				case LiveReplayMediaPlayerState.Stop:
				{
					// Video may be null here after UnInit or when no loader was set.
					Video?.SetEnable(false);
					break;
				}
				case LiveReplayMediaPlayerState.PlayComplete:
				{
					OnPlayComplete?.Invoke();
					break;
				}
				case LiveReplayMediaPlayerState.Freezing:
				{
					FreezingBeginTime = Time.realtimeSinceStartup;
					break;
				}
				case LiveReplayMediaPlayerState.Error:
				{
					OnError?.Invoke("play_error");
					break;
				}
			}
		}

		/// <summary>
		/// Each call made after a freeze has lasted more than 5 seconds reports "net_bad" and
		/// restarts the timer, so a long freeze reports about once every 5 seconds of polling.
		/// </summary>
		public void CheckPlayState()
		{
			if (State == LiveReplayMediaPlayerState.Freezing)
			{
				//媒体播放卡顿5秒提示网络不稳定。
				if (Time.realtimeSinceStartup - FreezingBeginTime > 5f)
				{
					FreezingBeginTime = Time.realtimeSinceStartup;
					OnError?.Invoke("net_bad");
				}
			}
		}
	}
}
