/*
 * Mediator for a step-by-step connection guide: the first register argument is an array of video
 * URLs, one per step, shown as a virtual list of step buttons. Choosing a step prepares its video
 * while a placeholder graph is shown, and the prepared callback swaps the placeholder for the
 * video and starts playback. The player is updated each frame through AppModule.onUpdate while
 * registered and disposed in OnRemove. A log button uploads logs through AppProxy, and a flag
 * turns away repeat presses while an upload is running.
 */
using FairyGUI;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.App;
using UnityEngine;

namespace Scripts.Hotfix
{
    [View("PopupConnectGuide.Hardware", 0)]
    public class PopupConnectGuideMediator : VeryMediator
    {
        public override string MediatorName => "PopupConnectGuide";

        /// <summary>
        /// Starts empty so the list can be sized in OnCreate before any arguments arrive.
        /// </summary>
        private string[] mVideoList = new string[0];
        private int currentStep = 0;

        private GList mStepList;
        private GLoader mVideo;
        protected IVideoPlayer videoPlayer;
        private GGraph mvideoRect;
        private GButton mLogBtn;
        /// <summary>
        /// Guards the log button; it is reset in OnCreate, in OnRegister and after every upload
        /// attempt, whether the upload succeeds or throws.
        /// </summary>
        private bool isUploadingLog = false;
        PopupWindow Window => ViewComponent as PopupWindow;
        public override void OnCreate()
        {
            isUploadingLog = false;
            Window.LinkButtonResult("btnOk", 1);
            Window.LinkButtonResult("btnClose", 0);

            mStepList = Window.contentPane.GetChild("stepList").asList;
            mVideo = Window.contentPane.GetChild("video").asLoader;
            mvideoRect = Window.contentPane.GetChild("videoRect").asGraph;
            mStepList.SetVirtual();
            mStepList.itemRenderer = OnListRender;

            mStepList.numItems = mVideoList.Length;
            mLogBtn = Window.contentPane.GetChild("LogBtn").asButton;
            mLogBtn.onClick.Set(async () =>
            {
                // A second press during an upload only shows a hint and returns.
                if (isUploadingLog)
                {
                    VeryFacade.Instance.ShowHint("日志上传中", false);
                    return;

                }
                try
                {
                    isUploadingLog = true;
                    await (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).DoUploadLog(true);
                    isUploadingLog = false;
                }
                catch (System.Exception e)
                {
                    Debug.LogFormat("dev--- try upload log but has e {0}", e);
                    VeryFacade.Instance.ShowHint("日志上传失败", false);

                    isUploadingLog = false;
                }
                finally
                {
                    isUploadingLog = false;
                }

            });
        }

        public override void OnRegister(object[] args)
        {
            isUploadingLog = false;
            if (args != null && args[0] != null)
            {
                mVideoList = (string[])args[0];
            }

            // An empty list hides the window at once with result 0, so ActiveStep never indexes an
            // empty array.
            if (mVideoList.Length == 0)
            {
                Window.result = 0;
                Window.Hide();
            }
            else
            {
                Debug.Log("PlayerType5:");
                if (videoPlayer == null)
                {

                    videoPlayer = VideoPlayerType.GetPlayer(mVideo, true, VideoPlayers.Default);
                    mVideo.fill = FairyGUI.FillType.ScaleFree;
                    Debug.Log("PlayerType4:");
                }
                AppModule.onUpdate += OnUpdate;


                currentStep = 0;
                // Prepare in ActiveStep only starts loading; this callback makes the video visible
                // and plays it, so a step switch shows the placeholder until the new clip is
                // ready.
                videoPlayer.OnPlayPrepared += () =>
                {
                    mVideo.visible = true;
                    mvideoRect.visible = false;
                    videoPlayer.Play();
                };
                mStepList.numItems = mVideoList.Length;
                ActiveStep(currentStep);
            }

        }

        public override void OnRemove()
        {
            AppModule.onUpdate -= OnUpdate;
            if (videoPlayer != null)
            {
                videoPlayer.Dispose();
                videoPlayer = null;
            }
        }

        private void OnUpdate()
        {
            videoPlayer?.Update();

        }
        /// <summary>
        /// i must be inside mVideoList; for example, ActiveStep(2) with three URLs loads the third
        /// one, and the refresh redraws the buttons so only index 2 is selected.
        /// </summary>
        private void ActiveStep(int i)
        {
            currentStep = i;
            videoPlayer.url = mVideoList[i];
            videoPlayer.IsLooping = true;
            mVideo.visible = false;
            mvideoRect.visible = true;
            videoPlayer.Prepare();
            mStepList.RefreshVirtualList();
        }

        private void OnListRender(int i, GObject item)
        {
            GButton button = item.asButton;

            button.selected = i == currentStep;
            // Titles are 1-based, so index 0 shows step 1.
            button.title = $"第{i + 1}步";
            // Set replaces the handler left from the item's previous index, because virtual list
            // items are reused.
            button.onClick.Set(() =>
            {
                ActiveStep(i);
            });
        }
    }
}
