namespace Scripts.Hotfix
{
    /// <summary>A learner's handed-in work as the review knows it.</summary>
    public class ReviewWork
    {
        public int projectId;

        /// <summary>The user who handed the work in.</summary>
        public long userId;

        /// <summary>Whether a teacher has evaluated the work.</summary>
        public bool evaluated;

        /// <summary>Whether the work is the app user's own and has been evaluated.</summary>
        public bool IsEvaluated(AppProxy appProxy)
        {
            return evaluated && appProxy != null && userId == appProxy.UserId;
        }
    }
}
