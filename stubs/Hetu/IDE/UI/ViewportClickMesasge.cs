// Stand-in for the block IDE's Hetu.IDE.UI.ViewportClickMesasge (the block IDE is not here): sent when
// the empty stage was clicked (the name keeps its callers' spelling).
using VeryFS.Creation.Runtime;

namespace Hetu.IDE.UI
{
    /// <summary>Sent when the empty stage was clicked (the name keeps its callers' spelling).</summary>
    public class ViewportClickMesasge : Message
    {
    }
}
