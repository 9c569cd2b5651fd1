// Stand-in for the block IDE's Hetu.IDE.SpriteConfig (the block IDE is not here): a material that
// becomes a sprite of the stage.
using ScratchIDE;

namespace Hetu.IDE
{
    /// <summary>A material that becomes a sprite of the stage.</summary>
    public class SpriteConfig : BaseConfig
    {
        public SpriteConfig(JsonConfig config)
            : base(config)
        {
        }
    }
}
