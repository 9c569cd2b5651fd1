/*
 * Holds an ordered list of behaviour trees for one event type, with no duplicates. When fired,
 * each tree is pushed onto an event runner from AVGStage and receives an EventContext with sender,
 * type and data in its tag. Click events are dropped while the stage reports that an event is
 * already running.
 */
using System.Collections.Generic;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Dravilix.Morton3D.Runtime
{
    public class EventListener
    {
        private const string CLICK_EVENT = "onClick";
        readonly List<BehaviorTree> _nodes = new List<BehaviorTree>();

        /// <summary>
        /// 增加处理该类型事件的行为树
        /// </summary>
        public void Add(BehaviorTree callback)
        {
            // Removing first means re-adding a tree moves it to the end instead of duplicating it.
            _nodes.Remove(callback);
            _nodes.Add(callback);
        }

        /// <summary>
        /// 删除处理该类型事件的行为树
        /// </summary>
        public void Remove(BehaviorTree callback)
        {
            _nodes.Remove(callback);
        }

        /// <summary>
        /// 清空事件触发监听，该类型事件将不再处理
        /// </summary>
        public void Clear()
        {
            _nodes.Clear();
        }

        internal void InternalFire(string strType, object sender, object data)
        {
            MortonLog.Trace($"[EventListener]InternalFire event type=>{strType}");
            if (strType == CLICK_EVENT)
            {
                if (AVGStage.Instance.ExistEventRunning())//如果当前存在事件正在执行，拦截点击事件
                {
                    MortonLog.Trace("[EventListener]InternalFire event type ExistEventRunning");
                    return;
                }
            }
            if (_nodes.Count > 0)
            {
                // One context object is shared by all trees of this dispatch, while each tree gets
                // its own runner from PrepareEventRunner.
                var evtctx = new EventContext() { sender = sender, type = strType, data = data };
                for (int i = 0; i < _nodes.Count; i++)
                {
                    BehaviorTreeRunner runner = AVGStage.Instance.PrepareEventRunner();
                    _nodes[i].tag = evtctx;
                    runner.PushTree(_nodes[i]);
                }
            }
        }
    }
}
