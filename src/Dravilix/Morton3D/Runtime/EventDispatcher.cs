/*
 * Keeps one EventListener per event-type string, created on first request and reused for every
 * later add, remove and dispatch. Dispatching forwards to that listener and logs any exception
 * instead of rethrowing it.
 */
using System;
using System.Collections.Generic;
using VeryFS.BehaviorTree.Runtime;

namespace Dravilix.Morton3D.Runtime
{
    public abstract class EventDispatcher
    {
        /// <summary>
        /// Entries are never removed. ClearEventListeners empties each list but keeps the keys, so
        /// listener references cached in readonly fields stay valid.
        /// </summary>
        readonly Dictionary<string, EventListener> _listeners = new Dictionary<string, EventListener>();

        /// <summary>
        /// 监听某个类型的事件，会触发指定的行为树运行
        /// </summary>
        public void AddEventListener(string strType, BehaviorTree callback)
        {
            GetEventListener(strType).Add(callback);
        }

        /// <summary>
        /// 删除该对象相应类型事件的监听
        /// </summary>
        public void RemoveEventListener(string strType, BehaviorTree callback)
        {
            GetEventListener(strType).Remove(callback);
        }

        /// <summary>
        /// 清空该对象所有的事件监听
        /// </summary>
        public void ClearEventListeners()
        {
            foreach (var kv in _listeners)
            {
                kv.Value.Clear();
            }
        }

        /// <summary>
        /// 触发一个事件
        /// 注意：如果是节点主动触发的事件，需要在外部给行为树节点赋值参数（behaviorTreeNode.tag = DispatchEvent());有关于键盘，鼠标触发的事件会自动处理（参数为EventContext对象，相关的数据内部均实现了），
        /// </summary>
        public void DispatchEvent(string strType, object sender, object data)
        {
            try
            {
                GetEventListener(strType).InternalFire(strType, sender, data);
            }
            catch (Exception e)
            {
                MortonLog.Info("{0}.DispatchEvent({1}) error,{2}", GetType().Name, strType, e);
            }
        }

        /// <summary>
        /// Creates and stores a listener for an unknown type, so even dispatching an event nobody
        /// listens to adds an empty entry.
        /// </summary>
        protected EventListener GetEventListener(string type)
        {
            EventListener listener;
            if (false == _listeners.TryGetValue(type, out listener))
            {
                listener = new EventListener();
                _listeners.Add(type, listener);
            }

            return listener;
        }
    }
}
