// Stand-in for the block IDE's ScratchIDE.Proxy.AiGestureHandData (the block IDE is not here): one
// recognised hand, as the gesture blocks read it.
namespace ScratchIDE.Proxy
{
    /// <summary>One recognised hand: its key points, gesture, confidence and which hand it is.</summary>
    public struct AiGestureHandData
    {
        public float[] KeypointX;
        public float[] KeypointY;
        public string GestureName;
        public float Confidence;
        public string Handedness;
    }
}
