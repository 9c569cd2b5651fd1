/*
 * Runs the AI dog popup, combining a live camera feed, a chat line with typewriter text and PCM
 * voice playback, a water-mark indicator, two Spine animation layers and a gesture overlay in one
 * FairyGUI window. The framework calls OnCreate, OnRegister and OnRemove, and each hands off to
 * the Emoji, Chat and Camera parts in turn. While the popup is registered, OnUpdate runs every
 * frame through AppModule.onUpdate to flip the camera image and refresh the water mark. Each
 * animation layer holds one pending end callback, which is taken and cleared before it is invoked,
 * so a request gets at most one end code.
 */
using System;
using DG.Tweening;
using FairyGUI;
using Spine;
using Spine.Unity;
using UnityEngine;
using System.Collections.Generic;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;
using AudioUtil = VeryFS.Framework.Runtime.AudioUtil;
using AppModule = VeryFS.Framework.App.AppModule;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Binds this mediator to the AI dog view in the popup package so the framework can create it
    /// and drive its lifecycle.
    /// </summary>
    [View("PopupDogRunning.AIDog")]
    public class PopupDogRunningMediator : VeryMediator
    {
        FairyGUI.GLoader _cameraLoader;
        /// <summary>
        /// Holds the shared camera singleton from CameraOnRegister onward, so CameraOnRemove can
        /// unsubscribe the same handlers.
        /// </summary>
        WebCamTextureManager _webCamTextureManger;
        GTextField _chatTxtField;
        private PCMPlayer _pcmPlayer;
        private TypeWriterEffect _typeWriterEffect;

        private Controller _waterMarkCtrl;
        /// <summary>
        /// Counts frame time so UpdateChat changes the water mark at most every half second instead
        /// of every frame.
        /// </summary>
        private float _waterMarkUpdateTime = 0;

        /// <summary>
        /// Static flag set in OnRegister and cleared in OnRemove, so other code can check whether
        /// the popup is open without a mediator reference.
        /// </summary>
        public static bool IsVisible = false;
        
        public void CameraOnCreate()
        {
            // Needs _root, so it has to run after OnCreate has resolved the panel.
            _cameraLoader = _root.GetChild("camera").asLoader;
        }

        public void CameraOnRegister(object[] args)
        {
            _webCamTextureManger = WebCamTextureManager.Instance;
            // These subscriptions must mirror the unsubscriptions in CameraOnRemove, or the
            // singleton keeps calling a removed mediator.
            _webCamTextureManger.OnWebCamStarted += OnWebCamStarted;
            _webCamTextureManger.OnWebCamFailed += OnWebCamFailed;
            _webCamTextureManger.OnWebCamStopped += OnWebCamStopped;
            _webCamTextureManger.OnWebCamPaused += OnWebCamPaused;
            _webCamTextureManger.OnWebCamResumed += OnWebCamResumed;
        }

        public void CameraOnRemove()
        {
            _webCamTextureManger.OnWebCamStarted -= OnWebCamStarted;
            _webCamTextureManger.OnWebCamFailed -= OnWebCamFailed;
            _webCamTextureManger.OnWebCamStopped -= OnWebCamStopped;
            _webCamTextureManger.OnWebCamPaused -= OnWebCamPaused;
            _webCamTextureManger.OnWebCamResumed -= OnWebCamResumed;
        }

        private void OnWebCamStarted()
        {
            // Wraps the camera's live texture so the loader shows the feed; it runs on every
            // start, including the restart from OnWebCamFailed.
            _cameraLoader.texture = new NTexture(_webCamTextureManger.Texture);
            Debug.Log("摄像头启动成功！");
        }

        private async void OnWebCamFailed(WebCamError error, string errorMsg)
        {
            Debug.LogError($"摄像头启动失败：error:{error}," + errorMsg);
            // Missing-device errors show the user a message and do not retry.
            if (WebCamError.WebCamNotify == error || WebCamError.WebCamNameNoFind == error)
            {
                UIModule.MsgBox("", "未检测到摄像头设备", MsgBoxType.MB_OK);
            }
            else if (WebCamError.WebCamNameNoFind == error)
            {
                UIModule.MsgBox("", "未检测到指定的摄像头设备", MsgBoxType.MB_OK);
            }
            else if ( WebCamError.WebCamStopped == error)
            {
                // 上次异常使得摄像头没有关闭导致的异常，需求设置重启
                _webCamTextureManger?.Dispose();
                // For the stopped case it disposes the manager, waits one second, then starts the
                // camera again with 640, 480 and 30; because the method is async void, its caller
                // does not wait for this restart.
                await FSTask.Delay(1000);
                _webCamTextureManger.StartWebCam(null, 640, 480, 30, null);
            }
        }
        
        private void OnWebCamStopped()
        {
            Debug.Log("摄像头已停止");
        }
        
        private void OnWebCamPaused()
        {
            Debug.Log("摄像头已暂停");
        }
        
        private void OnWebCamResumed()
        {
            Debug.Log("摄像头已恢复");
        }

        public void SetCameraImageVisible(bool visible)
        {
            // Showing fades alpha to 1 over half a second, linear; hiding sets alpha straight to 0
            // so the next show fades in from zero.
            _cameraLoader.visible = visible;
            if (visible)
            {
                _cameraLoader.TweenFade(1, 0.5f).SetEase(EaseType.Linear);
            }
            else
            {
                _cameraLoader.alpha = 0;
            }
        }

        void UpdateCamera()
        {
            // 镜头跟着屏幕翻转
            if (UnityEngine.Application.isMobilePlatform)
            {
                // Orientations other than the two landscape ones leave the scale unchanged.
                // Example: on Android, LandscapeLeft gives (-1, 1) and LandscapeRight gives (1,
                // -1); on other mobile platforms they give (1, 1) and (-1, -1).
                if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft) // Home健在右边
                {
                    _cameraLoader.SetScale( UnityEngine.Application.platform == RuntimePlatform.Android ? -1 : 1, 1);
                }
                else if (Input.deviceOrientation == DeviceOrientation.LandscapeRight) // Home健在左边
                {
                    _cameraLoader.SetScale(UnityEngine.Application.platform == RuntimePlatform.Android ? 1 : -1, -1);
                }
            }
        }
        
        public void ChatOnCreate()
        {
            _chatTxtField = _root.GetChild("chatTxt").asTextField;
            // The player is added to the panel's own GameObject and starts disabled; only
            // EnableAISpeak(true) turns it on, and FeedAISpeak drops audio until then.
            _pcmPlayer = _root.displayObject.gameObject.AddComponent<PCMPlayer>();
            _pcmPlayer.enabled = false;
            _waterMarkCtrl = _root.GetController("waterMark");
        }

        public void ChatOnRegister(object[] args)
        {
            _chatTxtField.text = string.Empty;
            _pcmPlayer?.Stop();
            _typeWriterEffect = new TypeWriterEffect(_chatTxtField, 0.18f, 0.05f);
            // Starts the effect with empty text so later AppendText calls can add to a running
            // typewriter.
            _typeWriterEffect.StartTyping("");
            _waterMarkCtrl.SetSelectedPage("false");
        }

        public void ChatOnRemove()
        {
            _typeWriterEffect.StopTyping();
        }
        
        public void AddChatText(string txt)
        {
            // Adds text to the typewriter, which shows it gradually.
            _typeWriterEffect.AppendText(txt);
        }

        public void SetChatText(string txt)
        {
            // Clears the typewriter first so queued characters cannot overwrite the text set
            // directly on the next line.
            _typeWriterEffect.Clear();
            _chatTxtField.text = txt;
        }

        public void EnableAISpeak(bool enable)
        {
            _pcmPlayer.enabled = enable;
            _chatTxtField.visible = enable;
            // Disabling also clears the text and stops any voice still buffered, so a later enable
            // starts clean.
            if (!enable)
            {
                SetChatText(string.Empty);
                _pcmPlayer.Stop();
                _pcmPlayer.enabled = false;
            }
        }

        public PCMPlayer GetPCMPlayer()
        {
            return _pcmPlayer;
        }

        public void FeedAISpeak(byte[] pcm)
        {
            // Logs and drops the chunk while voice is off, so no audio arrives after
            // EnableAISpeak(false).
            if (!_pcmPlayer.enabled)
            {
                Debug.LogErrorFormat("devuser--- feed ai speak pcm but player is not enabled.");
                return;
            }
            _pcmPlayer.FeedByteAudio(pcm);
        }
        
        public void UpdateChat()
        {
            _waterMarkUpdateTime += Time.deltaTime;
            if (_waterMarkUpdateTime > 0.5f)
            {
                _waterMarkUpdateTime = 0;
                if (_pcmPlayer.enabled && IsAIMarkAnim(_currentBgAnimName))
                {
                    // Example: with voice on, background "AI文字识别" and audio playing, the page is
                    // "text"; with "默认张嘴" it is "voice"; with no audio playing it is "false".
                    _waterMarkCtrl.SetSelectedPage(_pcmPlayer.IsPlaying() ? (_currentBgAnimName.StartsWith("AI") ? "text" : "voice") : "false");
                }
                else
                {
                    _waterMarkCtrl.SetSelectedPage("false");
                }
            }
        }
        
		#region 框架自带
		
		public override string MediatorName
        {
            // Returns the Name constant, so logs and mediator lookups share one string.
            get { return Name; }
        }

        public const string Name = "PopupDogRunningMediator";
        
        protected GComponent _root;
		private GButton _btnBack;
		/// <summary>
		/// Seconds since the last tap on the panel; it starts at 3 so the back button counts as
		/// already timed out.
		/// </summary>
		private float _hideBtnBackTimer = 3;

		private GLoader3D _foregroundLoader;
		private GLoader3D _backgroundLoader;
		private UISpineLoader _foregroundSpine;
		private UISpineLoader _backgroundSpine;
		private string _currentFgAnimName; // 记录当前动画标识
		private string _currentBgAnimName;
		private Action<int> _onFgAnimComplete; // 动画结束回调
		private Action<int> _onBgAnimComplete;
		/// <summary>
		/// Backgrounds during which UpdateChat may show the water mark; any other background forces
		/// the "false" page.
		/// </summary>
		private readonly List<string> _showAIMarkAnims = new List<string>()
		{
			"AI文字识别", "默认张嘴"
		};
		
		/// <summary>
		/// Replaying one of these backgrounds under the same name reuses the loaded Spine and only
		/// resumes its time scale.
		/// </summary>
		private readonly List<string> _noReCreateAnims = new List<string>()
		{
			"人脸识别", "手势识别"
		};
		
		private Controller _showGestureCtrl;
		private Controller _gestureTypeCtrl;
		private GComponent _gestureCom;
		private Transition _gestureTrans;
		private Action<int> _onGestureAnimComplete; // 动画结束回调

		public PopupDogRunningMediator() : base()
        {
        }

        protected PopupWindow Window
        {
            get { return ViewComponent as PopupWindow; }
        }

        public override void OnCreate()
        {
			HotLog.LogTrack(MediatorName, "OnCreate");

			Window.LinkButtonResult("btnClose", -1);
			
			Window.onShowAnimation = (PopupWindow pop) =>
			{
			};
			// Every child lookup in the Emoji, Chat and Camera create methods goes through _root,
			// so this must be set before those calls at the end of OnCreate.
			_root = Window.contentPane.GetChild("panel").asCom;

			_btnBack = Window.contentPane.GetChild("btnBack").asButton;
			if (UnityEngine.Application.isMobilePlatform)
			{
				// 设置布局
				Controller mobileCtrl = Window.contentPane.GetController("mobile");
				mobileCtrl.SetSelectedPage("true");
				// On mobile the window fills the screen and the mobile layout page is selected.
				Window.MakeFullScreen();
				
				_root.mask = null;

				// 由于宽度设计不足的问题，按屏幕宽度相对1440的画布设置缩放适配
				float sc = GRoot.inst.width / 1440f;
				// Example: a screen width of 2880 gives sc = 2, so the background, foreground and
				// gesture layers are drawn at double size.
				_root.GetChild("background").SetScale(sc, sc);
				_root.GetChild("foreground").SetScale(sc, sc);
				_root.GetChild("shouShi").SetScale(sc, sc);

				_btnBack.asButton.onClick.Add(() =>
				{
					Hide();
				});
				_root.onClick.Add(() =>
				{
					// Any tap shows the back button again and restarts its hide timer.
					_hideBtnBackTimer = 0;
					_btnBack.visible = true;
				});
			}

			EmojiOnCreate();
			ChatOnCreate();
			CameraOnCreate();
        }

		public override void OnRegister(object[] args)
        {
			HotLog.LogTrack(MediatorName, "OnRegister");
			IsVisible = true;
			// Resets the timer so the back button is treated as timed out each time the popup
			// opens.
			_hideBtnBackTimer = 3;

			EmojiOnRegister(args);
			ChatOnRegister(args);
			CameraOnRegister(args);
			
			// Subscribed last, after every part is ready, because OnUpdate reads the camera
			// loader, water-mark controller and PCM player.
			AppModule.onUpdate += OnUpdate;
		}

		public override void OnRemove()
        {
			HotLog.LogTrack(MediatorName, "OnRemove");
			IsVisible = false;
			SetCameraImageVisible(false);
			// Unsubscribed before the parts are torn down, so no update runs against disposed
			// Spine or cleared state.
			AppModule.onUpdate -= OnUpdate;

			EmojiOnRemove();
			ChatOnRemove();
			CameraOnRemove();
			
			// After the UI is torn down, the chat, camera and microphone are turned off through
			// the proxy.
			AIDogProxy.Instance.StopAIChat();
			AIDogProxy.Instance.EnableCamera(false, null);
			AIDogProxy.Instance.EnableMicrophone(false, null);
		}
		
		private void OnUpdate()
		{
			UpdateCamera();
			UpdateChat();
		}
		
        // 声明该模块关注的消息
        static readonly string[] notificationInterests = new string[]
        {
        };
        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(PureMVC.Interfaces.INotification notification)
        {
            // No notifications are listed, so this only traces if the framework calls it.
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
        }
        #endregion


		public void Hide()
		{
			Window.Hide();
		}

		void UpdateBtnBackState()
		{
			// Adds frame time and hides the back button once more than 3 seconds have passed since
			// the last tap.
			_hideBtnBackTimer += Time.deltaTime;
			if (_btnBack.visible && _hideBtnBackTimer > 3)
			{
				_btnBack.visible = false;
			}
		}
		
		#region 表情
		public void EmojiOnCreate()
		{
			_backgroundLoader = _root.GetChild("background").asLoader3D;
			_foregroundLoader = _root.GetChild("foreground").asLoader3D;
			_gestureCom = _root.GetChild("shouShi").asCom;
			_showGestureCtrl = _root.GetController("shouShi");
			_gestureTypeCtrl = _gestureCom.GetController("type");
			// Gets the gesture component's "t0" transition, which ShowGesture plays and
			// HideGesture stops.
			_gestureTrans = _gestureCom.GetTransition("t0");
		}

		public void EmojiOnRegister(object[] args)
		{
		}

		public void EmojiOnRemove()
		{
			// 停止所有动画
			DOTween.Clear(false);
			// 清除动画回调
			_onGestureAnimComplete = null;
			// Callbacks are dropped without being invoked, so callers get no end code for
			// animations cut off by closing the popup.
			_onFgAnimComplete = null;
			_onBgAnimComplete = null;
			_currentFgAnimName = null;
			_currentBgAnimName = null;
			_foregroundSpine?.Dispose();
			_foregroundSpine = null;
			_backgroundSpine?.Dispose();
			_backgroundSpine = null;
			_gestureTrans.Stop();
			_showGestureCtrl.SetSelectedPage("false");
		}
		
		public bool IsAIMarkAnim(string animName)
		{
			// Null or empty names, such as before any background has played or after
			// EmojiOnRemove, never show the water mark.
			if (string.IsNullOrEmpty(animName))
			{
				return false;
			}

			return _showAIMarkAnims.Contains(animName);
		}

		private void SetSpineTimeScale(float timeScale)
		{
			// Affects only the background Spine; if nothing is loaded yet, the call does nothing.
			var skeletonAnimation = _backgroundSpine?.SkeletonAnimation;
			if (skeletonAnimation != null)
			{
				skeletonAnimation.timeScale = timeScale;
			}
		}

		public void StopBgAnim(AnimationEndStatusCode code, bool disposeSpine = false)
		{
			// 停止所有动画
			DOTween.Clear(false);
			// Sets the time scale to 0, which freezes the current background pose instead of
			// removing it; PlayBackgroundAnimation sets it back to 1 when it reuses the Spine.
			SetSpineTimeScale(0);
			// Takes the callback and clears the field before invoking it, so a callback that
			// starts a new background cannot be given this end code twice.
			var onComplete = _onBgAnimComplete;
			_onBgAnimComplete = null;
			if (disposeSpine)
			{
				_backgroundSpine?.Dispose();
				_backgroundSpine = null;
			}
			onComplete?.Invoke((int)code);
		}
		
		/// <summary>
		/// 播放背景动画
		/// </summary>
		/// <param name="animName">名称</param>
		/// <param name="boardName">工程名，可以为空</param>
		/// <param name="endCallback">播放状态反馈</param>
		public void PlayBackgroundAnimation(string animName, Action<int> endCallback, string boardName)
		{
			Debug.Log("PlayBackgroundAnimation name: " + animName);
			// The previous caller gets Interrupt before the new callback is stored.
			StopBgAnim(AnimationEndStatusCode.EmojiCode_Interrupt);
			
			// 记录动画结束回调
			_onBgAnimComplete = endCallback;

			// reCreate is false only when the same name is requested again and that name is in
			// _noReCreateAnims. Example: "人脸识别" twice in a row reuses the Spine; "默认张嘴" twice
			// reloads it.
			bool reCreate = _currentBgAnimName != animName || !_noReCreateAnims.Contains(animName);
			_currentBgAnimName = animName;
			if (!reCreate)
			{
				SetSpineTimeScale(1);
			}
			else if (_backgroundSpine != null)
			{
				var spineComponent = _backgroundSpine.SkeletonAnimation;
				
				if (spineComponent != null)
				{
					spineComponent.ClearState();
					// 停止所有动画 并制作淡出动画
					DOTween.Clear(false);
					// Fades the old skeleton's alpha to 0 over 0.25s and loads the new background
					// only when the fade completes; another call in the meantime kills this tween,
					// and its load then never happens.
					DOTween.To(() => spineComponent.Skeleton.A,  (c) => spineComponent.Skeleton.A = c, 0f, 0.25f)
						.onComplete += () =>
						{
							// 加载新的背景
							var animationDef = AIDogProxy.Instance.GetAnimationDef(animName, boardName);
							if (animationDef != null)
							{
								LoadBgSpine(animationDef);
							}
							else
							{
								// An unknown name ends the request at once with Not_Exist and
								// loads nothing.
								StopBgAnim(AnimationEndStatusCode.EmojiCode_Not_Exist);
							}
						};
				}
				else
				{
					// 重新记录动画结束回调
					_onBgAnimComplete = endCallback;
					// 加载新的背景
					var animationDef = AIDogProxy.Instance.GetAnimationDef(animName, boardName);
					if (animationDef != null)
					{
						LoadBgSpine(animationDef);
					}
					else
					{
						StopBgAnim(AnimationEndStatusCode.EmojiCode_Not_Exist);
					}
				}
			}
			else
			{
				// 重新记录动画结束回调
				_onBgAnimComplete = endCallback;
				// 加载新的背景
				var animationDef = AIDogProxy.Instance.GetAnimationDef(animName, boardName);
				if (animationDef != null)
				{
					LoadBgSpine(animationDef);
				}
				else
				{
					StopBgAnim(AnimationEndStatusCode.EmojiCode_Not_Exist);
				}
			}
		}

		public void StopFgAnim(AnimationEndStatusCode code, bool disposeSpine = false)
		{
			// 获取当前回调并清空
			Action<int> onComplete = _onFgAnimComplete;
			// Cleared before the callback runs, so a callback that calls PlayForegroundAnimation
			// sees no stale callback and its new one is not overwritten.
			_onFgAnimComplete = null;

			// 调用回调
			if (onComplete != null)
			{
				onComplete.Invoke((int)code);
			}
			
			// Disposal comes after the callback, so the callback still runs while the old Spine
			// exists.
			if (disposeSpine)
			{
				// 销毁当前动画
				_foregroundSpine?.Dispose();
				_foregroundSpine = null;
			}
		}
		
		/// <summary>
		/// 播放前景动画
		/// </summary>
		/// <param name="animName">名称，不为空</param>
		/// <param name="boardName">工程名，可以为空</param>
		/// <param name="endCallback">播放状态反馈</param>
		public void PlayForegroundAnimation(string animName, Action<int> endCallback,  string boardName)
		{
			// The previous foreground request ends with Interrupt; its Spine is not disposed here,
			// because LoadFgSpine replaces it.
			StopFgAnim(AnimationEndStatusCode.EmojiCode_Interrupt);
			
			// 记录动画结束回调
			_onFgAnimComplete = endCallback;
			
			// 加载动画资源
			var animationDef = AIDogProxy.Instance.GetAnimationDef(animName, boardName);
			if (animationDef != null)
			{
				LoadFgSpine(animationDef);
			}
			else 
			{
				// A missing definition ends the new request at once with Not_Exist.
				StopFgAnim(AnimationEndStatusCode.EmojiCode_Not_Exist);
			}
		}
		
		/// <summary>
		/// 加载前景Spine动画
		/// </summary>
		private void LoadFgSpine(AIDogProxy.AnimationDef animationDef)
		{
			try
			{
				if (_foregroundSpine != null)
				{
					_foregroundSpine.Dispose();
					_foregroundSpine = null;;
				}

				// The loader stays hidden until the load callback has cleared state and set the
				// first pose, so the previous frame does not flash.
				_foregroundLoader.visible = false;
				string prefabPath = "prefab/" + animationDef.Prefab;
				_foregroundSpine = UISpineLoader.LoadSpine(_foregroundLoader, prefabPath,1, gameObject =>
				{
					string aniName = "animation";
					var skeletonAnimCom =  _foregroundLoader.wrapTarget.GetComponent<SkeletonAnimation>();
					skeletonAnimCom.ClearState();
					// Plays the clip named "animation" once at 0.85 speed; its Complete event
					// reports Complete to the caller.
					skeletonAnimCom.state.TimeScale = 0.85f;
					skeletonAnimCom.Update(0);
					
					_foregroundLoader.visible = true;
					skeletonAnimCom.state.SetAnimation(0, aniName, false).Complete += (trackEntry) =>
					{
						StopFgAnim(AnimationEndStatusCode.EmojiCode_Complete);
					};
					if (!string.IsNullOrEmpty(animationDef.Music))
					{
						AudioUtil.PlaySound("audio/" + animationDef.Music);
					}
				});
			}
			catch (Exception e)
			{
				// 加载失败 直接播放默认动画
				StopFgAnim(AnimationEndStatusCode.EmojiCode_Unknown);
				Debug.LogError($"{MediatorName} LoadSpine exception:" + e.Message);
			}
		}
		
		/// <summary>
		/// 加载背景Spine动画
		/// </summary>
		private void LoadBgSpine(AIDogProxy.AnimationDef animationDef)
		{
			try
			{
				if (_backgroundSpine != null)
				{
					_backgroundSpine.Dispose();
					_backgroundSpine = null;
				}
				
				_backgroundLoader.visible = false;
				string prefabPath = "prefab/" + animationDef.Prefab;
				// Loads the prefab under "prefab/" with the same hidden-until-ready step as the
				// foreground.
				_backgroundSpine = UISpineLoader.LoadSpine(_backgroundLoader, prefabPath,1, gameObject =>
				{
					string aniName = "animation";
					var skeletonAnimCom =  _backgroundLoader.wrapTarget.GetComponent<SkeletonAnimation>();
					skeletonAnimCom.ClearState();
					skeletonAnimCom.state.TimeScale = 0.85f;
					_backgroundLoader.visible = true;
					// After the first pass ends, the caller receives Complete, and then the same
					// clip restarts looping at 0.85 to undo the zero time scale set by StopBgAnim.
					skeletonAnimCom.state.SetAnimation(0, aniName, false).Complete += (trackEntry) =>
					{
						StopBgAnim(AnimationEndStatusCode.EmojiCode_Complete);
						skeletonAnimCom.ClearState();
						skeletonAnimCom.state.SetAnimation(0, aniName, true);
						skeletonAnimCom.timeScale = 0.85f;
					};
					// 先预先更新一帧
					skeletonAnimCom.Update(0);
					skeletonAnimCom.Skeleton.A = 0;
					DOTween.To(() => skeletonAnimCom.Skeleton.A, (c) => skeletonAnimCom.Skeleton.A = c, 1f, 0.25f);
					if (!string.IsNullOrEmpty(animationDef.Music))
					{
						AudioUtil.PlaySound("audio/" + animationDef.Music);
					}
				});
			}
			catch (Exception e)
			{
				// 加载失败 直接播放默认动画
				StopBgAnim(AnimationEndStatusCode.EmojiCode_Unknown);
				Debug.LogError($"{MediatorName} LoadSpine exception:" + e.Message);
			}
		}

		/// <summary>
		/// 播放手势手势动画
		/// </summary>
		/// <param name="name">名称</param>
		/// <param name="endCallback">播放状态回调</param>
		public void ShowGesture(string name, Action<int> endCallback)
		{
			// A gesture still playing is stopped and its previous callback receives 1 before the
			// new one starts.
			if (_gestureTrans.playing)
			{
				_gestureTrans.Stop();
				_onGestureAnimComplete?.Invoke(1);
			}

			string emoji;
			// Maps the gesture label to a page of the gesture type controller; any other label
			// becomes "unknown".
			switch (name)
			{
				case "666":
					emoji = "666";
					break;
				case "手掌":
					emoji = "shouzhang";
					break;
				case "比心":
					emoji = "bixin";
					break;
				case "点赞":
					emoji = "zan";
					break;
				case "比耶":
					emoji = "yeah";
					break;
				case "拳头":
					emoji = "quantou";
					break;
				case "OK":
					emoji = "ok";
					break;
				default:
					emoji = "unknown";
					break;
			}
			if (emoji != "unknown")
			{
				_onGestureAnimComplete = endCallback;
				_showGestureCtrl.SetSelectedPage("true");
				_gestureTypeCtrl.SetSelectedPage(emoji);
				// The transition's end callback sends Complete to the caller that started it.
				_gestureTrans.Play(() =>
				{
					endCallback?.Invoke((int)AnimationEndStatusCode.EmojiCode_Complete);
				});
			}
			else
			{
				// Unknown gestures report Not_Exist immediately and leave the overlay unchanged.
				endCallback?.Invoke((int)AnimationEndStatusCode.EmojiCode_Not_Exist);
			}
			
		}

		/// <summary>
		/// 关闭显示手势
		/// </summary>
		public void HideGesture()
		{
			// Hides the overlay and stops the transition without invoking any gesture callback.
			_showGestureCtrl.SetSelectedPage("false");
			_gestureTrans.Stop();
		}
		#endregion
	}
}
