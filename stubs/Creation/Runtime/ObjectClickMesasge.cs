// Stand-in for the 3D creation engine's ObjectClickMesasge (the engine is not here; the name keeps
// the spelling its callers use): an object of the stage was clicked.
namespace VeryFS.Creation.Runtime
{
    /// <summary>Sent when an object of the stage is clicked; source is the object.</summary>
    public class ObjectClickMesasge : Message
    {
    }
}
