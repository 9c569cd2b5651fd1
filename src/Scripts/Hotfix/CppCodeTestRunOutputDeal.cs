using System;
using System.Collections.Generic;
using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Takes the output lines of one test run of the student's code (as the local parser hands
    /// them back) and passes them on to whoever shows them.
    /// </summary>
    public class CppCodeTestRunOutputDeal
    {
        private readonly List<string> _lastOutput = new List<string>();

        /// <summary>Called with the output lines of one event and whether they came from a run (not only a check).</summary>
        public event Action<string[], bool> OnOutput;

        /// <summary>
        /// Handles one output event: every item of <paramref name="outputMessages"/> (an array)
        /// becomes a line; the lines are kept and passed to <see cref="OnOutput"/>.
        /// </summary>
        public void DoSingleTimeOutputEvent(JsonData outputMessages, bool isRun)
        {
            _lastOutput.Clear();
            if (outputMessages == null || !outputMessages.IsArray)
            {
                return;
            }
            for (int i = 0; i < outputMessages.Count; i++)
            {
                JsonData item = outputMessages[i];
                string line = item == null ? string.Empty : (item.IsString ? (string)item : item.ToJson());
                _lastOutput.Add(line);
            }
            OnOutput?.Invoke(_lastOutput.ToArray(), isRun);
        }
    }
}
