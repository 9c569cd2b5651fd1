using System;

namespace VeryFS.BehaviorTree.Runtime
{
    /// <summary>
    /// A step written as a function: each tick calls it and reports what it returns. A Failure
    /// stops the sequence that holds the step.
    /// </summary>
    public class FunctionNode : ActionNode
    {
        private readonly Func<BTNodeStatus> _func;

        public FunctionNode(Func<BTNodeStatus> func) : this(null, func)
        {
        }

        public FunctionNode(string name, Func<BTNodeStatus> func)
        {
            _func = func ?? throw new ArgumentNullException(nameof(func));
            if (!string.IsNullOrEmpty(name))
            {
                this.name = name;
            }
        }

        protected internal override bool StopsSequenceOnFailure => true;

        protected override BTNodeStatus OnExecute()
        {
            return _func();
        }
    }
}
