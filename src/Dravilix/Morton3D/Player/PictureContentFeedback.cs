/*
 * Shows a picture popup whose title is the config's content and whose image is its resource, and
 * plays the optional picture audio while it is open. When the popup's task ends, the sound is
 * stopped and the right flag goes to the completion callback.
 */
using System;

using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

using Dravilix.Morton3D.Runtime;

namespace Dravilix.Morton3D.Player
{
    public class PictureContentFeedback : FeedbackBase
    {
        private ISoundInstance _sound;

        public PictureContentFeedback(Config.QuestionFeedback feedbackConfig, Action<bool> completeCallback, bool rightFlag) : base(feedbackConfig, completeCallback, rightFlag)
        {

        }

        protected override async void Init()
        {
            // The title and image stay empty strings when the config leaves them unset.
            string title = "";
            string imgUrl = "";
            if (_feedbackConfig.res != null)
            {
                imgUrl = _feedbackConfig.res.GetResourcePath();
            }

            if (!string.IsNullOrEmpty(_feedbackConfig.content))
            {
                title = _feedbackConfig.content;
            }
            
            if(_feedbackConfig.picAudioRes != null)
            {
                var url = _feedbackConfig.picAudioRes.GetResourcePath();
                if (!AudioModule.IsSoundExists(url))
                {
                    await AudioModule.LoadSound(url);
                }
                _sound = AudioModule.PlaySound(url, AudioChannel.Course);
            }
            // 显示弹窗
            await VeryFacade.Instance.ShowWindowAsync("PopupImageFeedback.Morton", new object[] { title, imgUrl }, true);
            // Stops audio that is still playing when the popup ends, so it does not run past the
            // feedback.
            if(_sound != null)
            {
                _sound.Stop();
                _sound = null;
            }
            _completeCallback.Invoke(_rightFlag);
        }
    }
}
