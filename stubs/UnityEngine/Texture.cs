// Stand-in for Unity's UnityEngine.Texture (the engine is not here): the base of images, with a
// size and sampling settings; nothing is uploaded to a graphics card.
using System;

namespace UnityEngine
{
    /// <summary>Base class of textures.</summary>
    public class Texture : Object
    {
        private int widthValue;
        private int heightValue;

        public virtual int width
        {
            get { return widthValue; }
            set { widthValue = value; }
        }

        public virtual int height
        {
            get { return heightValue; }
            set { heightValue = value; }
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        public virtual int mipmapCount
        {
            get { return 1; }
        }

        public virtual bool isReadable
        {
            get { return true; }
        }
    }

    /// <summary>How a texture is filtered when sampled.</summary>
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    /// <summary>How texture coordinates outside 0..1 are handled.</summary>
    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }
}
