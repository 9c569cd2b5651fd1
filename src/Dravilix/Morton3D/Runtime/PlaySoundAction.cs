/*
 * Plays a sound from a URL on a channel and succeeds in the same tick without waiting for it to
 * end. The instance is kept so the next run or a reset can stop it.
 */
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime;

namespace Dravilix.Morton3D.Runtime
{
    /// <summary>
    /// 播放指定url的声音
    /// </summary>
    public class PlaySoundAction : ActionNode
    {
        private ISoundInstance _sound;
        private readonly string _url;
        private readonly AudioChannel _channel;
        private bool _loop = false;

        public PlaySoundAction(string url, AudioChannel channelType, bool loop = false)
        {
            _url = url;
            _channel = channelType;
            _loop = loop;
        }

        protected override void OnReset()
        {
            Stop();
        }

        private void Stop()
        {
            if (_sound != null)
            {
                _sound.Stop();
                _sound = null;
            }
        }

        protected override BTNodeStatus OnExecute()
        {
            // Stopping first keeps this node to at most one playing instance.
            Stop();

            _sound = AudioModule.PlaySound(_url, _channel);
            _sound.Loop = _loop;

            return BTNodeStatus.Succeeded;
        }
    }
}
