// Stand-in for the block IDE's Blockly.SpriteTranslater (the block IDE and its SVG renderer are
// not here): turns a costume's SVG into a texture. With no SVG renderer nothing can be drawn, so
// every SVG gives no texture (null) and an empty rect, as a file the IDE cannot read does.
using System.Threading.Tasks;
using UnityEngine;

namespace Blockly
{
    /// <summary>Renders costume SVGs into textures.</summary>
    public static class SpriteTranslater
    {
        /// <summary>
        /// Renders <paramref name="svgXml"/> (the file <paramref name="fileName"/>); gives the
        /// texture and the drawing's rect. Here: no renderer, so (null, empty rect).
        /// </summary>
        public static Task<(Texture2D, Rect)> GetTexture2D(string svgXml, string fileName)
        {
            return Task.FromResult<(Texture2D, Rect)>((null, new Rect()));
        }
    }
}
