using System;

namespace VeryFS.BehaviorTree.Runtime
{
    /// <summary>
    /// A check: Success when the predicate holds, else Failure, which stops the sequence that
    /// holds it (the rest of that sequence is skipped).
    /// </summary>
    public class ConditionalNode : ActionNode
    {
        private readonly Func<bool> _predicate;

        public ConditionalNode(string name, Func<bool> predicate)
        {
            _predicate = predicate ?? throw new ArgumentNullException(nameof(predicate));
            if (!string.IsNullOrEmpty(name))
            {
                this.name = name;
            }
        }

        protected internal override bool StopsSequenceOnFailure => true;

        protected override BTNodeStatus OnExecute()
        {
            return _predicate() ? BTNodeStatus.Success : BTNodeStatus.Failure;
        }
    }
}
