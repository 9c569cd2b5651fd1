/*
 * Reads a WebCamTexture's reported rotation and vertical mirroring, together with whether the
 * camera faces the user, and turns them into flip and rotation settings through
 * ImageTransformationOptions.Build from the MediaPipe Unity plugin. The result is packed into a
 * small immutable struct, so callers keep only two plain flags and an integer angle.
 */
using System;
using Mediapipe.Unity;
using Mediapipe.Unity.Experimental;
using UnityEngine;

namespace Scripts.Hotfix.MediaPipe
{
    /// <summary>
    /// Immutable sampling transform derived from WebCamTexture metadata.
    /// </summary>
    public readonly struct MediaPipeWebCamFrameTransform
    {
        /// <summary>
        /// Plain carrier; it does not check that the rotation is one of the four right angles.
        /// </summary>
        public MediaPipeWebCamFrameTransform(bool flipHorizontally, bool flipVertically, int rotationDegrees)
        {
            FlipHorizontally = flipHorizontally;
            FlipVertically = flipVertically;
            RotationDegrees = rotationDegrees;
        }

        public bool FlipHorizontally { get; }
        public bool FlipVertically { get; }
        public int RotationDegrees { get; }
    }

    /// <summary>
    /// Converts upstream WebCamTexture metadata into the transform expected by MediaPipe.
    /// </summary>
    public static class MediaPipeWebCamTextureConverter
    {
        public static MediaPipeWebCamFrameTransform GetFrameTransform(WebCamTexture webCamTexture, bool isFrontFacing)
        {
            // Casting to UnityEngine.Object makes the comparison use Unity's overloaded equality,
            // so a destroyed texture is rejected as well as a null reference.
            if ((UnityEngine.Object)webCamTexture == (UnityEngine.Object)null)
            {
                throw new ArgumentNullException(nameof(webCamTexture));
            }

            RotationAngle rotationAngle = ToRotationAngle(webCamTexture.videoRotationAngle);
            ImageTransformationOptions transformationOptions = ImageTransformationOptions.Build(
                isFrontFacing,
                webCamTexture.videoVerticallyMirrored,
                rotationAngle
            );
            // RotationDegrees receives the RotationAngle enum's underlying integer value.
            return new MediaPipeWebCamFrameTransform(
                transformationOptions.flipHorizontally,
                transformationOptions.flipVertically,
                (int)transformationOptions.rotationAngle
            );
        }

        private static RotationAngle ToRotationAngle(int rotationDegrees)
        {
            // The C# remainder keeps the dividend's sign, so -90 stays -90 here and the next step
            // turns it into 270; 450 becomes 90.
            int normalizedDegrees = rotationDegrees % 360;
            if (normalizedDegrees < 0)
            {
                normalizedDegrees += 360;
            }

            switch (normalizedDegrees)
            {
                case 0:
                    return RotationAngle.Rotation0;
                case 90:
                    return RotationAngle.Rotation90;
                case 180:
                    return RotationAngle.Rotation180;
                case 270:
                    return RotationAngle.Rotation270;
                // Angles that are not right angles, such as 45, throw here instead of being
                // rounded.
                default:
                    throw new ArgumentOutOfRangeException(nameof(rotationDegrees), rotationDegrees,
                        "WebCamTexture rotation must be 0, 90, 180, or 270 degrees.");
            }
        }
    }
}
