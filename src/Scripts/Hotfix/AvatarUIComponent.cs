/*
 * Shows the player's 3D avatar inside a FairyGUI panel, along with a speech bubble, an optional
 * button, a pop-in item icon that then floats, and a spoken task clip. The constructor builds the
 * view and starts InitRenderTexture, which waits for AvatarMgr to initialise and then points the
 * scene camera at a render texture. OnLateUpdate copies that texture into the avatar loader every
 * frame. Show sets the bubble and flip state, then starts PlayAnim, ShowItem and PlayTaskAudio.
 * PlayAnim and PlayTaskAudio each poll until the model's equipment has loaded. PlayTaskAudio,
 * StopCurrentAudio and the avatar click share audioCts and currentSound, so a newer clip cancels
 * the pending waits of an older one.
 */
using System;
using System.Threading;
using DG.Tweening;
using FairyGUI;
using Hetu.IDE;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
	public class AvatarUIComponent : IDisposable
	{
		/// <summary>
		/// PlayAnim maps each non-None value to its lowercase clip name; None plays "idle".
		/// </summary>
		public enum AnimEnum
		{
			None = 0,
			Daxiaochayao = 1,
			Shangxincayanlei = 2,
			Paishousahua = 3,
			Waitousikao = 4,
			weixiao = 5,
			paizhaodongzuo = 6,
			wo = 7,
		}

		/// <summary>
		/// GetItemURL maps each non-None value to an icon in the Universal package; Show leaves the
		/// item untouched for None.
		/// </summary>
		public enum ItemEnum
		{
			None = 0,
			Bag = 1,
			Clothes = 2,
			Gift = 3,
			Photo = 4,
		}

		/// <summary>
		/// GetTaskAudioUrl maps each of the 13 non-None values to an mp3 path. For None,
		/// PlayTaskAudio plays nothing but still runs its 5 s and 5 s timers.
		/// </summary>
		public enum TaskAudioEnum
		{
			None = 0,
			PreClassPreview = 1,
			PreClassPracticeHigh = 2,
			ErrorCorrection = 3,
			PostClassSummary = 4,
			ConsolidationExercise = 5,
			RewardExpiredPreTask = 6,
			CourseUnlockSoon = 7,
			CourseCompleted = 8,
			ContinueCourse = 9,
			AllCompleted = 10,
			NewItem = 11,
			NewOutfit = 12,
			TakePhoto = 13
		}

		private GComponent viewComponent;
		private GLoader avatarLoader;

		private GComponent bubble;
		private GButton btnGoto;

		private GLoader itemLoader;
		/// <summary>
		/// Stays null until InitRenderTexture finds the camera, and OnLateUpdate does nothing while
		/// it is null.
		/// </summary>
		private RenderTexture renderTexture;
		private int captureWidth;
		private int captureHeight;
		private UnityEngine.Camera camera;
		private Action btnCallBack;
		private Tweener itemFloatTweener;
		private Tweener itemScaleTweener;
		/// <summary>
		/// Set first in Dispose so the polling loop in InitRenderTexture can exit.
		/// </summary>
		private bool disposed;
		/// <summary>
		/// Captured in ShowItem as the base of the float loop, and restored by HideItem.
		/// </summary>
		private float itemLoaderOriginY;
		private string cachedMsg;
		/// <summary>
		/// Kept so that OnAvatarClick can replay the same animation with the stored clip.
		/// </summary>
		private AnimEnum lastAnim;

		// 当前正在播放的音频句柄
		private ISoundInstance currentSound;
		// 当前取消令牌，停止音频时取消后续的异步等待
		private CancellationTokenSource audioCts;
		// 最近一次播放的任务音频
		private TaskAudioEnum lastTaskAudio;

		public GComponent ViewComponent => viewComponent;
		/// <summary>
		/// PlayAnim and PlayTaskAudio poll this gate; TriggerSpeakAnim does nothing while it is
		/// false.
		/// </summary>
		private bool IsModelLoaded => AvatarMgr.Instance.PlayerModel != null && AvatarMgr.Instance.PlayerModel.IsEquipLoaded;

		public AvatarUIComponent()
		{
			// A failure while building the view is logged rather than thrown, so the constructor
			// still returns an object.
			try
			{
				viewComponent = UIPackage.CreateObject("Universal", "AvatarUI").asCom;
				avatarLoader = viewComponent.GetChild("avatar_loader").asLoader;
				bubble = viewComponent.GetChild("bubble").asCom;
				btnGoto = bubble.GetChild("btn").asButton;
				itemLoader = viewComponent.GetChild("item_loader").asLoader;
				itemLoader.visible = false;
				avatarLoader.onClick.Set(OnClickAvatar);
				btnGoto.onClick.Set(OnBtnClick);
				// This is async void, so it returns at its first await and construction continues
				// without waiting for it.
				InitRenderTexture();
				// Dispose removes this handler again.
				AppModule.onLateUpdate += OnLateUpdate;
			}
			catch (Exception e)
			{
				Log.Error(e);
			}
		}

		private async void InitRenderTexture()
		{
			// hide until avatar is loaded
			viewComponent.visible = false;
			// Polls every 100 ms and stops early if Dispose runs before AvatarMgr is initialised.
			while (!AvatarMgr.Instance.IsInit && !disposed)
			{
				await FSTask.Delay(100);
			}
			if (disposed) return;
			viewComponent.visible = true;

			var playerCameraGo = UnityEngine.GameObject.Find("camera_mainpage");
			if (playerCameraGo == null)
			{
				UnityEngine.Debug.LogError("[AvatarUIComponent] camera not found");
				return;
			}
			camera = playerCameraGo.GetComponent<UnityEngine.Camera>();
			// Returning here leaves renderTexture null, so the avatar loader never receives a
			// texture.
			if (camera == null) return;
			camera.enabled = true;
		    AvatarMgr.Instance.TriggerGound(false);

			// The loader size is rounded to whole pixels, so 300.4 by 500.6 becomes a 300 by 501
			// texture.
			captureWidth = UnityEngine.Mathf.RoundToInt(avatarLoader.width);
			captureHeight = UnityEngine.Mathf.RoundToInt(avatarLoader.height);
			// Low-memory devices get a 16-bit depth buffer and ARGB4444, which uses 2 bytes per
			// pixel instead of the 4 that ARGB32 uses.
			if (DeviceInfo.LowMemoryDevice)
				renderTexture = new RenderTexture(captureWidth, captureHeight, 16, RenderTextureFormat.ARGB4444);
			else
				renderTexture = new RenderTexture(captureWidth, captureHeight, 24, RenderTextureFormat.ARGB32);
			camera.targetTexture = renderTexture;
		}

		private void OnLateUpdate()
		{
			// Each late frame wraps the render texture in a new NTexture and assigns it to the
			// loader.
			if (renderTexture != null)
			{
				avatarLoader.texture = new NTexture(renderTexture);
			}
		}

		/// <summary>
		/// An empty text hides the bubble. The button shows only when callBack is given. flip
		/// mirrors the avatar through scaleX = -1 and moves both flip controllers to page 1.
		/// </summary>
		public void Show(AnimEnum anim = AnimEnum.None, ItemEnum item = ItemEnum.None, TaskAudioEnum taskAudio = TaskAudioEnum.None,
			string text = "", bool flip = false, string btnText = "", Action callBack = null)
		{
			lastAnim = anim;
			bubble.visible = !string.IsNullOrEmpty(text);
			bubble.GetChild("text").asTextField.text = text;
			var btn = bubble.GetChild("btn").asButton;
			btn.visible = callBack != null;
			btn.text = btnText;
			bubble.GetController("button_visible").selectedIndex = btn.visible ? 1 : 0;
			bubble.GetController("flip").selectedIndex = flip ? 1 : 0;
			viewComponent.GetController("flip").selectedIndex = flip ? 1 : 0;

			avatarLoader.scaleX = (flip ? -1 : 1);
			btnCallBack = callBack;
			PlayAnim(anim);
			// Passing None keeps any item already on screen as it is instead of hiding it.
			if (item != ItemEnum.None)
			{
				ShowItem(item);
			}
			// Stored so that a click on the avatar can replay the clip.
			lastTaskAudio = taskAudio;
			PlayTaskAudio(taskAudio);
		}

		// 停止并清除当前播放的音频
		public void StopAudioExternal()
		{
			// This also hides the bubble and returns the model to idle, which StopCurrentAudio
			// alone does not do.
			StopCurrentAudio();
			bubble.visible = false;
			AvatarMgr.Instance.PlayerModel?.CrossFadeIdle();
		}

		public void TriggerBubble(bool trigger)
		{
			bubble.visible = trigger;
		}

		/// <summary>
		/// Cancelling the token makes any pending PlayTaskAudio call return at its next check, so
		/// it cannot hide the bubble later.
		/// </summary>
		private void StopCurrentAudio()
		{
			TriggerSpeakAnim(false);
			audioCts?.Cancel();
			audioCts = null;
			currentSound?.Stop();
			currentSound = null;
		}

		/// <summary>
		/// For a 3.2 s clip it waits 3200 ms, stops the speak animation, waits another 5000 ms,
		/// then hides the bubble and returns the model to idle.
		/// </summary>
		private async void PlayTaskAudio(TaskAudioEnum taskAudio)
		{
			StopCurrentAudio();

			float duration = 5f;
			// Each call checks its own local cts, not the field that a newer call overwrites, so
			// only the newest call stays alive.
			var cts = new CancellationTokenSource();
			audioCts = cts;
			if (taskAudio != TaskAudioEnum.None)
			{
				var url = GetTaskAudioUrl(taskAudio);
				await AudioModule.LoadSound(url);
				// wait until the model is loaded before playing audio and speak anim
				while (!IsModelLoaded)
				{
					await FSTask.Delay(100);
				}
				// This check runs after loading and after the model wait, so a call that was
				// superseded in the meantime plays nothing.
				if (cts.IsCancellationRequested) return;
				currentSound = AudioModule.PlaySound(url, AudioChannel.Dialogue);
				TriggerSpeakAnim(true);
				duration = currentSound.GetDuration();
			}
			// The cast truncates, so 3.2459 s becomes 3245 ms.
			await FSTask.Delay((int)(duration * 1000));
			if (cts.IsCancellationRequested) return;
			if (taskAudio != TaskAudioEnum.None) TriggerSpeakAnim(false);

			await FSTask.Delay(5000);
			if (cts.IsCancellationRequested) return;
			bubble.visible = false;
			AvatarMgr.Instance.PlayerModel?.CrossFadeIdle();
		}

		private void TriggerSpeakAnim(bool trigger)
		{
			Log.Info($"[Player3D] TriggerSpeakAnim trigger={trigger} loaded={IsModelLoaded}");
			if (IsModelLoaded)
			{
				if (trigger)
				{
					AvatarMgr.Instance.PlayerModel?.StartSpeaking();
				}
				else
				{
					AvatarMgr.Instance.PlayerModel?.StopSpeaking();
				}
			}
		}

		/// <summary>
		/// After a 1 s delay the icon scales from 0 to 1 over 0.3 s with OutBack, and StartFloating
		/// runs when that finishes.
		/// </summary>
		public void ShowItem(ItemEnum item)
		{
			// Kills the float loop and any still-pending scale-in tween.
			itemFloatTweener?.Kill();
			itemScaleTweener?.Kill();
			itemLoader.visible = true;
			itemLoader.url = GetItemURL(item);
			itemLoaderOriginY = itemLoader.y;
			itemLoader.SetScale(0, 0);
			itemScaleTweener = DOTween.To(() => itemLoader.scaleX, (v) => itemLoader.SetScale(v, v), 1f, 0.3f)
				.SetEase(Ease.OutBack)
				.OnComplete(StartFloating)
				.SetDelay(1f);
		}

		private void StartFloating()
		{
			// Moves 12 units up from the origin (FairyGUI y grows downward) over 1 s and back
			// again, looping forever until killed.
			itemFloatTweener = DOTween.To(() => itemLoader.y, (v) => itemLoader.y = v, itemLoaderOriginY - 12, 1f)
				.SetEase(Ease.InOutSine)
				.SetLoops(-1, LoopType.Yoyo);
		}

		public void HideItem()
		{
			itemScaleTweener?.Kill();
			itemScaleTweener = null;
			itemFloatTweener?.Kill();
			itemFloatTweener = null;
			itemLoader.visible = false;
			itemLoader.y = itemLoaderOriginY;
		}

		/// <summary>
		/// Any other value returns an empty URL.
		/// </summary>
		private string GetItemURL(ItemEnum item)
		{
			switch (item)
			{
				case ItemEnum.Bag:
					return UIPackage.GetItemURL("Universal", "bag");
				case ItemEnum.Clothes:
					return UIPackage.GetItemURL("Universal", "clothes");
				case ItemEnum.Gift:
					return UIPackage.GetItemURL("Universal", "gift");
				case ItemEnum.Photo:
					return UIPackage.GetItemURL("Universal", "photo");
				default:
					return string.Empty;
			}
		}

		private static string GetTaskAudioUrl(TaskAudioEnum audio)
		{
			switch (audio)
			{
				case TaskAudioEnum.NewItem:
					return "audio/task/new_item.mp3";
				case TaskAudioEnum.AllCompleted:
					return "audio/task/all_completed.mp3";
				case TaskAudioEnum.RewardExpiredPreTask:
					return "audio/task/reward_expired_pre_task.mp3";
				case TaskAudioEnum.CourseCompleted:
					return "audio/task/course_completed.mp3";
				case TaskAudioEnum.ConsolidationExercise:
					return "audio/task/consolidation_exercise.mp3";
				case TaskAudioEnum.TakePhoto:
					return "audio/task/take_photo.mp3";
				case TaskAudioEnum.NewOutfit:
					return "audio/task/new_outfit.mp3";
				case TaskAudioEnum.ContinueCourse:
					return "audio/task/continue_course.mp3";
				case TaskAudioEnum.PreClassPracticeHigh:
					return "audio/task/pre_class_practice_high.mp3";
				case TaskAudioEnum.PreClassPreview:
					return "audio/task/pre_class_preview.mp3";
				case TaskAudioEnum.PostClassSummary:
					return "audio/task/post_class_summary.mp3";
				case TaskAudioEnum.CourseUnlockSoon:
					return "audio/task/course_unlock_soon.mp3";
				case TaskAudioEnum.ErrorCorrection:
					return "audio/task/error_correction.mp3";
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Replays only when Show was given a clip and nothing is playing now, so repeated taps
		/// during playback do nothing.
		/// </summary>
		private void OnClickAvatar()
		{
			if (lastTaskAudio != TaskAudioEnum.None)
			{
				// 若音频已播完则 currentSound 为 null 或 IsPlaying 为 false
				if (currentSound == null || !currentSound.IsPlaying)
				{
					bubble.visible = true;
					PlayAnim(lastAnim);
					PlayTaskAudio(lastTaskAudio);
				}
			}
		}

		private void OnBtnClick(EventContext context)
		{
			btnCallBack?.Invoke();
		}

		/// <summary>
		/// Once the model is loaded it turns the ground shadow off and then plays the mapped clip.
		/// </summary>
		private async void PlayAnim(AnimEnum anim)
		{
			while (!IsModelLoaded)
			{
				await FSTask.Delay(100);
			}
			AvatarMgr.Instance.TriggerShadow(false);
			var animName = anim switch
			{
				AnimEnum.Daxiaochayao => "daxiaochayao",
				AnimEnum.Shangxincayanlei => "shangxincayanlei",
				AnimEnum.Paishousahua => "paishousahua",
				AnimEnum.Waitousikao => "waitousikao",
				AnimEnum.weixiao => "weixiao",
				AnimEnum.paizhaodongzuo => "paizhaodongzuo",
				AnimEnum.wo => "wo",
				_ => "idle",
			};
			AvatarMgr.Instance.PlayerModel.PlayAnimation(animName);
		}

		public void Dispose()
		{
			// Set before anything else so that an InitRenderTexture call still waiting exits
			// without touching the disposed view.
			disposed = true;
			StopCurrentAudio();
			itemScaleTweener?.Kill();
			itemScaleTweener = null;
			itemFloatTweener?.Kill();
			itemFloatTweener = null;
			AppModule.onLateUpdate -= OnLateUpdate;
			if (null != camera)
			{
				camera.enabled = false;
				camera.targetTexture = null;
			}
			if (renderTexture != null)
			{
				// Detached from the camera first, then released and destroyed.
				renderTexture.Release();
				GameObject.Destroy(renderTexture);
				renderTexture = null;
			}
			btnCallBack = null;
			viewComponent.Dispose();
			AvatarMgr.Instance.PlayerModel?.CrossFadeIdle();
		}
	}
}
