// Stand-in for the MediaPipe Tasks API's classifier options (MediaPipe is not here): how many labels to
// keep, the score threshold and the allowed and denied labels.
using System.Collections.Generic;

namespace Mediapipe.Tasks.Components.Containers
{
    /// <summary>Options of a classification head.</summary>
    public class ClassifierOptions
    {
        public int? maxResults;
        public float? scoreThreshold;
        public List<string> categoryAllowlist;
        public List<string> categoryDenylist;
    }
}
