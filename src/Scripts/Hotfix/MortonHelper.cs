using System.Collections.Generic;
using System.IO;

namespace Scripts.Hotfix
{
    /// <summary>Helpers of the Morton course screens: the data dispatcher and the local code saves.</summary>
    public static class MortonHelper
    {
        private static readonly MiChainDispatcher _dispatcher = new MiChainDispatcher();

        /// <summary>The dispatcher that carries data and errors between the course's screens.</summary>
        public static MiChainDispatcher GetMiChainDispatcher()
        {
            return _dispatcher;
        }

        /// <summary>
        /// The local save ("greo" file) of a question's code, under the persistent data path.
        /// (The file layout is not in the code; one file per IDE type and question is a guess.)
        /// </summary>
        public static string GetGreoFilePath(PythonSoftIdeType ideType, int courseId, int chapterId, int questionId)
        {
            return Path.Combine(UnityEngine.Application.persistentDataPath, "greo",
                (int)ideType + "_" + courseId + "_" + chapterId + "_" + questionId + ".greo");
        }

        /// <summary>Data kept by name (a notification name) for the screen that reads it next, and the last error.</summary>
        public class MiChainDispatcher
        {
            private readonly Dictionary<string, byte[]> _data = new Dictionary<string, byte[]>();

            /// <summary>The last error set (empty: none).</summary>
            public string LastError { get; private set; } = string.Empty;

            public void SetError(string message)
            {
                LastError = message ?? string.Empty;
            }

            /// <summary>The data kept under <paramref name="name"/>, or null.</summary>
            public byte[] CurrentDateMorton(string name)
            {
                return name != null && _data.TryGetValue(name, out var data) ? data : null;
            }
        }
    }
}
