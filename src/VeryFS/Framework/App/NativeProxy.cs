using System;
using System.IO;
using VeryFS.Utilities.Async;

namespace VeryFS.Framework.App
{
    /// <summary>
    /// The link to the app's native side (the desktop host): its file cache, and the homework
    /// opened and committed, which the host is told of. Without a native side the cache is the
    /// folder <see cref="App.NativeCacheRoot"/> and the host's part is the events below.
    /// </summary>
    public class NativeProxy
    {
        /// <summary>A homework was opened (its id and the data group of its paper).</summary>
        public event Action<int, string> HomeworkOpened;

        /// <summary>A homework answer was committed (homework, question, chapter and node ids).</summary>
        public event Action<int, int, int, int> HomeworkCommitted;

        /// <summary>The text of a file in the native cache; empty when there is no such file.</summary>
        public FSTask<string> GetFileContentFromLocalCache(string fileName)
        {
            string path = Path.Combine(App.NativeCacheRoot, fileName ?? string.Empty);
            string content = File.Exists(path) ? File.ReadAllText(path) : string.Empty;
            return FSTask.FromResult(content);
        }

        /// <summary>Tells the host that a homework was opened.</summary>
        public void OnHomework(int homeworkId, string dataGroup)
        {
            Log.Info($"[NativeProxy] homework {homeworkId} opened ({dataGroup})");
            HomeworkOpened?.Invoke(homeworkId, dataGroup);
        }

        /// <summary>Tells the host that a homework answer was committed.</summary>
        public void CommitHomwork(int homeworkId, int questionId, int chapterId, int nodeId)
        {
            Log.Info($"[NativeProxy] homework {homeworkId} question {questionId} committed (chapter {chapterId}, node {nodeId})");
            HomeworkCommitted?.Invoke(homeworkId, questionId, chapterId, nodeId);
        }
    }
}
