/*
 * Opens the video feedback popup with the resource URL, which is empty when the config has no
 * resource. Once the popup's task finishes, it passes the right flag to the completion callback.
 */
using System;

using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Utilities.Async;

using Dravilix.Morton3D.Runtime;

namespace Dravilix.Morton3D.Player
{
    public class VideoFeedback : FeedbackBase
    {
        private GUIElement _playerElement;
        private BehaviorTree _videoFinish;

        public VideoFeedback(Player.Config.QuestionFeedback feedbackConfig, Action<bool> completeCallback, bool rightFlag) : base(feedbackConfig, completeCallback, rightFlag)
        {

        }

        protected override async void Init()
        {
            string videoUrl = "";
            if (_feedbackConfig.res != null)
            {
                // Uses GetURL here, while the audio and picture feedbacks use GetResourcePath.
                videoUrl = _feedbackConfig.res.GetURL();
            }

            // 显示弹窗
            await VeryFacade.Instance.ShowWindowAsync("PopupVideoFeedback.Morton", new object[] { videoUrl }, true);
            _completeCallback.Invoke(_rightFlag);
        }
    }
}
