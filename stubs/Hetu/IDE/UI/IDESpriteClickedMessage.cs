// Stand-in for the block IDE's Hetu.IDE.UI.IDESpriteClickedMessage (the block IDE is not here): sent when
// a sprite of the stage was clicked; source is its object.
using VeryFS.Creation.Runtime;

namespace Hetu.IDE.UI
{
    /// <summary>Sent when a sprite of the stage was clicked; source is its object.</summary>
    public class IDESpriteClickedMessage : Message
    {
    }
}
