/*
 * Holds a face-detection result: whether a face was found, a position label defaulting to
 * "unknown", and the face count.
 */
namespace HardwarePlugin.Boards.PriviLio {
    public sealed class PriviLioFaceLookResult {
        public bool HasFace { get; set; }
        public string Position { get; set; } = "unknown";
        public int FaceCount { get; set; }
    }
}
