namespace VeryFS.BehaviorTree.Runtime
{
    /// <summary>Is told what a <see cref="BehaviorTreeRunner"/> does, e.g. to trace the course flow.</summary>
    public interface IBTListener
    {
        /// <summary>A node starts a run.</summary>
        void OnPushNode(BTNode node);

        /// <summary>A node has finished its run.</summary>
        void OnPopNode(BTNode node);

        /// <summary>A node has been ticked once.</summary>
        void OnNodeExecuted(BTNode node);

        /// <summary>The runner starts a tree from its stack.</summary>
        void OnEnterTree(BehaviorTree tree);

        /// <summary>A tree has finished and left the runner's stack.</summary>
        void OnLeaveTree(BehaviorTree tree);
    }
}
