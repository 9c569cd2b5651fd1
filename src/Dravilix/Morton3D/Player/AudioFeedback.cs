/*
 * Plays a feedback's sound on the course channel, loading it first when it is not yet loaded, then
 * waits until the sound stops playing and passes the right flag to the completion callback.
 */
using System;

using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

using Dravilix.Morton3D.Runtime;

namespace Dravilix.Morton3D.Player
{
    public class AudioFeedback : FeedbackBase
    {
        private ISoundInstance _sound;
        private string _url;

        public AudioFeedback(Player.Config.QuestionFeedback feedbackConfig, Action<bool> completeCallback, bool rightFlag) : base(feedbackConfig, completeCallback, rightFlag)
        {

        }

        protected override async void Init()
        {
            _url = _feedbackConfig.res.GetResourcePath();
            if(!AudioModule.IsSoundExists(_url)){
                await AudioModule.LoadSound(_url);
            }
            _sound = AudioModule.PlaySound(_url, AudioChannel.Course);
            await FSTask.When(() => !_sound.IsPlaying);
            _completeCallback.Invoke(_rightFlag);
        }

        public void Interrupt()
        {
            // _sound stays null until PlaySound returns, so a call made before then does nothing.
            _sound?.Stop(); //打断音效播放
        }
    }
}
