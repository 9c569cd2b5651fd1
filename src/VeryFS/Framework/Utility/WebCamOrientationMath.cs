namespace VeryFS.Framework.Utility
{
    /// <summary>
    /// The orientation arithmetic of camera frames: which flips make a frame upright for
    /// recognition, and how points found in such a frame map back to the camera frame and on to
    /// the screen. Points are normalized image coordinates (0..1, y downwards).
    /// </summary>
    public static class WebCamOrientationMath
    {
        /// <summary>
        /// The flips that make a camera frame upright for recognition: [0] mirror left to right
        /// (a front camera, which shows the user as in a mirror), [1] turn top to bottom (a
        /// vertically mirrored texture), [2] turn by 180 degrees (a rotation of 180).
        /// </summary>
        public static bool[] ComputeRecognitionParams(int videoRotationAngle, bool videoVerticallyMirrored, bool isFrontFacing)
        {
            int rotation = NormalizeDegrees(videoRotationAngle);
            return new[] { isFrontFacing, videoVerticallyMirrored, rotation == 180 };
        }

        /// <summary>Whether the hand labels (left/right) of a frame of this camera are the wrong way round.</summary>
        public static bool ShouldSwapHandedness(bool isFrontFacing)
        {
            return isFrontFacing;
        }

        /// <summary>
        /// Undoes the recognition flips on points found in a flipped frame, giving points of the
        /// camera frame. The output arrays may be the input ones; as many points as the shortest
        /// array holds are converted.
        /// </summary>
        public static void ConvertKeypoints(float[] srcX, float[] srcY, bool flipH, bool flipV, bool rot180,
            float[] outX, float[] outY)
        {
            int count = Count(srcX, srcY, outX, outY);
            for (int i = 0; i < count; i++)
            {
                float x = srcX[i];
                float y = srcY[i];
                if (flipH)
                {
                    x = 1f - x;
                }
                if (flipV)
                {
                    y = 1f - y;
                }
                if (rot180)
                {
                    x = 1f - x;
                    y = 1f - y;
                }
                outX[i] = x;
                outY[i] = y;
            }
        }

        /// <summary>
        /// Maps points of the camera frame to the screen: turned clockwise by the texture's
        /// rotation, turned top to bottom for a vertically mirrored texture and mirrored left to
        /// right for a front camera. The output arrays may be the input ones.
        /// </summary>
        public static void TransformKeypointsToDisplay(float[] srcX, float[] srcY, int videoRotationAngle,
            bool videoVerticallyMirrored, bool isFrontFacing, float[] outX, float[] outY)
        {
            int rotation = NormalizeDegrees(videoRotationAngle);
            int count = Count(srcX, srcY, outX, outY);
            for (int i = 0; i < count; i++)
            {
                float x = srcX[i];
                float y = srcY[i];
                if (videoVerticallyMirrored)
                {
                    y = 1f - y;
                }
                float rx;
                float ry;
                switch (rotation)
                {
                    case 90:
                        rx = 1f - y;
                        ry = x;
                        break;
                    case 180:
                        rx = 1f - x;
                        ry = 1f - y;
                        break;
                    case 270:
                        rx = y;
                        ry = 1f - x;
                        break;
                    default:
                        rx = x;
                        ry = y;
                        break;
                }
                if (isFrontFacing)
                {
                    rx = 1f - rx;
                }
                outX[i] = rx;
                outY[i] = ry;
            }
        }

        private static int Count(float[] srcX, float[] srcY, float[] outX, float[] outY)
        {
            if (srcX == null || srcY == null || outX == null || outY == null)
            {
                return 0;
            }
            int count = srcX.Length < srcY.Length ? srcX.Length : srcY.Length;
            count = count < outX.Length ? count : outX.Length;
            return count < outY.Length ? count : outY.Length;
        }

        /// <summary>The angle as 0, 90, 180 or 270 (the nearest right angle, turned into 0..359).</summary>
        private static int NormalizeDegrees(int degrees)
        {
            int d = degrees % 360;
            if (d < 0)
            {
                d += 360;
            }
            return ((d + 45) / 90 % 4) * 90;
        }
    }
}
