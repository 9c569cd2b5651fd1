// Stand-in for the MediaPipe Tasks API's Mediapipe.Tasks.Core.BaseOptions (MediaPipe is not here): the
// model of a task and where it runs.
namespace Mediapipe.Tasks.Core
{
    /// <summary>The model and device of a task.</summary>
    public readonly struct BaseOptions
    {
        /// <summary>Where the model runs.</summary>
        public enum Delegate
        {
            CPU,
            GPU
        }

        public BaseOptions(Delegate delegateCase = Delegate.CPU, string modelAssetPath = null, byte[] modelAssetBuffer = null)
        {
            delegateCase_ = delegateCase;
            this.modelAssetPath = modelAssetPath;
            this.modelAssetBuffer = modelAssetBuffer;
        }

        private readonly Delegate delegateCase_;

        public readonly string modelAssetPath;

        public readonly byte[] modelAssetBuffer;
    }
}
