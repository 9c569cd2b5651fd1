using System.IO;
using LitJson;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Reads the local result of an experiment that is decided on the device.
    /// </summary>
    public class AbTestUtil
    {
        /// <summary>The outcome of a lookup.</summary>
        public struct AbTestResult
        {
            /// <summary>Whether a value was found.</summary>
            public bool success;
        }

        /// <summary>The one instance.</summary>
        public static AbTestUtil Instance { get; } = new AbTestUtil();

        /// <summary>
        /// Reads the experiment's value from the variable file at <paramref name="assetPath"/>
        /// (a JSON object keyed by experiment name or id). Fails when the file or the entry is
        /// missing; <paramref name="result"/> then holds false.
        /// </summary>
        public FSTask<AbTestResult> GetResultForBoolVariable(out BoolVariable result, string assetPath, int experimentId, AppProxy.EABTestBatchType experiment)
        {
            result = new BoolVariable();
            var found = false;
            try
            {
                if (!string.IsNullOrEmpty(assetPath) && File.Exists(assetPath))
                {
                    var json = JsonMapper.ToObject(File.ReadAllText(assetPath));
                    if (json != null && json.IsObject)
                    {
                        foreach (var key in new[] { experiment.ToString(), experimentId.ToString() })
                        {
                            if (json.ContainsKey(key) && json[key] != null && json[key].IsBoolean)
                            {
                                result.Value = (bool)json[key];
                                found = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (JsonException e)
            {
                HotLog.Error($"AbTestUtil: {assetPath} is not valid JSON: {e.Message}");
            }
            return FSTask.FromResult(new AbTestResult { success = found });
        }
    }
}
