namespace VeryFS.BehaviorTree.Runtime
{
    /// <summary>
    /// A leaf that does one piece of work: subclasses implement OnExecute and return Running until
    /// the work is done. Its Success or Failure is reported to the holder, but it does not stop an
    /// enclosing sequence (see <see cref="BTNode.StopsSequenceOnFailure"/>).
    /// </summary>
    public abstract class ActionNode : BTNode
    {
        protected ActionNode()
        {
        }
    }
}
