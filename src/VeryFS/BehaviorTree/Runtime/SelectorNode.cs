namespace VeryFS.BehaviorTree.Runtime
{
    /// <summary>
    /// Tries its children in order: the first that succeeds ends the selector with Success; a
    /// child that fails passes on to the next one; when all have failed the selector fails.
    /// </summary>
    public class SelectorNode : ParentNode
    {
        private int _index;

        public SelectorNode() : this(null)
        {
        }

        public SelectorNode(string name) : base(name)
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
                var status = children[_index].Tick(Runner);
                if (!IsFinished(status))
                {
                    return BTNodeStatus.Running;
                }

                if (status == BTNodeStatus.Success)
                {
                    return BTNodeStatus.Success;
                }

                _index++;
            }

            return BTNodeStatus.Failure;
        }
    }
}
