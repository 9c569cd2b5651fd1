/*
 * Decides whether video output has gone black by sampling a small block of the player's target
 * texture about every 0.1 seconds and counting black samples in a row. Detect samples only while
 * the player is prepared, playing and not seeking. IsBlack copies a randomly placed block of up to
 * 32x32 pixels into a reusable Texture2D, sums its channels and tests the packed total against
 * COLOR_RANGE. Result turns true after five black samples in a row, and Dispose destroys the
 * reusable texture.
 */
using System;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class BlackScreenDetector : VideoTroubleDetector
    {
        private const float CHECK_INTERVAL = 0.1f;
        private static readonly Vector2Int PIXEL_REGION = new Vector2Int(32, 32);
        /// <summary>
        /// With both bounds zero, a frame whose sampled pixels all have zero red, green and blue
        /// packs to 0 and counts as black.
        /// </summary>
        private static readonly Vector2Int COLOR_RANGE = new Vector2Int(0x000000, 0x000000);

        private float _elapsedTime;
        private Texture2D _pixelReader;
        private uint _colorValue;
        /// <summary>
        /// Counts black samples in a row; any non-black sample, or a player that is unready,
        /// seeking or paused, sets it back to 0.
        /// </summary>
        private int _blackCount;

        public bool Result
        {
            // Five samples at least 0.1 s apart, so about half a second of continuous black before
            // this reports true.
            get { return _blackCount >= 5; }
        }

        public override void Reset()
        {
            _blackCount = 0;
            _elapsedTime = 0;
        }

        public override void Detect(IVideoPlayer player, float deltaTime)
        {
            if (null == player || !player.isPrepared || player.IsSeeking || !player.IsPlaying)
            {
                _blackCount = 0;
                return;
            }

            _elapsedTime += deltaTime;
            if (_elapsedTime >= CHECK_INTERVAL)
            {
                Texture texture = player.targetTexture;
                if (null != texture)
                {
                    if (IsBlack(texture))
                    {
                        _blackCount++;
                    }
                    else
                    {
                        _blackCount = 0;
                    }
                }
                else
                {
                    // A playing player with no target texture counts the same as a black sample.
                    ++_blackCount;
                }

                _elapsedTime = 0;
            }
        }

        public override void Dispose()
        {
            GameObject.Destroy(_pixelReader);
            _pixelReader = null;
            base.Dispose();
        }

        private bool IsBlack(Texture texture)
        {
            uint totalR = 0, totalG = 0, totalB = 0;

            // Created on the first sample and then reused until Dispose destroys it.
            if (null == _pixelReader)
            {
                _pixelReader = new Texture2D(PIXEL_REGION.x, PIXEL_REGION.y);
            }

            RenderTexture tempRenderTexture = null;
            //RenderHeads 是缩小的，奇怪其他则不能缩小了
            if (VideoPlayerType.VideoPlayer == VideoPlayers.AVPro || IVideoPlayer.CurrentVideoPlayer is AVProVideoPlayer)
            {
                //为了提高效率，这里先进行一次缩小，然后再截取纹理
                tempRenderTexture = RenderTexture.GetTemporary(texture.width / 4, texture.height / 4);
                // Blitting into a quarter-size temporary target shrinks the frame, for example
                // 1920x1080 to 480x270, and makes the source a RenderTexture, so the ReadPixels
                // path below is taken.
                Graphics.Blit(texture, tempRenderTexture);
                texture = tempRenderTexture;
            }

            int width = Mathf.Min(texture.width, PIXEL_REGION.x);
            int height = Mathf.Min(texture.height, PIXEL_REGION.y);

            //在图片的任意区域中取 width x height 个像素，提高采样面积广度
            int left = Mathf.Clamp(UnityEngine.Random.Range(0, texture.width), 0, texture.width - width);
            // Random.Range excludes its upper bound, and Clamp keeps the block inside the texture:
            // on a 480-wide frame with a 32-pixel block, left ends up in 0..448.
            int top = Mathf.Clamp(UnityEngine.Random.Range(0, texture.height), 0, texture.height - height);

            RenderTexture renderTexture = texture as RenderTexture;
            if (null != renderTexture)
            {
                //读取 RenderTexture 的像素
                UpdatePixelReader(renderTexture, left, top);
            }
            else
            {
                //读取 Texture2D
                Texture2D texture2D = texture as Texture2D;
                if (null != texture2D)
                {
                    for (int x = left; x < left + width; x++)
                    {
                        for (int y = top; y < top + height; y++)
                        {
                            Color pixel = texture2D.GetPixel(x, y);
                            _pixelReader.SetPixel(x - left, y - top, pixel);
                        }
                    }
                }
            }

            if (null != tempRenderTexture)
            {
                // Released only after the pixels have been read, because the read comes from this
                // temporary target.
                RenderTexture.ReleaseTemporary(tempRenderTexture);
                tempRenderTexture = null;
            }

            //叠加所有采样像素的颜色分量
            Color32[] pixels = _pixelReader.GetPixels32();
            for (int i = 0; i < pixels.Length; i++)
            {
                Color32 pixel = pixels[i];
                totalR += pixel.r;
                totalG += pixel.g;
                totalB += pixel.b;
            }

            // The red, green and blue sums are shifted into one integer, so a single range test
            // covers all three.
            _colorValue = (uint)(totalR << 16 | totalG << 8 | totalB);
            return _colorValue >= COLOR_RANGE.x && _colorValue <= COLOR_RANGE.y;
        }

        /// <summary>
        /// 读取 RenderTexture，存储在 _pixelReader 中
        /// </summary>
        /// <param name="rt"></param>
        /// <param name="x">读取像素区域左上角的 X 坐标</param>
        /// <param name="y">读取像素区域左上角的 Y 坐标</param>
        private void UpdatePixelReader(RenderTexture rt, int x, int y)
        {
            // ReadPixels reads from the active RenderTexture, so the previous active target is
            // saved here and restored once the copy has been applied.
            RenderTexture readToTexture = RenderTexture.active;
            RenderTexture.active = rt;
            _pixelReader.ReadPixels(new Rect(x, y, PIXEL_REGION.x, PIXEL_REGION.y), 0, 0);
            _pixelReader.Apply();
            RenderTexture.active = readToTexture;
        }
    }
}
