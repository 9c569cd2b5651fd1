/*
 * Preloads a sound by URL without playing it and holds the tree until loading finishes. The first
 * tick starts AudioModule.LoadSound and later ticks poll the returned task. OnEnter puts the
 * status back to Ready, so each entry starts a new load.
 */
using UnityEngine;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace Dravilix.Morton3D.Runtime
{
    /// <summary>
    /// 先使用缓存还是同步加载声音，不播放。
    /// </summary>
    public class LoadSoundAction : ActionNode
    {
        public const string TAG = "[LoadSound]";

        private readonly string _url;
        private FSTask _loadTask;
        private float _enterTime;
        private BTNodeStatus _tmpstatus = BTNodeStatus.Ready;

        protected override void OnEnter()
        {
            _tmpstatus = BTNodeStatus.Ready;
            _enterTime = Time.realtimeSinceStartup;
        }

        public LoadSoundAction(string url)
        {
            _url = url;
        }

        protected override BTNodeStatus OnExecute()
        {
            // An empty URL or disabled dynamic sound loading skips the load and succeeds at once.
            if (string.IsNullOrEmpty(_url) || !AVGStage.EnableDynamicLoadSound)
            {
                return BTNodeStatus.Succeeded;
            }

            if (_tmpstatus == BTNodeStatus.Ready)
            {
                _loadTask = AudioModule.LoadSound(_url);
                _tmpstatus = BTNodeStatus.Running;
            }
            else
            {
                if (_loadTask.IsCompleted)
                {
                    _tmpstatus = BTNodeStatus.Succeeded;
                }
            }

            return _tmpstatus;
        }
    }
}
