using System.Collections.Generic;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>Keeps the learner's handed-in works that the review has loaded, by project id.</summary>
    public static class ReviewManager
    {
        private static readonly Dictionary<int, ReviewWork> works = new Dictionary<int, ReviewWork>();

        /// <summary>
        /// The work of the project, or null when it is not known; with <paramref name="useCache"/>
        /// false a kept copy is dropped first, so only a fresh one is handed out.
        /// </summary>
        public static FSTask<ReviewWork> LoadMyWork(int projectId, bool useCache)
        {
            if (!useCache)
            {
                works.Remove(projectId);
            }
            works.TryGetValue(projectId, out var work);
            return FSTask.FromResult(work);
        }
    }
}
