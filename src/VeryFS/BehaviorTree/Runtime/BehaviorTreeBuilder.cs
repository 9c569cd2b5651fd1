using System;
using System.Collections.Generic;

namespace VeryFS.BehaviorTree.Runtime
{
    /// <summary>
    /// Builds a <see cref="BehaviorTree"/> with chained calls: Sequence, Selector and Parallel open
    /// a composite that the following steps go into, until the matching End closes it. Steps
    /// outside any composite go into the tree's own top-level sequence.
    /// </summary>
    public class BehaviorTreeBuilder
    {
        private readonly BehaviorTree _tree;
        private readonly Stack<ParentNode> _open = new Stack<ParentNode>();

        public BehaviorTreeBuilder(string name)
        {
            _tree = new BehaviorTree(name);
        }

        private ParentNode Current => _open.Count > 0 ? _open.Peek() : _tree;

        private BehaviorTreeBuilder Open(ParentNode node)
        {
            Current.AddChild(node);
            _open.Push(node);
            return this;
        }

        /// <summary>Opens a sequence.</summary>
        public BehaviorTreeBuilder Sequence(string name = null)
        {
            return Open(new SequenceNode(name));
        }

        /// <summary>Opens a selector.</summary>
        public BehaviorTreeBuilder Selector(string name = null)
        {
            return Open(new SelectorNode(name));
        }

        /// <summary>Opens a parallel node.</summary>
        public BehaviorTreeBuilder Parallel(string name = null,
            ParallelNode.BehaviorMode mode = ParallelNode.BehaviorMode.RequireAll)
        {
            return Open(new ParallelNode(name, mode));
        }

        /// <summary>Adds a node as the next step.</summary>
        public BehaviorTreeBuilder Do(BTNode node)
        {
            Current.AddChild(node);
            return this;
        }

        /// <summary>Adds a step that calls <paramref name="func"/> on each tick.</summary>
        public BehaviorTreeBuilder Do(string name, Func<BTNodeStatus> func)
        {
            return Do(new FunctionNode(name, func));
        }

        /// <summary>Adds a check; when it fails the enclosing sequence stops.</summary>
        public BehaviorTreeBuilder Condition(string name, Func<bool> predicate)
        {
            return Do(new ConditionalNode(name, predicate));
        }

        /// <summary>Adds a built tree as one step (the tree itself, not a copy).</summary>
        public BehaviorTreeBuilder Splice(BehaviorTree subTree)
        {
            return Do(subTree);
        }

        /// <summary>Closes the composite opened last; with none open it does nothing.</summary>
        public BehaviorTreeBuilder End()
        {
            if (_open.Count > 0)
            {
                _open.Pop();
            }

            return this;
        }

        /// <summary>The tree built so far; composites still open stay in it as they are.</summary>
        public BehaviorTree Build()
        {
            return _tree;
        }
    }
}
