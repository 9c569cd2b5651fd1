namespace VeryFS.BehaviorTree.Runtime
{
    /// <summary>
    /// Runs its children one after another, going straight on to the next child in the same tick
    /// when one finishes. A Failure of a check (a function step or a condition) ends the sequence
    /// with Failure and skips the rest; other children's results do not stop it. When all
    /// children have run the sequence succeeds.
    /// </summary>
    public class SequenceNode : ParentNode
    {
        private int _index;

        public SequenceNode() : this(null)
        {
        }

        public SequenceNode(string name) : base(name)
        {
        }

        protected override void OnEnter()
        {
            _index = 0;
        }

        protected override void OnReset()
        {
            _index = 0;
        }

        protected override BTNodeStatus OnExecute()
        {
            while (_index < children.Count)
            {
                var child = children[_index];
                var status = child.Tick(Runner);
                if (!IsFinished(status))
                {
                    return BTNodeStatus.Running;
                }

                _index++;
                if (status == BTNodeStatus.Failure && child.StopsSequenceOnFailure)
                {
                    return BTNodeStatus.Failure;
                }
            }

            return BTNodeStatus.Success;
        }
    }
}
