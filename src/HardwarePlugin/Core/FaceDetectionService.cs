using System.Threading.Tasks;
using UnityEngine;

namespace HardwarePlugin.Core
{
    /// <summary>
    /// Finds faces in camera frames with the on-device face model. The model ships with the
    /// native app and is not part of this build, so no face is ever found here.
    /// </summary>
    public sealed class FaceDetectionService
    {
        /// <summary>What one detection found.</summary>
        public sealed class Result
        {
            public bool HasFace;

            /// <summary>How many faces are in the frame.</summary>
            public int FaceCount;

            /// <summary>The horizontal centre of the main face, 0 (left edge) to 1 (right edge).</summary>
            public float CenterX;
        }

        private static FaceDetectionService _instance;

        /// <summary>The one detector.</summary>
        public static FaceDetectionService Instance
        {
            get { return _instance ?? (_instance = new FaceDetectionService()); }
        }

        /// <summary>Looks for faces in <paramref name="frame"/>.</summary>
        public Task<Result> DetectAsync(Texture frame)
        {
            return Task.FromResult(new Result { HasFace = false, FaceCount = 0, CenterX = 0.5f });
        }
    }
}
