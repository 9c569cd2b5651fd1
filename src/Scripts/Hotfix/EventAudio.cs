/*
 * Loads a sound from the bundled resources or, failing that, by downloading it. It plays the sound
 * on the effects channel and fires named callbacks once playback passes given millisecond
 * positions. The constructor starts loading at once. Play may be called before loading ends; it
 * then only records the request, and the load step starts the sound when it finishes. After
 * loading, a polling loop reads the sound position, triggers markers and detects the end of
 * playback, sending notifications through the facade. Dispose sets a flag that ends the loop and
 * unloads the sound.
 */
using System;
using System.Collections.Generic;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using System.IO;
using System.Threading;
using Dravilix.Morton3D.Player.Config;
using UnityEngine;
using VeryFS.Utilities.Async;
using VeryFS.Utilities.Network;

namespace Scripts.Hotfix
{
	//播放世界音频元素，支持事件触发
	internal class EventMarker
	{
		public string name;
		public uint time;		//触发时间，单位为毫秒
		public Action callback;
		/// <summary>
		/// Set when the playback position first reaches time, and reset by Play so the marker fires
		/// again on each new play.
		/// </summary>
		public bool triggered;
	}

	public class EventAudio
	{
		public const string TAG = "[EventAudio]";
		public const string ConstName = "EventAudio";

		bool _disposed = false;
		bool _downloading = false;
		/// <summary>
		/// Records the requested play state, which can be true before any sound instance exists.
		/// The polling loop clears it when playback ends.
		/// </summary>
		bool _playing = false;
		bool _paused = false;
		string _url;
		List<EventMarker> _eventMarkers = new List<EventMarker>();
		ISoundInstance _soundInstance;

		public bool playing { get { return _playing; } }
		public string url { get { return _url; } }

		private EventAudio() { }
		public EventAudio(IOnlineRes onlineRes)
		{
			StartLoad(onlineRes);
		}

		/// <summary>
		/// The list is locked because the polling loop iterates it under the same lock, so markers
		/// can be added while playback runs.
		/// </summary>
		public void AddEventMarker(string markerName, uint positionMs, Action callback)
		{
			lock (_eventMarkers)
				_eventMarkers.Add(new EventMarker { name = markerName, time = positionMs, callback = callback });
		}

		public void Play()
		{
			if (_playing)
			{
				HotLog.Debug($"{TAG}Play status error, current={_playing}");
				return;
			}
			_playing = true;
			_paused = false;

			// Resetting every marker lets a replay fire them again from the start.
			foreach (var marker in _eventMarkers)
				marker.triggered = false;

			// While the sound is still loading, the call only records _playing and _paused.
			// StartLoad plays the sound once loading completes.
			if(!AudioModule.IsSoundExists(_url))
			{
				HotLog.Debug($"{TAG}Sound {_url} is loading!");
				return;
			}

			_soundInstance = AudioModule.PlaySound(_url, AudioChannel.Effects);
			VeryFacade.Instance.SendNotification("EVT_AUDIO_PLAYED", ConstName);
		}


		public void Stop()
		{
			if (!_playing)
				return;

			_playing = false;
			// The stopped notification is sent only when an instance was actually playing.
			if(_soundInstance != null && _soundInstance.IsPlaying)
			{
				_soundInstance.Stop();
				VeryFacade.Instance.SendNotification("EVT_AUDIO_STOPPED", ConstName);
			}
		}


		public void Dispose()
		{
			if (_disposed)
				return;

			HotLog.Debug($"{TAG}Dispose {_url}!");

			_disposed = true;
			AudioModule.UnloadSound(_url);
		}

		public void SetPaused(bool paused)
		{
			_paused = paused;
			// Before an instance exists, the value is kept in _paused and applied when StartLoad
			// creates the instance.
			if(_soundInstance != null)
				_soundInstance.Paused = paused;
		}

		//监听位置事件，采用线程模式，确保精确的触发时间
		async void Update(bool thread)
		{
			// Polls about every millisecond until Dispose. Each pass either fires the markers
			// whose time has been reached or detects that a started sound has stopped.
			while (!_disposed)
			{
				if (_soundInstance != null)
				{
					if (!_soundInstance.Paused && _soundInstance.IsPlaying)
					{
						uint pos = _soundInstance.GetPositionMS();
						lock (_eventMarkers)
						foreach (var marker in _eventMarkers)
						{
							// Example: with markers at 500 and 1200 ms and a position of 1250,
							// both fire in the same pass, and each fires only once.
							if (!marker.triggered && pos >= marker.time)
							{
								marker.triggered = true;

								if (thread)
								{
									// In thread mode, the callback is posted to
									// SingleThreadSyncContext instead of running on the polling
									// thread.
									SingleThreadSyncContext.Instance.Post(_ =>
									{
										HotLog.Debug($"{TAG}Trigger marker {marker.name} time={marker.time}, current={pos}");
										marker.callback?.Invoke();
									}, marker);
								}
								else
								{
									HotLog.Debug($"{TAG}Trigger marker {marker.name} time={marker.time}, current={pos}");
									marker.callback?.Invoke();
								}
							}
						}
					}
					//播放结束
					else if (_playing && !_soundInstance.IsPlaying)
					{
						_playing = false;

						if (thread)
						{
							SingleThreadSyncContext.Instance.Post(_ =>
							{
								VeryFacade.Instance.SendNotification("EVT_AUDIO_STOPPED", ConstName);
								VeryFacade.Instance.SendNotification("EVT_AUDIO_COMPLETED", ConstName);
							}, null);
						}
						else
						{
							VeryFacade.Instance.SendNotification("EVT_AUDIO_STOPPED", ConstName);
							VeryFacade.Instance.SendNotification("EVT_AUDIO_COMPLETED", ConstName);
						}
					}

				}

				if (thread)
					Thread.Sleep(1);
				else
					await FSTask.Delay(1);
			}

			HotLog.Debug($"{TAG}EventAudio Update thread is aborted!");
		}

		//开始下载和加载
		async void StartLoad(IOnlineRes onlineRes)
		{
			// Bundled resources take priority. In the editor with editor asset loading, the check
			// looks for a file under Assets/BundleResources; otherwise a resource lookup must
			// return a non-default location.
			string resPath = onlineRes.GetResourcePath();

			if (_downloading)
			{
				HotLog.Debug($"{TAG}StartLoad {resPath} is already downloading!");
				return;
			}
			bool hasResource = false;
			//查找课程Package是否包含资源
			if(UnityEngine.Application.isEditor && ResourceModule.IsEditorLoadAsset)
			{
				string filepath = Path.GetFullPath($"Assets/BundleResources/{resPath}.bytes");
				hasResource = File.Exists(filepath);
			}
			else
			{
				string assetPath;
				var loc = ResourceModule.GetResourceFullPath(resPath, false, out assetPath);
				hasResource = loc != default(ResourceModule.ResourceLocation);
			}
			if (hasResource)
			{
				HotLog.Debug($"{TAG}StartLoad from course package");
				_url = resPath;
				StartLoad(resPath);
				return;
			}

			//课程没有资源，从URL下载
			HotLog.Debug($"{TAG}StartLoad from remote url");
			// Without a bundled copy, the sound is downloaded. The prefixed URL then becomes the
			// key used to play and unload it.
			_url = WebAPI.AddHttpPrefix(onlineRes.GetURL());
			byte[] bytes = await WebRequestUtil.DownLoadFile(_url);
			StartLoad(_url, bytes);
		}

		/// <summary>
		/// Loads from memory when bytes are given, otherwise by key, then starts the polling loop
		/// on a separate thread.
		/// </summary>
		async void StartLoad(string url, byte[] bytes = null)
		{
			if (_downloading)
			{
				HotLog.Debug($"{TAG}StartLoad {url} is already downloading!");
				return;
			}

			try
			{
				_downloading = true;

				HotLog.Debug($"{TAG}StartLoad {url}!");
				if (bytes != null)
				{
					AudioModule.LoadSound(url, bytes);
				}
				else
				{
					await AudioModule.LoadSound(url);
				}
				//创建用于监听游戏时间的线程, 网页版音频：在子线程里创建WebGLAudio会导致音频异常，报错信息：WebGLAudioRegisterCallback is called from a non-main thread!
				FSTask.ThreadStart(() => Update(true));
			}
			catch (Exception e)
			{
				HotLog.Debug($"{TAG}Load sound {url} error={e}");
			}
			finally
			{
				_downloading = false;
			}

			//检查状态
			if (_disposed)
			{
				// When Dispose ran during loading, the freshly loaded sound is unloaded here.
				AudioModule.UnloadSound(url);
			}
			else if (_playing)
			{
				// A Play requested during loading starts the sound now, and a pause set in the
				// meantime is applied to the new instance.
				_soundInstance = AudioModule.PlaySound(url, AudioChannel.Effects);
				VeryFacade.Instance.SendNotification("EVT_AUDIO_PLAYED", ConstName);
				if (_paused)
					_soundInstance.Paused = true;
			}
		}
	}
}
