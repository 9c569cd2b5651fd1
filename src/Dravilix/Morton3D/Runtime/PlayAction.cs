/*
 * Plays a key on a playable stage element and, for one-shot plays, waits until that key stops. A
 * ticket taken at play time lets OnReset stop the player only if the playback it started is still
 * the current one.
 */
using VeryFS.BehaviorTree.Runtime;
using Object = UnityEngine.Object;

namespace Dravilix.Morton3D.Runtime
{
    public class PlayAction : StageElementAction
    {
        private readonly string _key;
        private readonly bool _loop;
        /// <summary>
        /// True once Play was issued in this run; OnReset clears it so the next run plays again.
        /// </summary>
        private bool _playing;
        private int _playTicket;
        private readonly float _timeScale;

        public PlayAction(string name, string key, bool loop, float timeScale = 1) : base(name)
        {
            this.name = "Play " + name;
            _key = key;
            _loop = loop;
            _timeScale = timeScale;
        }

        protected override void OnReset()
        {
            _playing = false;
            var stage = AVGStage.Instance;
            if (stage.GetElement(_elementName) is IPlayable player)
            {
                // Players without ITicket are always stopped, while ticketed ones are stopped only
                // when their ticket still matches, so a newer playback is left running.
                if (!(player is ITicket) || (player as ITicket)?.TicketId == _playTicket)
                {
                    player.Stop();
                }
            }
        }

        protected override BTNodeStatus OnExecute()
        {
            var stage = AVGStage.Instance;
            IPlayable player = stage.GetElement(_elementName) as IPlayable;
            if (player == null)
            {
                return BTNodeStatus.Succeeded;
            }

            if (!_playing)
            {
                player.Speed = _timeScale;
                player.Play(_key, _loop);
                if (player is ITicket)
                {
                    _playTicket = (player as ITicket)!.TicketId;
                }
                else
                {
                    _playTicket = -1; // 兼容没有实现 ITicket 接口的object
                }
                
                _playing = true;
            }

            // Looping plays succeed right after starting and never wait.
            if (_loop == false && _playing)
            {
                if (player is ILoadable && (player as ILoadable)!.IsLoading)
                {
                    return BTNodeStatus.Running;
                }

                // Example: playing key "a" once, the action runs while the player reports playing
                // "a"; if it switches to "b", the action succeeds even though something is still
                // playing.
                if (player.IsPlaying && player.CurrentKey == _key)
                {
                    return BTNodeStatus.Running;
                }

                return BTNodeStatus.Succeeded;
            }

            return BTNodeStatus.Succeeded;
        }
    }
}
