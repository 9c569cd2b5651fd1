// Stand-in for the MediaPipe Tasks API's Mediapipe.Tasks.Components.Containers.Classifications (MediaPipe
// is not here): the labels of one head, best first.
using System.Collections.Generic;

namespace Mediapipe.Tasks.Components.Containers
{
    /// <summary>Labels of one classification head.</summary>
    public struct Classifications
    {
        public List<Category> categories;
    }
}
