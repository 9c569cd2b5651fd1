namespace VeryFS.BehaviorTree.Runtime
{
    /// <summary>
    /// A built tree: its top level runs as a sequence. A runner starts it with
    /// <see cref="BehaviorTreeRunner.PushTree"/>; it can also be spliced into another tree as one
    /// step.
    /// </summary>
    public class BehaviorTree : SequenceNode
    {
        /// <summary>Data the starter hands to the tree, e.g. the event that fired it.</summary>
        public object tag;

        public BehaviorTree(string name) : base(name)
        {
        }
    }
}
