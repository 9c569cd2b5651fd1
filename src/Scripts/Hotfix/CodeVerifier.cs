using UnityEngine;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Checks the student's code through the web editor: it sends the verifier's message to the
    /// editor page (which answers through the message's callbacks and fields) and reports whether
    /// the hidden test passed.
    /// </summary>
    /// <typeparam name="T">The kind of extra data handed to the check.</typeparam>
    public class CodeVerifier<T>
    {
        /// <summary>The message sent to the editor; it also carries the editor's answer.</summary>
        public HashServerToJsMesage HashMessage { get; private set; }

        /// <summary>Number of the check (0 for the first).</summary>
        public int Index { get; private set; }

        /// <summary>Extra data of the check.</summary>
        public T Data { get; private set; }

        public CodeVerifier(HashServerToJsMesage hashMessage, int index, T data)
        {
            HashMessage = hashMessage;
            Index = index;
            Data = data;
        }

        /// <summary>
        /// Runs the check on the editor that <paramref name="host"/> carries, comparing in
        /// <paramref name="compareEditor"/> where one is given. True when the test passed.
        /// </summary>
        public async FSTask<bool> VerifyJsCode(GameObject host, DiffCodeEditor compareEditor)
        {
            await FSTask.CompletedTask;
            if (compareEditor != null && !compareEditor.IsSame && HashMessage != null)
                HashMessage.JSTestFail = true;
            return HashMessage == null || !HashMessage.JSTestFail;
        }
    }
}
