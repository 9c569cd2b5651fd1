using System;
using System.Collections.Generic;

namespace VeryFS.BehaviorTree.Runtime
{
    /// <summary>
    /// Runs behaviour trees on a stack, one tick per <see cref="Update"/> (its owner calls Update
    /// once a frame). Only the top tree is ticked: a tree pushed while another runs goes on top,
    /// and the one below goes on once the top tree has finished and left the stack. A tree is
    /// reset when it starts, so pushing a finished tree runs it again from the beginning.
    /// </summary>
    public class BehaviorTreeRunner
    {
        private sealed class Entry
        {
            public BehaviorTree tree;
            public bool started;
        }

        private readonly List<Entry> _stack = new List<Entry>();
        private IBTListener _listener;

        /// <summary>True while any tree is on the stack.</summary>
        public bool isRunning => _stack.Count > 0;

        /// <summary>How many trees are on the stack.</summary>
        public int StackCount => _stack.Count;

        public void SetListener(IBTListener listener)
        {
            _listener = listener;
        }

        /// <summary>Puts <paramref name="tree"/> on top of the stack; it starts on the next Update.</summary>
        public void PushTree(BehaviorTree tree)
        {
            if (tree == null)
            {
                throw new ArgumentNullException(nameof(tree));
            }

            _stack.Add(new Entry { tree = tree });
        }

        /// <summary>Drops every tree on the stack, running or waiting, without finishing them.</summary>
        public void ClearStack()
        {
            _stack.Clear();
        }

        /// <summary>Ticks the top tree once; a tree that finishes leaves the stack.</summary>
        public void Update()
        {
            if (_stack.Count == 0)
            {
                return;
            }

            var entry = _stack[_stack.Count - 1];
            if (!entry.started)
            {
                entry.started = true;
                entry.tree.Reset();
                _listener?.OnEnterTree(entry.tree);
            }

            var status = entry.tree.Tick(this);
            // The tick may have cleared the stack or pushed other trees; only this entry leaves.
            if (BTNode.IsFinished(status) && _stack.Remove(entry))
            {
                _listener?.OnLeaveTree(entry.tree);
            }
        }

        internal void NotifyPush(BTNode node)
        {
            _listener?.OnPushNode(node);
        }

        internal void NotifyPop(BTNode node)
        {
            _listener?.OnPopNode(node);
        }

        internal void NotifyExecuted(BTNode node)
        {
            _listener?.OnNodeExecuted(node);
        }
    }
}
