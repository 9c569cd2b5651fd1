/*
 * Holds an image message's remote and local paths and its thumbnail texture. For animated GIFs,
 * GifImageInfo keeps the decoded stream, a frame texture and the frame timing.
 */
using GifDecoder;
using UnityEngine;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class GifImageInfo
    {
        public int frameCount;
        public GifStream gifStream;
        public Texture2D frameTexture2D;

        //设置gif帧与帧之间间隔,间隔会和解出来的byte[]中的h.header.fps值冲突，最后采用的间隔会是两者相加或者少者为准，如果解出来的值为0则该参数采用的就是真正想设置的值
        public float frameDelayTime = 0f; 
        public float lastUpdateTime = 0;

        public GifImageInfo(GifStream gifStream)
        {
            this.gifStream = gifStream;
            // A single ARGB32 texture without mipmaps, sized from the GIF header's width and
            // height.
            frameTexture2D = new Texture2D(gifStream.Header.width, gifStream.Header.height, TextureFormat.ARGB32, false);
        }
    }

    public class ImageMsgBody : MsgBody
    {
        public string ossUrl;
        public string localUrl;
        public Texture2D thumbTexture;

        public GifImageInfo gifInfo;
    }
}
