/*
 * Wraps two playback elements behind one IPlayable. It starts on the AVPro MediaPlayer element and
 * switches to the Unity VideoPlayer element when the first frame is late. The MediaPlayer event
 * listener stamps the time on Started and clears the stamp on FirstFrameReady. Update, which the
 * owner must keep calling, compares that stamp with real time and calls Fallback2MediaPlayer once
 * three seconds have passed. After the switch the instance flag routes calls through
 * activePlayable to the Unity element, and a static flag makes later instances start there too;
 * both elements are staged and disposed together, and visibility picks the one seen.
 */
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Video;
using Object = UnityEngine.Object;

namespace Dravilix.Morton3D.Runtime
{
    /// <summary>
    /// MixVideoPlayerElement依赖AVProPlayerElement和VideoPlayerElement，
    /// 可以使用AVProVideo的原生播放器进行播放，
    /// 但是MediaPlayer对设备的兼容性不太理想
    /// 部分设备存在长时间加载视频第一帧无法渲染的情况。
    /// AVProVideo的播放组件播放视频时，超过3s还没有加载完毕，
    /// 就回退到Unity的播放器继续播放，
    /// 尽量保证视频能加载出来。
    /// </summary>
    public class MixVideoPlayerElement:GUIElement,IPlayable
    {
        /// <summary>
        /// Seconds of real time allowed between Started and FirstFrameReady before Update switches
        /// players.
        /// </summary>
        private static readonly float WAIT_FIRST_FRAME_TIME = 3f;
        /// <summary>
        /// Real-time stamp taken on Started; 0 means no wait is armed, so Update only measures
        /// elapsed time while this is positive.
        /// </summary>
        private float mWaitFirstFrameTime;
        /// <summary>
        /// Set once any instance falls back. Instances created after that start on the Unity
        /// player. No code here ever sets it back to false.
        /// </summary>
        private static bool mAnyFallback2MediaPlayer = false;
        /// <summary>
        /// Per-instance choice of player, seeded from the shared flag when the instance is created.
        /// </summary>
        private bool mIsFallback2MediaPlayer = mAnyFallback2MediaPlayer;
        /// <summary>
        /// Set by FirstFrameReady and cleared by Play, so a Started event that arrives after a
        /// frame has already shown does not rearm the timer.
        /// </summary>
        private bool mIsTextureReady;
        
        /// <summary>
        /// Reported by name in the fallback log message; Update passes WaitFirstFrameTooLong.
        /// </summary>
        private enum eFallbackReasons
        {
            Stalled,
            WaitFirstFrameTooLong,
        }

        private AVProPlayerElement mAVProPlayerElement;
        private VideoPlayerElement mVideoPlayerElement;
        private MediaPlayer mMediaPlayer;
        private VideoPlayer mVideoPlayer;
        /// <summary>
        /// Kept in a field so Dispose can remove the exact delegate that was added.
        /// </summary>
        private UnityAction<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode> videoEventListener;

        /// <summary>
        /// This instance's fallback flag decides which player receives every playback call.
        /// </summary>
        private IPlayable activePlayable
        {
            get
            {
                return !mIsFallback2MediaPlayer ? (IPlayable)mAVProPlayerElement : (IPlayable)mVideoPlayerElement;
            }
        }

        public MixVideoPlayerElement(MediaPlayer player, string resName, string pckageName) :
            base(FairyGUI.UIObjectFactory.NewObject(FairyGUI.ObjectType.Graph))
        {
            name = resName;
            mMediaPlayer = player;
            mAVProPlayerElement = new AVProPlayerElement(mMediaPlayer, resName, pckageName);
            mAVProPlayerElement.MakeFullScreen(true);

            // The Unity player gets its own GameObject, kept across scene loads by
            // DontDestroyOnLoad, so it lives until Dispose destroys it.
            GameObject vGameObject = new GameObject("VideoPlayer");
            Object.DontDestroyOnLoad(vGameObject);
            mVideoPlayer = vGameObject.AddComponent<VideoPlayer>();
            // Decodes into a 1920x1080 RGBA8 texture with no depth buffer (depth 0) and no
            // mipmaps; FitVertically scales the picture to fit the texture height.
            mVideoPlayer.targetTexture = new RenderTexture(1920, 1080, 0, GraphicsFormat.R8G8B8A8_UNorm);
            mVideoPlayer.targetTexture.useMipMap = false;
            mVideoPlayer.aspectRatio = VideoAspectRatio.FitVertically;

            mVideoPlayerElement = new VideoPlayerElement(mVideoPlayer, resName, pckageName);
            mVideoPlayerElement.MakeFullScreen(true);
            videoEventListener = (b, eventType, errCode) =>
            {
                switch (eventType)
                {
                case MediaPlayerEvent.EventType.Started:
                {
                    // Arms the timer only while no frame has shown since the last Play. For
                    // example, Started at realtime 10.0 stores 10.0, and Update falls back at 13.0
                    // if FirstFrameReady has not arrived by then.
                    if(!mIsTextureReady)
                    {
                        mWaitFirstFrameTime = Time.realtimeSinceStartup;
                    }
                    break;
                }
                case MediaPlayerEvent.EventType.FirstFrameReady:
                    // Zeroing the stamp disarms the timer, so Update stops counting.
                    mWaitFirstFrameTime = 0;
                    mIsTextureReady = true;
                    break;
                default:
                    break;
                }
            };
            // Only the AVPro player feeds this timer; the Unity player has no such watch.
            mMediaPlayer.Events.AddListener(videoEventListener);
            
            // Shows only the player chosen by the instance flag. An instance created after a
            // fallback therefore starts on the Unity player.
            InitPlayer();
        }
        

        public void Play(string key, bool loop)
        {
            // Clearing mIsTextureReady lets the next Started event arm the first-frame timer for
            // the new key.
            mWaitFirstFrameTime = 0f;   //需要重置下状态
            mIsTextureReady = false;
            activePlayable.Play(key, loop);
        }

        public void Stop()
        {
            activePlayable.Stop();
        }

        public bool IsPlaying => activePlayable.IsPlaying;

        public string CurrentKey => activePlayable.CurrentKey;

        public bool IsLoop => activePlayable.IsLoop;

        public float Speed { get; set; }

        /// <summary>
        /// Both children join the stage even though one is hidden, so a later switch only has to
        /// change visibility.
        /// </summary>
        public override void AddToStage()
        {
            base.AddToStage();
            
            mAVProPlayerElement.AddToStage();
            mVideoPlayerElement.AddToStage();
        }

        /// <summary>
        /// Teardown runs in the reverse order of AddToStage, with the children removed before the
        /// base.
        /// </summary>
        public override void RemoveFromStage()
        {
            mAVProPlayerElement.RemoveFromStage();
            mVideoPlayerElement.RemoveFromStage();
            base.RemoveFromStage();
        }

        public override void SetSortingOrder(int value)
        {
            base.SetSortingOrder(value);
            mAVProPlayerElement.SetSortingOrder(value);
            mVideoPlayerElement.SetSortingOrder(value);
        }
        
        public override void Dispose()
        {
            mMediaPlayer.Events.RemoveListener(videoEventListener);
            // Release frees the texture's GPU memory before the GameObject holding the VideoPlayer
            // is destroyed.
            mVideoPlayer.targetTexture.Release();
            Object.Destroy(mVideoPlayer.gameObject);
            mAVProPlayerElement.Dispose();
            mVideoPlayerElement.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Follows the same flag as activePlayable, so after a switch pausing reaches only the
        /// Unity element.
        /// </summary>
        public bool Paused
        {
            get => !mIsFallback2MediaPlayer ? mAVProPlayerElement.Paused : mVideoPlayerElement.Paused;
            set
            {
                if (!mIsFallback2MediaPlayer)
                {
                    mAVProPlayerElement.Paused = value;
                }
                else
                {
                    mVideoPlayerElement.Paused = value;
                }
            }
        }

        /// <summary>
        /// The owner must call this every frame. Once the instance has switched, it does nothing,
        /// and the AVPro element is no longer updated.
        /// </summary>
        public void Update()
        {
            if (!mIsFallback2MediaPlayer)
            {
                mAVProPlayerElement.Update();
                // For example, a stamp of 10.0 with now at 12.9 gives 2.9, so it keeps waiting;
                // now at 13.0 gives 3.0, so it switches.
                if (mWaitFirstFrameTime > 0 && (Time.realtimeSinceStartup - mWaitFirstFrameTime) >= WAIT_FIRST_FRAME_TIME)
                {
                    Fallback2MediaPlayer(eFallbackReasons.WaitFirstFrameTooLong);
                }
            }
        }

        /// <summary>
        /// 与AVProPlayerElement相同的翻转检查
        /// </summary>
        public void CheckFlipVertical()
        {
            // Forwards only to the AVPro element, whichever player the flag has chosen.
            mAVProPlayerElement.CheckFlipVertical();   
        }
        
        /// <summary>
        /// Registered on both elements so the listener hears completion from whichever one is
        /// playing, including after a switch partway through a video.
        /// </summary>
        public void RegisterCompleteListener(VeryFS.BehaviorTree.Runtime.BehaviorTree listener)
        {
            mAVProPlayerElement.onComplete.Add(listener);
            mVideoPlayerElement.onComplete.Add(listener);
        }

        public void UnregisterCompleteListener(VeryFS.BehaviorTree.Runtime.BehaviorTree listener)
        {
            mAVProPlayerElement.onComplete.Remove(listener);
            mVideoPlayerElement.onComplete.Remove(listener);
        }

        private void InitPlayer()
        {
            // Exactly one element is visible: AVPro when the flag is false, Unity when it is true.
            mAVProPlayerElement.SetVisible(!mIsFallback2MediaPlayer);
            mVideoPlayerElement.SetVisible(mIsFallback2MediaPlayer);
        }

        private void Fallback2MediaPlayer(eFallbackReasons reason)
        {
            // Guards against a second switch of this instance.
            if (mIsFallback2MediaPlayer)
            {
                return;
            }

            // The device report is built only on this path and goes into a Debug.LogError message.
            var systemInfo = BuildSystemInfo();
            string msg = "[MixVideoPlayerElement]Fallback2MediaPlayer called with reason" +
                         $" {reason}, systemInfo: {systemInfo}";
            Debug.LogError(msg);
            // The key and loop setting are read from the AVPro player before the flag flips, so
            // the same video restarts on the Unity player.
            string curKey = activePlayable.CurrentKey;
            bool curLoop = activePlayable.IsLoop;
            // Clearing the stamp turns off Update's check; the early return above already blocks a
            // second switch.
            mWaitFirstFrameTime = 0f;
            // Stop reaches the AVPro element here because the flag has not flipped yet.
            activePlayable.Stop();
            mIsFallback2MediaPlayer = true;
            // Static flag: instances constructed from now on start on the Unity element.
            mAnyFallback2MediaPlayer = true;
            mAVProPlayerElement.SetVisible(!mIsFallback2MediaPlayer);
            mVideoPlayerElement.SetVisible(mIsFallback2MediaPlayer);
            // activePlayable now resolves to the Unity element, which receives the saved key and
            // loop setting.
            activePlayable.Play(curKey, curLoop);
        }

        /// <summary>
        /// Returns five labelled lines (Unity, OS, CPU, GPU, Misc) joined with the platform
        /// newline; memory sizes are shown in MB as SystemInfo reports them.
        /// </summary>
        private string BuildSystemInfo()
        {
            var vCRLF = System.Environment.NewLine;
            string str1 = "Unity: v" + Application.unityVersion + " " + Application.platform.ToString();
            string str2 = "OS: " + SystemInfo.deviceType.ToString() + " - " + SystemInfo.deviceModel + " - " +
                          SystemInfo.operatingSystem + " - " + Application.systemLanguage.ToString();
            string str3 = "CPU: " + SystemInfo.processorType + " - " + SystemInfo.processorCount.ToString() +
                          " threads - " + SystemInfo.systemMemorySize.ToString() + "MB";
            string str4 = "GPU: " + SystemInfo.graphicsDeviceName + " - " + SystemInfo.graphicsDeviceVendor + " - " +
                          SystemInfo.graphicsDeviceVersion + " - " + SystemInfo.graphicsMemorySize.ToString() +
                          "MB - " + SystemInfo.maxTextureSize.ToString();
            string str5 = "Misc: " + SystemInfo.graphicsDeviceType.ToString() + " - " + SystemInfo.deviceModel;
            return str1 + vCRLF + str2 + vCRLF + str3 + vCRLF + str4 + vCRLF + str5;
        }
    }
}
