// Stand-in for the MediaPipe Unity plugin's Mediapipe.Unity.Experimental.ImageTransformationOptions (the
// plugin is not here): how to flip and rotate a camera picture so that it reads upright, mirrored
// for a front camera.
namespace Mediapipe.Unity.Experimental
{
    /// <summary>Flips and rotation for reading a camera texture.</summary>
    public struct ImageTransformationOptions
    {
        public bool flipHorizontally;
        public bool flipVertically;
        public RotationAngle rotationAngle;

        /// <summary>
        /// The transform for a camera picture: textures are stored bottom row first, so they are
        /// flipped vertically unless the camera already did; a front camera is mirrored. With a
        /// quarter-turn rotation the two flips trade axes.
        /// </summary>
        public static ImageTransformationOptions Build(bool shouldBeMirrored, bool isVerticallyFlipped, RotationAngle rotation)
        {
            bool h = shouldBeMirrored;
            bool v = !isVerticallyFlipped;
            if (rotation == RotationAngle.Rotation90 || rotation == RotationAngle.Rotation270)
            {
                bool t = h;
                h = v;
                v = t;
            }
            return new ImageTransformationOptions { flipHorizontally = h, flipVertically = v, rotationAngle = rotation };
        }
    }
}
